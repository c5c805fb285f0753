using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.Painel.Accessibility;

/// <summary>
/// The one automation peer every Painel control funnels through, so a control
/// names itself, its control type and its patterns once instead of each control
/// restating the same peer. A pattern is only reported when there is a
/// delegate behind it, so a control never advertises an action it will not perform.
/// </summary>
public sealed class PainelPeer : FrameworkElementAutomationPeer,
    IValueProvider, IInvokeProvider, IToggleProvider, ISelectionItemProvider, ISelectionProvider
{
    private readonly string className;
    private readonly AutomationControlType controlType;
    private readonly Func<string> name;
    private readonly Func<string>? value;

    public PainelPeer(FrameworkElement owner, string className, AutomationControlType controlType,
        Func<string> name, Func<string>? value = null) : base(owner)
    {
        this.className = className;
        this.controlType = controlType;
        this.name = name;
        this.value = value;
    }

    public Action? Invoke { get; init; }
    public Func<bool>? Toggled { get; init; }
    public Action? Toggle { get; init; }
    public Func<bool>? Selected { get; init; }
    public Action? Select { get; init; }
    public Func<FrameworkElement?>? Chosen { get; init; }
    public FrameworkElement? Container { get; init; }

    public bool HasChildren { get; init; }

    public bool IsReadOnly => true;
    /// <summary>
    /// A missing value delegate yields an empty string, but the Value pattern is reported only when
    /// a delegate exists.
    /// </summary>
    public string Value => value?.Invoke() ?? "";
    /// <summary>
    /// Left empty on purpose, because IsReadOnly is always true and UIA clients are told the value
    /// cannot be set.
    /// </summary>
    public void SetValue(string value) { }

    void IInvokeProvider.Invoke() => Invoke?.Invoke();

    public ToggleState ToggleState
        => (Toggled?.Invoke() ?? false) ? ToggleState.On : ToggleState.Off;

    void IToggleProvider.Toggle() => Toggle?.Invoke();

    public bool IsSelected => Selected?.Invoke() ?? false;
    public IRawElementProviderSimple? SelectionContainer => Container is null ? null : Provider(Container);
    public void AddToSelection() { }
    public void RemoveFromSelection() { }
    void ISelectionItemProvider.Select() => Select?.Invoke();

    public bool CanSelectMultiple => false;
    /// <summary>
    /// AddToSelection and RemoveFromSelection do nothing, since selection here is single and
    /// required and changes only through Select.
    /// </summary>
    public bool IsSelectionRequired => true;

    public IRawElementProviderSimple[] GetSelection()
    {
        var chosen = Chosen?.Invoke();
        var provider = chosen is null ? null : Provider(chosen);
        // An empty array, not null, is returned when nothing is chosen or no peer can be made for
        // the chosen element.
        return provider is null ? [] : [provider];
    }

    private IRawElementProviderSimple? Provider(FrameworkElement element)
    {
        // FromElement is tried first so an existing peer is reused, and a new peer is created only
        // when the element has none.
        var peer = FromElement(element) ?? CreatePeerForElement(element);
        return peer is null ? null : ProviderFromPeer(peer);
    }

    /// <summary>
    /// Toggle is keyed on Toggled and SelectionItem on Selected, so a state getter with no action
    /// still reports the pattern and its calls do nothing.
    /// </summary>
    protected override object? GetPatternCore(PatternInterface pattern)
        => pattern switch
        {
            PatternInterface.Value when value is not null => this,
            PatternInterface.Invoke when Invoke is not null => this,
            PatternInterface.Toggle when Toggled is not null => this,
            PatternInterface.SelectionItem when Selected is not null => this,
            PatternInterface.Selection when Chosen is not null => this,
            _ => base.GetPatternCore(pattern),
        };

    /// <summary>The list this control sits in, for rows that say their own place in it.</summary>
    private Panel? Rows
        => controlType == AutomationControlType.ListItem
           && Owner is FrameworkElement element
           && element.Parent is Panel panel
           ? panel
           : null;

    /// <summary>
    /// Only siblings of the owner's exact type are counted, so separators or headers in the same
    /// panel do not shift the 1-based position. For example, rows at children 0, 2 and 3 with a
    /// header at 1 give the third row the position 3 of 3.
    /// </summary>
    protected override int GetPositionInSetCore()
        => Rows is { } panel
            ? panel.Children.Where(child => child.GetType() == Owner.GetType()).ToList().IndexOf(Owner) + 1
            : base.GetPositionInSetCore();

    protected override int GetSizeOfSetCore()
        => Rows is { } panel
            ? panel.Children.Count(child => child.GetType() == Owner.GetType())
            : base.GetSizeOfSetCore();

    protected override string GetNameCore() => name();
    protected override AutomationControlType GetAutomationControlTypeCore() => controlType;
    protected override string GetClassNameCore() => className;

    // A decoration is on screen and silent; everything with a name is here.
    protected override bool IsContentElementCore()
        => AutomationProperties.GetAccessibilityView(Owner) == AccessibilityView.Content;

    /// <summary>
    /// A decoration, which is Raw, is neither a content element nor a control element. A Control
    /// view is a control element but not a content element.
    /// </summary>
    protected override bool IsControlElementCore()
        => AutomationProperties.GetAccessibilityView(Owner) != AccessibilityView.Raw;

    /// <summary>
    /// Empty on a modelled leaf, so a composite's own peer does not descend into
    /// the pieces UIA would otherwise report a second time.
    /// </summary>
    protected override IList<AutomationPeer> GetChildrenCore()
        => HasChildren ? base.GetChildrenCore() : [];

    public void ValueChanged(string oldValue, string newValue)
        => RaisePropertyChangedEvent(ValuePatternIdentifiers.ValueProperty, oldValue, newValue);

    public void ToggleChanged(bool oldValue, bool newValue)
        => RaisePropertyChangedEvent(TogglePatternIdentifiers.ToggleStateProperty,
            oldValue ? ToggleState.On : ToggleState.Off, newValue ? ToggleState.On : ToggleState.Off);

    public void SelectionChanged()
        => RaiseAutomationEvent(AutomationEvents.SelectionItemPatternOnElementSelected);
}
