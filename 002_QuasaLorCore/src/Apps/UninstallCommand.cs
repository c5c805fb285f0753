using QuasaLor.Core.Cleaning;
using System.IO;
using System.Text.RegularExpressions;

namespace QuasaLor.Core.Apps;

/// <summary>
/// How an uninstall string may be started: an MSI always through the
/// built-in msiexec with a bare product code, anything else only as an .exe
/// under its own name - never as cmd, powershell or anything
/// else that runs what it pleases.
/// </summary>
public sealed record UninstallCommand(string Program, string Arguments)
{
    /// <summary>
    /// Names compared without extension and case, so "CMD.EXE" or "PowerShell.exe" in any folder is
    /// turned away.
    /// </summary>
    static readonly string[] Refused =
    [
        "cmd", "powershell", "pwsh", "wscript", "cscript", "mshta", "rundll32",
        "regsvr32", "bash", "wsl", "conhost", "explorer", "forfiles", "certutil",
    ];

    /// <summary>
    /// Matches a braced GUID anywhere in the text; callers decide whether the whole string must be
    /// one.
    /// </summary>
    static readonly Regex ProductCode = new(
        @"\{[0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12}\}",
        RegexOptions.CultureInvariant);

    public static UninstallCommand ForMsi(string productCode, string systemFolder) =>
        new(Path.Join(systemFolder, "msiexec.exe"), "/x " + productCode);

    /// <summary>The GUID, either as the key name or pulled from a msiexec line.</summary>
    public static string? MsiProductCode(string? keyName, string? line)
    {
        if (keyName is not null)
        {
            var key = ProductCode.Match(keyName);
            // The key name only counts when it is the GUID and nothing else, so a key merely
            // containing one is not taken for a product code.
            if (key.Success && key.Length == keyName.Length)
                return keyName;
        }

        // A GUID in a non-msiexec line may be an argument to some other program, so it is ignored.
        if (line is not null && IsMsiExec(line))
        {
            var found = ProductCode.Match(line);
            if (found.Success)
                return found.Value;
        }

        return null;
    }

    public static bool IsMsiExec(string line) =>
        line.TrimStart(' ', '"').Contains("msiexec", StringComparison.OrdinalIgnoreCase);

    /// <summary>Our own run of the path forms: null anything we would not start.</summary>
    public static UninstallCommand? Parse(string? line)
    {
        var text = line?.Trim();
        if (string.IsNullOrEmpty(text))
            return null;

        string executable, rest;
        // A quoted path ends at the closing quote; an unclosed quote gives no command at all.
        if (text[0] == '"')
        {
            int close = text.IndexOf('"', 1);
            if (close < 0)
                return null;
            executable = text.Substring(1, close - 1);
            rest = text.Substring(close + 1).Trim();
        }
        else
        {
            int end = FirstExeEnd(text);
            if (end < 0)
                return null;
            executable = text.Substring(0, end);
            rest = text.Substring(end).Trim();
        }

        if (!executable.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            return null;
        // The path must already be in its canonical form, slashes and case aside, so relative
        // parts or other tricks in the path refuse it rather than being rewritten.
        if (!PathForms.TryCanonical(executable, out var canonical)
            || !PathForms.IsSame(canonical, executable))
            return null;

        // Slashes become forward ones so the file name is cut the same way whichever separator was
        // used.
        string name = Path.GetFileNameWithoutExtension(executable.Replace('\\', '/'));
        if (Refused.Contains(name, StringComparer.OrdinalIgnoreCase))
            return null;

        return new(canonical, rest);
    }

    // the first `.exe` that ends an argument, so an unquoted path with spaces
    // is cut where its file name ends
    static int FirstExeEnd(string text)
    {
        for (int at = text.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            at >= 0;
            at = text.IndexOf(".exe", at + 1, StringComparison.OrdinalIgnoreCase))
        {
            int end = at + 4;
            if (end == text.Length || text[end] == ' ')
                return end;
        }
        return -1;
    }
}
