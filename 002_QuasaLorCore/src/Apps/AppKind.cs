namespace QuasaLor.Core.Apps;

/// <summary>How a program was installed.</summary>
public enum AppKind
{
    Program,
    Msi,
    Store,
}

/// <summary>Why a program cannot be uninstalled from the list.</summary>
public enum AppBlocker
{
    Self,
    NotRemovable,
    NoUsableUninstaller,
}

/// <summary>The orders the apps list offers; the biggest first is the default.</summary>
public enum AppSort
{
    Size,
    Name,
    LastUsed,
}

/// <summary>Where an update comes from.</summary>
public enum UpdateSource
{
    Winget,
    Store,
}
