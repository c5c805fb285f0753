using System;
using System.Collections.Generic;
using System.Linq;
using QuasaLor.Core.Localization;
using QuasaLor.Core.Startup;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Windows.System;

namespace QuasaLor.App.Channels;

/// <summary>One autorun, toggled from the keyboard or a click. The state is a LED, not colour
/// alone. A row that is orphaned, or whose logon still needs a password, says so with a word,
/// and the ones Windows will not change say that instead of being switches to nothing.</summary>
internal sealed class StartupRow : Pressable
{
    private readonly StartupChannel _channel;
    private readonly MonoLabel _state;
    private readonly CheckLed _led = new();
    private StartupItem _item;

    private readonly Border _face = new()
    {
        CornerRadius = new CornerRadius(8),
        Padding = new Thickness(12, 7, 12, 7),
    };

    private readonly MiddleTrimmedText _path = new();

    public StartupRow(StartupChannel channel, StartupItem item)
        : base(true)
    {
        _channel = channel;
        _item = item;
        _state = new MonoLabel(() => L10n.String(_item.IsOn ? "startup.state.on" : "startup.state.off"), MonoTone.Muted, 11, 0.1).Silent();

        // The name, the owner, the command, the cells: the switch is a LED.
        PainelText name = new PainelText(() => item.Name, 14, MonoTone.Text, null, FontWeights.SemiBold);
        name.Silent();
        PainelText owner = new PainelText(OwnerText, 12, MonoTone.Muted);
        owner.Silent();
        StackPanel lead = new() { Orientation = Orientation.Horizontal, Spacing = 10 };
        lead.Children.Add(name);
        lead.Children.Add(owner);
        StackPanel stack = new() { Spacing = 2 };
        stack.Children.Add(lead);
        stack.Children.Add(_path);
        List<FrameworkElement> cells =
        [
            new ScaledWidth(PainelA11y.Decoration(_led), 28),
            stack,
        ];
        // An orphan gets the accent chip; the owner text already names the missing owner, so the
        // chip marks the state without colour alone.
        if (item.IsOrphan) cells.Add(Chip(() => L10n.String("startup.tag.orphan"), accent: true));
        // The password chip only shows on rows that can be toggled, since a read-only row never
        // asks for a logon.
        if (item.NeedsAdmin && item.CanToggle) cells.Add(Chip(() => L10n.String("startup.tag.password"), accent: false));
        cells.Add(new ScaledWidth(_state, 52));

        // The last cell reveals the target; a row without one still holds the seat.
        // Every row adds this cell, so column counts stay equal and the state column lines up
        // across rows; an orphan's target is gone, so it gets an empty decorative seat instead of
        // a reveal key.
        cells.Add(new ScaledWidth(item.Target is not null && !item.IsOrphan ? (FrameworkElement)new ItemRow.RevealKey(() => PainelShell.Reveal(item.Target!)) : PainelA11y.Decoration(new Grid()), 40));
        Grid grid = new() { ColumnSpacing = 12 };
        for (int i = 0; i < cells.Count; i++)
        {
            // Column 1 is the name, owner and path stack; it takes the spare width so the path
            // trims in the middle while the LED, chips, state and reveal cells keep their natural
            // size.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = i == 1 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
            Grid.SetColumn(cells[i], i);
            cells[i].VerticalAlignment = VerticalAlignment.Center;
            grid.Children.Add(cells[i]);
        }
        _face.Child = grid;
        Content = _face;
        Margin = new Thickness(0, 0, 0, 2);
        KeyDown += (_, e) =>
        {
            // Only Up and Down are taken here; other keys fall through so Pressable can still
            // activate the row.
            if (e.Key is not (VirtualKey.Down or VirtualKey.Up)) return;
            e.Handled = true;
            Move(down: e.Key == VirtualKey.Down);
        };
        Tapped += (_, _) => Focus(FocusState.Pointer);
        if (item.NeedsAdmin && item.CanToggle) ToolTipService.SetToolTip(this, L10n.String("startup.tag.password.help"));
        Update();
    }

    private static FrameworkElement Chip(Func<string> text, bool accent) =>
        new MonoLabel(text, accent ? MonoTone.Accent : MonoTone.Muted, 10, 0.1).Silent();

    private string OwnerText() => _item.IsOrphan
        ? (_item.Owner is { } gone ? L10n.String("startup.owner.gone", gone) : L10n.String("startup.owner.goneUnknown"))
        : _item.Owner ?? (_item.Source == StartupSource.MsixLogon ? "Microsoft Store" : L10n.String("startup.owner.unknown"));

    private void Move(bool down)
    {
        Panel parent = (Panel)Parent!;
        // Neighbours that are not StartupRow, such as headers, are skipped; at either end nothing
        // moves and focus stays put.
        int index = parent.Children.IndexOf(this) + (down ? 1 : -1);
        while (index >= 0 && index < parent.Children.Count)
        {
            if (parent.Children[index] is StartupRow row) { row.Focus(FocusState.Keyboard); row.StartBringIntoView(); return; }
            index += down ? 1 : -1;
        }
    }

    protected override void Activate()
    {
        // A row Windows will not change ignores clicks and keys, matching the ListItem peer that
        // offers no toggle.
        if (!_item.CanToggle) return;
        _channel.Toggle(_item);
    }

    public void Update()
    {
        // The LED still holds the old state here, so it is read before the item is replaced to
        // tell whether the switch flipped.
        bool wasOn = _led.IsOn;
        // The channel may have rebuilt its list with new instances; matching by Id picks up the
        // fresh state, and an item that has left the list keeps the last copy.
        _item = _channel.Items.FirstOrDefault(found => found.Id == _item.Id) ?? _item;
        _led.IsOn = _item.IsOn;
        _state.Refresh();
        Refresh();
        // Screen readers hear the change only when the state really flipped, not on every refresh.
        if (wasOn != _item.IsOn) (FrameworkElementAutomationPeer.FromElement(this) as PainelPeer)?.ToggleChanged(wasOn, _item.IsOn);
    }

    public override void Refresh()
    {
        PainelFonts.Set(_path.Inner, PainelFonts.Mono, 11);
        _path.Inner.Foreground = PainelBrushes.Brush(PainelView.P.Muted);
        _path.Text = _item.Target ?? _item.Command;
        // Dimmed while the channel is still toggling this item.
        Opacity = _channel.Busy.Contains(_item.Id) ? 0.6 : 1;
        RefreshFocus(8);
    }

    private string Spoken()
    {
        // State comes first, then owner and tags, so the most useful word is heard first; the name
        // is spoken separately by the peer.
        List<string> parts = [L10n.String(_item.IsOn ? "startup.state.on.spoken" : "startup.state.off.spoken"), OwnerText()];
        if (_item.IsOrphan) parts.Add(L10n.String("startup.tag.orphan.spoken"));
        if (_item.NeedsAdmin && _item.CanToggle) parts.Add(L10n.String("startup.tag.password.spoken"));
        if (!_item.CanToggle) parts.Add(L10n.String("windows.startup.readOnly.spoken"));
        return string.Join(", ", parts);
    }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
        // A row Windows will not change says so, and is read as what it is: a row, not a switch.
        if (!_item.CanToggle) return new PainelPeer(this, "StartupRow", AutomationControlType.ListItem, () => _item.Name, Spoken) { HasChildren = true };
        return new PainelPeer(this, "StartupRow", AutomationControlType.CheckBox,
            () => _item.Name,
            Spoken)
        {
            Toggled = () => _item.IsOn,
            Toggle = Activate,
            HasChildren = true,
        };
    }
}
