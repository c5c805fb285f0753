namespace QuasaLor.Core.Licensing;

/// Owns the viewer's licence and decides what it is. The shell asks what is
/// allowed, the page shows `Status`, and both listen to `Changed`.
///
/// The states themselves (`LicenceStatus`) and what each one sells
/// (`Entitlement`) live beside it.
public sealed class LicenceController
{
    /// How often the licence is re-decided while the app runs.
    public static readonly TimeSpan RefreshInterval = TimeSpan.FromMinutes(15);

    private readonly ILicenceStore _store;
    private readonly ILicenceClient _client;
    private readonly IMachineIdentity _machine;
    private readonly TimeProvider _clock;
    private readonly Action<string>? _log;

    /// <summary>
    /// Construction ends in a first Refresh, so Status and Entitlement are decided before anyone
    /// can read them; a forced status wins over everything that follows.
    /// </summary>
    public LicenceController(
        LicenceConfiguration configuration,
        ILicenceStore store,
        ILicenceClient client,
        IMachineIdentity machine,
        TimeProvider? clock = null,
        LicenceStatus? forced = null,
        Action<string>? log = null)
    {
        Configuration = configuration;
        _store = store;
        _client = client;
        _machine = machine;
        _clock = clock ?? TimeProvider.System;
        _forced = forced;
        _log = log;
        // Only logs; the real branching on enforcement happens in Refresh. The second case fires
        // for an enforced build with no key, where receipts and trial passes can never verify.
        switch (configuration.IsEnforced)
        {
            case false:
                log?.Invoke("licence: no public key in this build, the gate is off");
                break;
            case true when configuration.PublicKey is null:
                log?.Invoke("licence: release build without a public key, the trial rules apply");
                break;
            default:
                break;
        }
        Refresh();
    }

    /// The build as the controller found it, for the page.
    public LicenceConfiguration Configuration { get; }

    /// Whether a licence is asked for at all, from `Configuration`.
    public bool IsEnforced => Configuration.IsEnforced;

    /// What the page shows.
    public LicenceStatus Status { get; private set; } = new LicenceStatus.Unstarted();

    /// What it sells, derived from `Status` in `QuasaLor.Core.Licensing.Entitlement.Of`.
    /// Derived rather than stored at every assignment, so the two cannot disagree.
    public Entitlement Entitlement { get; private set; }

    /// The stored receipt, when a licence is held.
    public LicenceReceipt? Receipt => (Status as LicenceStatus.Licensed)?.Receipt;

    /// True while an activation, a deactivation or a trial start is waiting on
    /// the server. Raises `Changed` when it flips.
    public bool IsWorking
    {
        get => _working;
        // Raises Changed on every assignment, even when the value is unchanged, so one operation
        // raises it at least twice.
        private set { _working = value; Changed?.Invoke(); }
    }

    private LicenceStatus? _forced;
    private string? _simulatedKey;
    private bool _fetchingTrialPass;
    private DateTimeOffset? _lastTrialPassAttempt;
    private LicenceProblem? _lastReceiptProblem;
    private bool _working;

    /// How long a trial pass request is put off after the last attempt.
    private static readonly TimeSpan TrialPassRetry = TimeSpan.FromHours(1);

    /// Raised whenever `Status`, `Entitlement` or `IsWorking` changes.
    public event Action? Changed;

    /// Re-decides what the viewer is, from the store, the clock and
    /// `Configuration.PublicKey`.
    public void Refresh()
    {
        // A forced status skips the store, the clock and the server entirely, until an activation,
        // deactivation or trial start clears it.
        if (_forced is { } forced)
        {
            Apply(forced);
            return;
        }

        if (!IsEnforced)
        {
            // With the gate off, the only state kept is the simulated key, shown masked.
            Apply(new LicenceStatus.GateOff(_simulatedKey is null ? null : LicenceKey.Masked(_simulatedKey)));
            return;
        }

        var now = _clock.GetUtcNow();
        var status = CurrentLicence(now);
        Apply(status);
        // Applied before the pass is sought, so listeners see the trial at once; a fetched pass
        // triggers a second Refresh.
        if (status is LicenceStatus.Trial) EnsureTrialPass(now);
    }

    private void Apply(LicenceStatus status)
    {
        var entitlement = Entitlement.Of(status);
        // Skipping equal states keeps the fifteen-minute refresh from raising Changed when nothing
        // moved.
        if (status == Status && entitlement == Entitlement) return;
        Status = status;
        Entitlement = entitlement;
        Changed?.Invoke();
    }

