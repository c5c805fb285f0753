namespace QuasaLor.Core.Settings;

/// <summary>The theme choice; its order is the settings screen's.</summary>
public enum AppearanceChoice
{
    Dark,
    Light,
    System,
}

/// <summary>The accent colour; orange is the default.</summary>
public enum AccentChoice
{
    Orange,
    Lime,
    Blue,
}
