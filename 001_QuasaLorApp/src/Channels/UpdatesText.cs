using QuasaLor.Core.Apps;
using QuasaLor.Core.Localization;

namespace QuasaLor.App.Channels;

/// <summary>
/// Any source other than Store, including values added to UpdateSource later, falls back
/// to the winget label.
/// </summary>
internal static class UpdatesText
{
    /// <summary>Texto localizado da origem de uma actualização (winget/Store).</summary>
    public static string Source(UpdateSource source)
        =>  L10n.String(source == UpdateSource.Store ? "windows.updates.source.store" : "windows.updates.source.winget");
}
