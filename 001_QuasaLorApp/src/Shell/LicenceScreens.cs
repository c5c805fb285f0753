using QuasaLor.App.Channels;
using QuasaLor.Core.Licensing;
using QuasaLor.Painel.Components;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.App.Shell;

/// Wires the two paywall screens into the window's one coverage
/// layer. The layer is for a reason while anything is in it:
/// the short window states one and leaves, the
/// terms paywall states one that only the answers on the page take
/// away.
internal sealed class LicenceScreens(PainelRoot root, AppServices services)
{
    /// What the action that was held back runs once the answer is
    /// in, if there still is an answer to run it.
    private Action? _resume;

    /// The caller of the page behind a link, kept so a second link
    /// arriving while the page is open fills it rather than opening
    /// a window underneath it.
    private LicenceActivationView? _activation;

    private LicenceController Licence => services.Licence;

    /// The layer went away, one way or another.
    public event Action? Closed;

    public void Blocked(PaywallReason reason, Action resume)
    {
        // A new block replaces any resume still waiting, so at most one held action is pending.
        _resume = resume;
        _activation = null;

        // Activated and Close both end in Close, which decides whether the held action runs.
        var view = new ShortPaywall(reason, services, Close, Activated, Activation);
        root.Layer.Show(view, view.First, Close);
    }

    /// The terms over, asked for from Home. Being asked for by the
    /// place the screen belongs is the person's own action, nothing
    /// is held back in it, and there is nothing to resume once it
    /// is closed.
    public void EndOfTrial()
    {
        _resume = null;
        _activation = null;

        var view = new EndOfTrialPaywall(services, Activation, Close);
        ShowFull(view, view.First);
    }

    public void Activation()
    {
        // Given up for a longer window: switching from the
        // short-window screen must not raise that
        // window under the activation screen - it is no longer
        // what the person is doing.
        root.Layer.Close();

        // The reference is kept so a link that arrives later can fill this page instead of
        // stacking another.
        var view = _activation = new LicenceActivationView(services, Close);
        ShowFull(view, view.First);
    }

    /// A purchase-completion link arrived. Opens the activation
    /// page when it is not open, then fills its codes without
    /// submitting them: someone may have opened the link
    /// and kept using this device, and what they paid for is not
    /// wanted typed twice over a page they had already reached on
    /// their own.
    public void ActivationByLink(string key)
    {
        // Activation always sets _activation, so the call below has a page to fill.
        if (_activation is null) Activation();
        _activation.TakeLink(key);
    }

    /// The terms' end screen, shown once: only when the
    /// terms are over, the first launch is behind the person, and
    /// no other screen is covering the window.
    public void OpenEndOfTrialOnce()
    {
        if (Licence.Status is not LicenceStatus.Lapsed
            || !services.Settings.OnboardingDone
            || services.Settings.EndOfTrialShown
            || root.Layer.IsShowing)
        {
            return;
        }

        // The flag is saved before the screen opens, so a crash while it is showing does not show
        // it again.
        services.Settings.EndOfTrialShown = true;
        services.SaveSettings();
        EndOfTrial();
    }

    private void ShowFull(FrameworkElement view, Control first)
    {
        // The view is shown first and its margins are overridden afterward, which replaces
        // whatever inset the layer applies.
        root.Layer.Show(view, first, Close);
        // Covers the anchor's own inset, so the veil is full-bleed
        // behind the caption band too.
        view.Margin = new Thickness(0);
        view.HorizontalAlignment = HorizontalAlignment.Stretch;
        view.VerticalAlignment = VerticalAlignment.Stretch;
    }

    private void Activated() => Close();

    /// The action held back runs once, and only when the answer
    /// left an entitlement behind.
    private void Close()
    {
        root.Layer.Close();
        _activation = null;

        if (_resume is { } resume)
        {
            // Resume is cleared before the entitlement test, so a blocked answer drops the action
            // instead of keeping it for a later close.
            _resume = null;
            if (Licence.Entitlement.Kind != EntitlementKind.ReadOnly)
                resume();
        }

        Closed?.Invoke();
    }
}
