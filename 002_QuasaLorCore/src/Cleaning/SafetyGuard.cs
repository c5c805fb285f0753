/*
 * Decides whether a path may be cleaned: Check returns the canonical resolved path or throws
 * SafetyRefusal with the literal text. The resolved path must not be protected, and its volume
 * must be reported as local, writable and non-virtual, with the path not being the volume root.
 * The literal is then checked for protection too, unless it is a volume path. IsProtected joins
 * fixed name lists for drive entries and secrets with anchors from SafetyContext, then allows
 * listed Windows leftovers and Start menu entries.
 */
namespace QuasaLor.Core.Cleaning;

public static class SafetyGuard
{
    public static string Check(string literal, string resolved, SafetyContext context, Func<string, VolumeFacts> volumes)
    {
        if (!PathForms.TryCanonical(resolved, out var path))
            throw new SafetyRefusal(literal);
        if (IsProtected(path, context) || IsOnProtectedVolume(path, volumes))
            throw new SafetyRefusal(literal);
        // The written form is checked as well, so a protected literal is refused even when it
        // resolves to an allowed target; the volume test is never applied to the literal.
        if (!PathForms.IsVolumePath(literal))
        {
            if (!PathForms.TryCanonical(literal, out var writtenPath))
                throw new SafetyRefusal(literal);
            if (IsProtected(writtenPath, context))
                throw new SafetyRefusal(literal);
        }
        return path;
    }

    private static bool IsOnProtectedVolume(string path, Func<string, VolumeFacts> volumes)
    {
        var facts = volumes(path);
        // Null volume facts count as protected; the root is compared with its trailing backslash
        // trimmed.
        return facts is null
            || facts.IsRemote || facts.IsReadOnly || facts.IsVirtualDisk
            || PathForms.IsSame(path, facts.Root.TrimEnd('\\'));
    }

    private static readonly string[] DriveStructure =
    [
        "$Recycle.Bin", "System Volume Information", "Recovery", "$WinREAgent", "$SysReset",
        "$Windows.~BT", "$Windows.~WS", "EFI", "Boot", "Config.Msi", "Documents and Settings",
        "pagefile.sys", "hiberfil.sys", "swapfile.sys", "bootmgr", "BOOTNXT", "BOOTSECT.BAK",
        "DumpStack.log", "DumpStack.log.tmp"
    ];
    /// <summary>
    /// These are relative to the Windows folder and are the only subtrees inside it that
    /// IsProtected lets through.
    /// </summary>
    private static readonly string[] WindowsJunkFolders =
    [
        "Temp",
        @"SoftwareDistribution\Download",
        @"ServiceProfiles\NetworkService\AppData\Local\Microsoft\Windows\DeliveryOptimization\Cache"
    ];
    /// <summary>
    /// These profile-relative folders are anchors: each folder and its ancestors are refused, but
    /// this list alone leaves their contents open.
    /// </summary>
    private static readonly string[] ProfileStructure =
    [
        "AppData", @"AppData\Local", @"AppData\LocalLow", @"AppData\Roaming",
        @"AppData\Local\Temp", @"AppData\Local\Microsoft", @"AppData\Local\Programs",
        @"AppData\Local\Packages", @"AppData\Local\Microsoft\Windows", @"AppData\Roaming\Microsoft"
    ];
    /// <summary>
    /// Unlike ProfileStructure, these trees are protected for everything inside them, apart from
    /// Start menu entries under Roaming\Microsoft\Windows.
    /// </summary>
    private static readonly string[] ProfileTrees =
    [
        @"AppData\Roaming\Microsoft\Windows", @"AppData\Roaming\Microsoft\Credentials",
        @"AppData\Roaming\Microsoft\Crypto", @"AppData\Roaming\Microsoft\Protect",
        @"AppData\Roaming\Microsoft\SystemCertificates", @"AppData\Roaming\Microsoft\Vault",
        @"AppData\Local\Microsoft\Credentials", @"AppData\Local\Microsoft\Vault",
        @"AppData\Roaming\Microsoft\Outlook", @"AppData\Local\Microsoft\Outlook",
        @"AppData\Roaming\KeePass", @"AppData\Roaming\KeePassXC", @"AppData\Roaming\Bitwarden",
        @"AppData\Local\Bitwarden", @"AppData\Roaming\1Password", @"AppData\Local\1Password",
        @"AppData\Local\Microsoft\Windows\Credentials"
    ];
    private static readonly string[] SecretFolders = [".ssh", ".gnupg", "Outlook Files"];
    private static readonly string[] SecretExtensions =
    [
        ".pst", ".ost", ".kdbx", ".kdb", ".psafe3", ".opvault", ".agilekeychain", ".ppk"
    ];
    private static readonly string[] SecretFiles =
        ["Login Data", "wallet.dat", "id_rsa", "id_ed25519", "NTUSER.DAT"];

