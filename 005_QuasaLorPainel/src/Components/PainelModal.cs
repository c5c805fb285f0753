using QuasaLor.Core.Localization;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace QuasaLor.Painel.Components;

/// <summary>
/// Holds the main content of the window; while <see cref="Blocked"/> is set, that content is
/// hidden from UI Automation.
/// </summary>
public sealed class ModalBackdrop : ContentControl
{
    public bool Blocked { get; set; }

    public ModalBackdrop(UIElement content)
    {
        Content = content;
        IsTabStop = false;
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        VerticalContentAlignment = VerticalAlignment.Stretch;
        HorizontalAlignment = HorizontalAlignment.Stretch;
        VerticalAlignment = VerticalAlignment.Stretch;
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new Peer(this);

    private sealed class Peer(ModalBackdrop owner) : FrameworkElementAutomationPeer(owner)
    {
        protected override IList<AutomationPeer> GetChildrenCore()
        {
            // When blocked, the content has no automation children, so nothing behind a
            // dialog is reachable through UI Automation.
            return owner.Blocked ? [] : base.GetChildrenCore();
        }
    }
}

/// <summary>
/// One non-dismissible overlay above the main content. Showing it makes the
/// <see cref="ModalBackdrop"/> inert and moves focus inside; closing restores the focus the
/// backdrop took. Escape and activation are the caller's business.
/// </summary>
public sealed class ModalLayer : Grid
{
    private readonly ModalBackdrop _backdrop;
    private readonly Grid _overlay = new() { Visibility = Visibility.Collapsed };
    private XamlRoot? _root;
    private DependencyObject? _returnFocus;

    public ModalLayer(UIElement content)
    {
        _backdrop = new ModalBackdrop(content);
        Children.Add(_backdrop);
        Children.Add(_overlay);
    }

    public bool IsShowing => _overlay.Visibility == Visibility.Visible;

    public void Show(FrameworkElement card, Control first, Action dismiss)
    {
        _root = XamlRoot;
        // Focus is captured before anything changes, so Close can return to the element the user
        // left; with no XamlRoot yet there is nothing to restore.
        _returnFocus = _root is null ? null : FocusManager.GetFocusedElement(_root) as DependencyObject;

        // Only one overlay exists at a time: showing again discards the previous card and scrim
        // without restoring focus in between.
        _overlay.Children.Clear();
        _overlay.Children.Add(new PainelScrim(dismiss));
        card.Margin = new Thickness(18);
        card.HorizontalAlignment = HorizontalAlignment.Center;
        card.VerticalAlignment = VerticalAlignment.Center;
        // Continue Tab traversal from the card into its own buttons rather than back to the
        // background. (The background is excluded from the tree by ModalBackdrop while blocked.)
        card.TabFocusNavigation = KeyboardNavigationMode.Cycle;
        _overlay.Children.Add(card);
        _overlay.Visibility = Visibility.Visible;
        // Blocked is set but the peer is not told, so the automation tree reflects the change only
        // when its children are next queried.
        _backdrop.Blocked = true;

        // The scrim and the card fade in together.
        _overlay.Opacity = 0;
        PainelMotion.To(_overlay, "Opacity", 1, 200, null, null);

        // The handler removes itself on first Loaded, so focus is moved once; if the control is
        // already loaded the event may not fire and focus stays put.
        RoutedEventHandler? focusFirst = null;
        focusFirst = (_, _) =>
        {
            first.Loaded -= focusFirst;
            first.Focus(FocusState.Keyboard);
        };
        first.Loaded += focusFirst;
    }

    public void Close()
    {
        _overlay.Children.Clear();
        _overlay.Visibility = Visibility.Collapsed;
        _backdrop.Blocked = false;
        // Focus returns only to a Control; any other captured element, or one already removed, is
        // simply dropped.
        if (_returnFocus is Control c) c.Focus(FocusState.Keyboard);
        _returnFocus = null;
    }
}

/// <summary>
/// The host's single way to put an overlay in front of everything else: the ledger, the
/// window notice, or whatever is asking for attention.
/// </summary>
public sealed class PainelRoot : Grid
{
    /// <summary>The root element of the current window, for entities that present modal
    /// overlays without holding a reference to the window or its host.</summary>
    public static PainelRoot? Current { get; private set; }

    /// <summary>
    /// Re-asserts this root as the ambient one.
    /// </summary>
    public void MakeCurrent() => Current = this;
    public ModalLayer Layer { get; }

    public PainelRoot(UIElement content)
    {
        // The newest root wins, so with several windows the last one built is Current until
        // another calls MakeCurrent.
        Current = this;
        Layer = new ModalLayer(content);
        Children.Add(Layer);
    }
}

/// <summary>
/// Replaces the platform's blocking dialogs, so they inherit the palette.
/// </summary>
public sealed class PainelDialog : PainelView
{
    private readonly Func<string> _title;
    private readonly Func<string> _message;
    private readonly TextBlock _titleText = new() { TextWrapping = TextWrapping.Wrap };
    private readonly TextBlock _messageText = new() { TextWrapping = TextWrapping.Wrap };
    private readonly Border _card = new() { BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(18), Padding = new Thickness(24) };

    private PainelDialog(Func<string> title, Func<string> message, Func<string> confirm, Action cancel, Action action, out PainelButton confirmKey)
    {
        _title = title;
        _message = message;

        AutomationProperties.SetHeadingLevel(_titleText, AutomationHeadingLevel.Level1);

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 6, 0, 0) };
        buttons.Children.Add(new PainelButton(() => L10n.Painel("action.cancel"), cancel, KeyKind.Raised));
        confirmKey = new PainelButton(confirm, action, KeyKind.Accent);
        buttons.Children.Add(confirmKey);

        var stack = new StackPanel { Spacing = 14 };
        stack.Children.Add(_titleText);
        stack.Children.Add(_messageText);
        stack.Children.Add(buttons);
        _card.Child = stack;
        Content = _card;

        AutomationProperties.SetIsDialog(this, true);
        PainelFocus.CancelOnEscape(this, cancel);
        PainelFocus.ConfirmOnEnter(this, action);
        Refresh();
    }

    /// <summary>Shows the dialog over the app, inertly blocking the main content until it resolves.</summary>
    public static void Present(Func<string> title, Func<string> message, Func<string> confirm, Action action)
    {
        // Throws if no root has been built yet.
        var layer = PainelRoot.Current!.Layer;
        var dialog = new PainelDialog(title, message, confirm, cancel: layer.Close,
            () => { layer.Close(); action(); }, out var confirmKey);
        // The scrim dismiss is wired to Close, so tapping outside cancels; initial focus goes to
        // the confirm button, which Enter also triggers.
        layer.Show(dialog, confirmKey, layer.Close);
    }

    public override void Refresh()
    {
        // The width cap is recomputed on refresh so it follows the scaling metric.
        MaxWidth = PainelContext.Metric(440);
        PainelFonts.Set(_titleText, PainelFonts.Inter, 18, FontWeights.SemiBold);
        _titleText.Text = _title();
        _titleText.Foreground = PainelBrushes.Brush(P.Text);

        PainelFonts.Set(_messageText, PainelFonts.Inter, 13);
        _messageText.Text = _message();
        _messageText.Foreground = PainelBrushes.Brush(P.Muted);

        _card.Background = PainelBrushes.Brush(P.Panel);
        _card.BorderBrush = PainelBrushes.Brush(P.Border);
    }

    protected override AutomationPeer OnCreateAutomationPeer()
        => new Accessibility.PainelPeer(this, "PainelDialog", AutomationControlType.Pane, _title) { HasChildren = true };
}
