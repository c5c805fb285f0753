/*
 * Collects the callbacks a module's phase view calls: four required actions, plus optional stop,
 * empty-trash and too-big deselection actions and an idle secondary key.
 */
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.Painel.Components;

public sealed record ModulePhaseActions(
    Action Scan, Action CancelConfirm, Action Confirm, Action Done,
    Action? Stop = null, Action? EmptyTrash = null, Action? DeselectTooBig = null,
    (Func<string> Title, Action Activate)? IdleSecondary = null);