    private static bool IsWindowsJunk(string path, string windows) =>
        WindowsJunkFolders.Any(folder => PathForms.IsInside(path, windows + "\\" + folder));

    // A shortcut in the Start menu, or an entry directly inside the Startup folder, under either
    // Microsoft folder (the user's or ProgramData's); the rest of those trees stays protected.
    private static bool IsMenuEntry(string path, string microsoft)
    {
        var programs = microsoft + @"\Windows\Start Menu\Programs";
        return PathForms.IsSame(PathForms.Parent(path), programs + @"\Startup")
            || (PathForms.IsInside(path, programs) && path.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase));
    }

    private static bool IsProtected(string path, SafetyContext context)
    {
        // The slice below assumes a canonical path that starts with a three-character drive prefix
        // such as C:\; anything that short is a root and is refused.
        if (path.Length <= 3)
            return true;
        var parts = path[3..].Split('\\');
        var name = parts[^1];
        // DriveStructure entries protect everything under them, except $Recycle.Bin. For the bin,
        // C:\$Recycle.Bin\A has 2 parts and is refused, while C:\$Recycle.Bin\A\b has 3 parts and
        // goes on to the later checks.
        if (DriveStructure.Any(entry => entry.Equals(parts[0], StringComparison.OrdinalIgnoreCase))
            && (!parts[0].Equals("$Recycle.Bin", StringComparison.OrdinalIgnoreCase) || parts.Length <= 2))
            return true;
        // A secret folder name at any depth of the path protects it.
        if (parts.Any(part => SecretFolders.Contains(part, StringComparer.OrdinalIgnoreCase)))
            return true;
        if (SecretFiles.Contains(name, StringComparer.OrdinalIgnoreCase)
            || SecretExtensions.Any(extension => name.EndsWith(extension, StringComparison.OrdinalIgnoreCase)))
            return true;

        var profile = context.Profile;
        var structure = new List<string> { profile };
        structure.AddRange(context.KnownFolders);
        structure.AddRange(context.ProgramFiles);
        structure.Add(context.Windows);
        structure.Add(context.ProgramData);
        structure.Add(context.Users);
        structure.AddRange(context.OwnFolders);
        structure.AddRange(ProfileTrees.Select(tree => profile + "\\" + tree));
        structure.AddRange(ProfileStructure.Select(tree => profile + "\\" + tree));
        // A path equal to an anchor, or one that contains an anchor, is refused. With a profile at
        // C:\Users\P, both C:\Users\P and C:\Users are refused, and paths below it go on to the
        // later rules.
        if (structure.Any(anchor => PathForms.IsSame(path, anchor) || PathForms.IsInside(anchor, path)))
            return true;
        // Cleaning Windows is allowed for real space hogs: the listed leftover
        // folders, but never anything that keeps the operating system alive.
        if (PathForms.IsInside(path, context.Windows) && !IsWindowsJunk(path, context.Windows))
            return true;
        if (context.ProgramFiles.Any(tree => PathForms.IsInside(path, tree)))
            return true;
        // Direct children of ProgramData are refused, as is anything in ProgramData\Microsoft that
        // IsMenuEntry does not allow.
        if (PathForms.IsSame(PathForms.Parent(path), context.ProgramData)
            || (PathForms.IsInside(path, context.ProgramData + @"\Microsoft")
                && !IsMenuEntry(path, context.ProgramData + @"\Microsoft")))
            return true;
        // Under Users only the current profile can be cleaned; other profiles are refused.
        if (PathForms.IsInside(path, context.Users) && !PathForms.IsInside(path, profile))
            return true;
        if (ProfileTrees.Any(tree => PathForms.IsInside(path, profile + "\\" + tree))
            && !IsMenuEntry(path, profile + @"\AppData\Roaming\Microsoft"))
            return true;
        // Package folders directly under Packages are refused, though their contents may pass.
        if (PathForms.IsSame(PathForms.Parent(path), profile + @"\AppData\Local\Packages"))
            return true;
        return context.OwnFolders.Any(own => PathForms.IsInside(path, own));
    }
}
