using System.Runtime.InteropServices;

namespace QuasaLor.Painel;

/// <summary>Shell integration the theme tokens cannot express: revealing one file.</summary>
public static class PainelShell
{
    /// <summary>Selects the file in Explorer; does nothing when the path cannot be resolved.</summary>
    public static void Reveal(string path)
    {
        // Returns zero for a path the shell cannot parse, which is the only failure case handled.
        var list = ILCreateFromPathW(path);
        if (list == 0) return;
        // The result is ignored; the item list is freed whether the call succeeds or throws.
        try { SHOpenFolderAndSelectItems(list, 0, 0, 0); }
        finally { ILFree(list); }
    }

    [DllImport("shell32", CharSet = CharSet.Unicode)]
    static extern nint ILCreateFromPathW(string path);

    [DllImport("shell32")]
    static extern void ILFree(nint list);

    [DllImport("shell32")]
    static extern int SHOpenFolderAndSelectItems(nint folder, uint count, nint items, uint flags);
}
