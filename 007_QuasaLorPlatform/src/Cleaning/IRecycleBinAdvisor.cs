namespace QuasaLor.Platform.Cleaning;

/// <summary>Whether the Recycle Bin would take something of that size at that path.</summary>
public interface IRecycleBinAdvisor
{
    BinVerdict Judge(string path, long bytes);
}

/// <summary>What the Recycle Bin would do with an item: keep it, leave it (too big for it), or there is no bin.</summary>
public enum BinVerdict
{
    GoesThere,
    LeftInPlace,
    NoBin,
}
