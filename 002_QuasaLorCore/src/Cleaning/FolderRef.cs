namespace QuasaLor.Core.Cleaning;


/// <summary>A folder the owner asked to inspect — Folder Analysis's subject. `Root` is
/// one of the known whitelisted hives; `Relative` the part beneath it.</summary>
public sealed record FolderRef(KnownRoot Root, string Relative = "");
