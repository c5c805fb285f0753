namespace QuasaLor.Core.Licensing;

/// What a call came back with, when it did not come back with its value.
public enum LicenceCallFailure
{
    /// The server answered, and said no — any refusing HTTP status. The reply's own explanation is the
    /// only thing the screen has to say.
    Refused,

    /// The request left and no answer came back: the network dropped or the work was killed. The same
    /// remedy as <see cref="LicenceFailure.Offline"/>.
    Transport,

    /// The server answered with something this build would not accept. <see cref="LicenceFailure.BadAnswer"/>.
    BadAnswer,
}

/// What a licence call came back with: its value, and a failure with the server's refusal when it had one.
public readonly record struct LicenceCall<T>(T Value, LicenceCallFailure? Failure = null, string? Refusal = null)
{
    /// <summary>
    /// A failed call still carries a Value, so callers check Succeeded before using it.
    /// </summary>
    public bool Succeeded => Failure is null;
}

/// Reason a licence check failed.
public enum LicenceFailure
{
    /// No signed object received, or it failed verification. Closed window.
    BadAnswer,
    /// The server answered, and answered no. The reply's own explanation is what the screen has to say.
    Refused,
    /// This build has no key to trust an answer with. Closed window.
    NoKey,
    /// A network error, a timeout, or a request that was still running when the client was released.
    Offline,
    /// The key is not of the shape a licence key has.
    KeyShape,
    /// Another licence call is still running.
    Busy,
    /// There is no activation to release.
    NotActivated,
    /// The trial has already ended.
    TrialOver,
    /// The server's receipt did not verify for this machine and product.
    ReceiptInvalid,
}

/// What a licence check hands back — open or closed, with the words to say it.
public readonly record struct LicenceOutcome(LicenceFailure? Failure = null, string? ServerMessage = null)
{
    public static readonly LicenceOutcome Success = new();

    public bool Succeeded => Failure is null;

    /// <summary>
    /// The refusal text is kept only for Refused; Transport and any other failure map to Offline.
    /// </summary>
    internal static LicenceOutcome From(LicenceCallFailure? failure, string? refusal) => failure switch
    {
        LicenceCallFailure.Refused => new(LicenceFailure.Refused, refusal),
        LicenceCallFailure.BadAnswer => new(LicenceFailure.BadAnswer),
        _ => new(LicenceFailure.Offline),
    };
}
