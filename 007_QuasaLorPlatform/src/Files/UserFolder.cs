namespace QuasaLor.Platform.Files;

/// <summary>The user's own folders a scan can start from, found through <see cref="SystemFacts.Folder"/>.</summary>
public enum UserFolder
{
    Downloads,
    Documents,
    Desktop,
    Music,
    Pictures,
    Videos,
}
