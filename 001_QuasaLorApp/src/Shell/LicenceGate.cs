using QuasaLor.Core.Licensing;

namespace QuasaLor.App.Shell;

/// The gate in front of an action that takes something away.
/// `Present` is what shows the paywall and runs the action
/// afterwards.
internal sealed class LicenceGate(LicenceController licence)
{
    /// Show the paywall and, when it was not showing, run `resume`
    /// once the paywall is over.
    public Action<PaywallReason, Action>? Present { get; set; }

    public bool Allows(LicenceAction action, Action resume)
    {
        // The first gated action starts the local trial, so a person who has never started is not
        // met by a paywall.
        if (licence.Status is LicenceStatus.Unstarted) licence.BeginLocalTrial();

        var entitlement = licence.Entitlement;
        // Any entitlement kind except Blocked lets the action run immediately. Resume is then not
        // called, because the caller goes ahead on its own.
        if (entitlement.Kind != EntitlementKind.ReadOnly) return true;

        var reason = action switch
        {
            LicenceAction.Uninstall => PaywallReason.Uninstall,
            LicenceAction.Update => PaywallReason.Update,
            _ => PaywallReason.Clean,
        };
        // Without Present set, a blocked action is refused with no screen shown. Resume is held
        // only by the paywall.
        Present?.Invoke(reason, resume);
        return false;
    }
}
