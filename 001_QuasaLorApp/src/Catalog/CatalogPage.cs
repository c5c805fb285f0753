/*
 * Builds a scrollable showcase page of dashboard component samples, each registered under a name
 * in a fixed order in the constructor. Section builds and appends a sample, or skips it when a
 * single-section filter is set and the name differs. The column is then wrapped in a scroll viewer
 * and becomes the page content. Refresh applies the current background brush and theme.
 */
using System;
using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.App.Catalog;

/// <summary>Vitrina do catálogo de componentes do painel; com <c>only</c> mostra apenas essa secção.</summary>
internal sealed class CatalogPage : PainelView
{
    private readonly Grid _root = new();
    private readonly StackPanel _column = new() { Spacing = 28, Padding = new Thickness(32) };
    private readonly string? _only;

    public CatalogPage(string? only)
    {
        _only = only;
        Section("numbers", CatalogSamples.Numbers);
        Section("meters", CatalogSamples.Meters);
        Section("labels", CatalogSamples.Labels);
        Section("buttons", CatalogSamples.Buttons);
        Section("hold", CatalogSamples.Hold);
        Section("logo", CatalogSamples.Logo);
        Section("channels", CatalogSamples.Channels);
        Section("channels-short", CatalogSamples.ChannelsShort);
        Section("rows", CatalogSamples.Rows);
        Section("phase-idle", () => CatalogSamples.Phase(PainelPhase.Idle));
        Section("phase-scanning", () => CatalogSamples.Phase(PainelPhase.Scanning));
        Section("phase-cleaning", () => CatalogSamples.Phase(PainelPhase.Cleaning));
        Section("phase-empty", () => CatalogSamples.Phase(PainelPhase.Empty));
        Section("phase-confirm-trash", () => CatalogSamples.Phase(PainelPhase.Confirm));
        Section("phase-confirm-delete", () => CatalogSamples.Phase(PainelPhase.Confirm, CleanDestination.Delete));
        Section("phase-confirm-warn", () => CatalogSamples.Phase(PainelPhase.Confirm, warnings: true));
        Section("phase-confirm-cloud", () => CatalogSamples.Phase(PainelPhase.Confirm, cloudOnly: true));
        Section("phase-success", () => CatalogSamples.Phase(PainelPhase.Success));
        Section("phase-flow", CatalogSamples.PhaseFlow);
        _root.Children.Add(new ScrollViewer { Content = _column });
        Content = _root;
        // Called last so the root exists before its background and the page theme are first
        // applied.
        Refresh();
    }

    public override void Refresh()
    {
        _root.Background = PainelBrushes.Brush(PainelView.P.Bg);
        RequestedTheme = PainelContext.ElementTheme;
    }

    private void Section(string name, Func<UIElement> make)
    {
        // With a null filter every section appears in registration order. With "logo" only the
        // logo sample is built, because make runs after the check and skipped samples are never
        // constructed. A name matching no section leaves the column empty.
        if (_only is not null && _only != name) return;
        _column.Children.Add(make());
    }
}