    // A stored receipt that verifies is a licence. Otherwise the trial start
    // comes from the pass the server signed when there is one, or from this
    // machine alone.
    private LicenceStatus CurrentLicence(DateTimeOffset now)
    {
        if (Configuration.PublicKey is { } publicKey && _store.LoadReceipt() is { } signed)
        {
            var verdict = LicenceVerifier.Verify(signed, publicKey, _machine.DeviceId, Configuration.Product);
            if (verdict.Value is { } receipt) return new LicenceStatus.Licensed(receipt);
            // Logged only when the reason changes, so a bad receipt is reported once rather than
            // at every refresh.
            if (verdict.Problem != _lastReceiptProblem)
            {
                _log?.Invoke($"licence: stored receipt refused: {verdict.Problem}");
            }
            _lastReceiptProblem = verdict.Problem;
        }

        // A verified server pass, when there is one, is handed to the store alongside now; the
        // store decides which start counts.
        var start = _store.ResolveTrialStart(VerifiedTrialPass()?.StartedAt, now);
        return LicenceStatus.FromTrialStart(start, now);
    }

    /// What the server signed for this machine, when there is one and it verifies.
    /// A pass that fails its signature is the same as no pass: the local date
    /// stands.
    private TrialPass? VerifiedTrialPass()
    {
        // Without a build key, no pass is read at all and the local date stands.
        if (Configuration.PublicKey is not { } publicKey || _store.LoadTrialPass() is not { } signed) return null;
        return TrialPassVerifier.Verify(signed, publicKey, _machine.DeviceId, Configuration.Product).Value;
    }

    // MARK: Activation

    /// Spends one of the licence's activations on this machine. The key is
    /// checked only for its shape here: whether it is one this product sold is
    /// the server's to answer, and the outcome says which way.
    public async Task<LicenceOutcome> ActivateAsync(string key)
    {
        var normalised = LicenceKey.Normalized(key);
        // Shape is checked before Busy, so a malformed key gets KeyShape even while another
        // request is running.
        if (normalised is null) return new LicenceOutcome(LicenceFailure.KeyShape);
        if (IsWorking) return new LicenceOutcome(LicenceFailure.Busy);

        if (!IsEnforced)
        {
            _log?.Invoke("licence: the gate is off, activation simulated without the server");
            _forced = null;
            // The normalised key is kept so the gate-off status can show it masked.
            _simulatedKey = normalised;
            Refresh();
            return LicenceOutcome.Success;
        }

        IsWorking = true;
        try
        {
            var challenge = await _client.ActivateAsync(normalised, _machine.DeviceId);
            // Server failures and refusals pass straight through; nothing is stored.
            if (challenge.Value is not { } signed) return LicenceOutcome.From(challenge.Failure, challenge.Refusal);

            // Against the key this build carries, and for this machine and this
            // product: a receipt minted for anything else is as good as no
            // receipt here. A build without a key cannot check, and refuses it.
            if (Configuration.PublicKey is not { } publicKey
                || LicenceVerifier.Verify(signed, publicKey, _machine.DeviceId, Configuration.Product).Value is null)
            {
                return new LicenceOutcome(LicenceFailure.ReceiptInvalid);
            }

            // Saved only after verifying, so a stored receipt is always one that checked out when
            // it arrived.
            _store.SaveReceipt(signed);
            _forced = null;
            Refresh();
            return LicenceOutcome.Success;
        }
        finally { IsWorking = false; }
    }

    /// Gives this machine's activation back, and clears the stored receipt once
    /// the server has released it.
    public async Task<LicenceOutcome> DeactivateAsync()
    {
        if (IsWorking) return new LicenceOutcome(LicenceFailure.Busy);

        if (!IsEnforced)
        {
            _forced = null;
            _simulatedKey = null;
            Refresh();
            return LicenceOutcome.Success;
        }

        // Checked after the gate, so a gate-off build always succeeds without any receipt.
        if (Receipt is not { } receipt) return new LicenceOutcome(LicenceFailure.NotActivated);

        IsWorking = true;
        try
        {
            var released = await _client.DeactivateAsync(receipt);
            if (!released.Succeeded) return LicenceOutcome.From(released.Failure, released.Refusal);

            // The receipt is cleared only after the server confirms the release, so a failed call
            // leaves the licence in place.
            _store.ClearReceipt();
            _forced = null;
            Refresh();
            return LicenceOutcome.Success;
        }
        finally { IsWorking = false; }
    }

