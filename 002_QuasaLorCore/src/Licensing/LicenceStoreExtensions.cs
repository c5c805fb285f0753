namespace QuasaLor.Core.Licensing;

/// The one rule for when the trial began.
public static class LicenceStoreExtensions
{
    /// The day this client holds for its key, or <see langword="null"/> before the trial has begun.
    ///
    /// The earliest of the stored copies and the server's day, sanitized against <c>now</c>.
    /// <c>TrialWindow.Earliest</c> over <c>DateTimeOffset?</c> lets an empty slot lose to one that holds a day.
    public static DateTimeOffset? ResolveTrialStart(this ILicenceStore store,
        DateTimeOffset? serverStart, DateTimeOffset now)
    {
        // Read once, so the write-back check compares against the same copies the earliest day
        // came from.
        var copies = store.TrialStartCopies();
        // The server day joins the stored copies; when all are empty the trial has not begun and
        // nothing is written.
        if (TrialWindow.Earliest([.. copies, serverStart]) is { } raw)
        {
            // The sanitized day, not the raw earliest, is what gets stored and returned.
            var resolved = TrialWindow.Sanitized(raw, now);
            // Written back only where it would change what is stored.
            if (TrialWindow.NeedsWriteBack(copies, resolved))
            {
                store.SaveTrialStart(resolved);
            }
            return resolved;
        }
        return null;
    }
}
