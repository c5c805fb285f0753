namespace QuasaLor.Core.Agent;

/// <summary>
/// One running process as the tray panel sees it: its name, the memory it holds and, when it
/// could be read, the file it runs from.
/// </summary>
public sealed record RunningApp(string Name, long Bytes, string? Path = null);
