/*
 * Extension helpers for UI Automation: one hides purely visual elements from screen readers, the
 * other announces a message through an element's automation peer.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;

namespace QuasaLor.Painel.Accessibility;

public static class PainelA11y
{
    public static T Decoration<T>(this T element) where T : UIElement
    {
        // Raw view drops it from both the control and content views.
        AutomationProperties.SetAccessibilityView(element, AccessibilityView.Raw);
        return element;
    }

    /// <summary>
    /// Creates a peer when none exists; high priority lets the current announcement finish first.
    /// </summary>
    public static void Announce(this FrameworkElement source, string message, bool highPriority = false)
        => (FrameworkElementAutomationPeer.FromElement(source)
            ?? FrameworkElementAutomationPeer.CreatePeerForElement(source))?.RaiseNotificationEvent(
            AutomationNotificationKind.ActionCompleted,
            highPriority
                ? AutomationNotificationProcessing.CurrentThenMostRecent
                : AutomationNotificationProcessing.MostRecent,
            message, "QuasaLor.Announce");
}