    // MARK: The trial

    /// Starts the trial on this machine, when it has not been used. It starts
    /// the local date and then fetches a server-signed pass; a PC that cannot
    /// reach the server keeps the local date. It reports `TrialOver` when a
    /// trial was already used, so the page can say so.
    public async Task<LicenceOutcome> StartTrialAsync()
    {
        if (IsWorking) return new LicenceOutcome(LicenceFailure.Busy);

        _forced = null;
        // Clearing the forced status and refreshing first means the switch sees the real stored
        // state.
        Refresh();
        switch (Status)
        {
            case LicenceStatus.Lapsed:
                return new LicenceOutcome(LicenceFailure.TrialOver);
            case LicenceStatus.Unstarted:
                break;
            default:
                // Licensed or already on trial: nothing to start, reported as success.
                return LicenceOutcome.Success;
        }

        IsWorking = true;
        // Set before the local trial starts, so the Refresh inside BeginLocalTrial does not launch
        // a second, background fetch.
        _fetchingTrialPass = true;
        try
        {
            BeginLocalTrial();
            await FetchTrialPass();
        }
        finally
        {
            _fetchingTrialPass = false;
            IsWorking = false;
        }
        Refresh();
        // The pass may date the trial earlier than the local start, which can leave it already
        // lapsed.
        return Status is LicenceStatus.Lapsed ? new LicenceOutcome(LicenceFailure.TrialOver) : LicenceOutcome.Success;
    }

    /// Starts the trial here, now, when none has been started, without asking
    /// the server. The server's pass is fetched with the next check.
    public void BeginLocalTrial()
    {
        // Only an unstarted, enforced, unforced state writes a start date, so calling it twice
        // never moves the date.
        if (!IsEnforced || _forced is not null || Status is not LicenceStatus.Unstarted) return;
        _log?.Invoke("licence: trial started on this PC");
        _store.SaveTrialStart(_clock.GetUtcNow());
        Refresh();
    }

    /// The address to buy at, in the given currency.
    public Uri BuyPage(PriceCurrency currency) => _client.BuyPage(currency);

    /// Called on every `Refresh` during the trial, so it is bounded twice over:
    /// a pass that still covers today is kept until it runs out, and a request
    /// is not made again inside `TrialPassRetry` of the last one.
    private void EnsureTrialPass(DateTimeOffset now)
    {
        if (Configuration.PublicKey is null || _fetchingTrialPass) return;
        // A pass still in its update window is not re-fetched.
        if (VerifiedTrialPass()?.IncludesUpdates(now) == true) return;
        if (_lastTrialPassAttempt is { } last && now - last < TrialPassRetry) return;
        _fetchingTrialPass = true;
        // Fire and forget; the flag stays set until the background task finishes.
        _ = FetchTrialPassInBackground();
    }

    // MARK: The server's word for the trial

    /// Asks for this machine's trial pass, and keeps it only when its signature
    /// verifies against the key this build carries. Reports whether a new pass
    /// was stored.
    private async Task<bool> FetchTrialPass()
    {
        if (Configuration.PublicKey is not { } publicKey) return false;

        // Stamped before the request, so a failing or hanging server still counts toward the
        // one-hour retry.
        _lastTrialPassAttempt = _clock.GetUtcNow();
        var passed = await _client.TrialPassAsync(_machine.DeviceId);
        if (passed.Value is not { } signed)
        {
            _log?.Invoke($"licence: no trial pass ({passed.Failure}), the local date stands");
            return false;
        }

        // Nothing that does not carry the key's own signature is kept: a pass
        // from anywhere else would extend the trial by writing a file.
        if (TrialPassVerifier.Verify(signed, publicKey, _machine.DeviceId, Configuration.Product).Value is null)
        {
            _log?.Invoke("licence: the trial pass from the server does not verify");
            return false;
        }

        _store.SaveTrialPass(signed);
        return true;
    }

    private async Task FetchTrialPassInBackground()
    {
        var fetched = false;
        try { fetched = await FetchTrialPass(); }
        finally { _fetchingTrialPass = false; }
        // Refresh only when a new pass landed; it runs on whatever thread the await resumes on.
        if (fetched) Refresh();
    }
}
