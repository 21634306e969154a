/*
 * Shows the activity history as a filtered, paged grid. Reload fetches entries from Repo into the
 * shared pager and rebuilds the entity choices, ApplyAndShow filters by entity and search text,
 * and Show renders the current page and button states. The _loading flag keeps handlers idle
 * during setup and resets.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SalesGUARD.Models;
using SalesGUARD.Services;

namespace SalesGUARD.Views;

/// <summary>
/// Historique de toutes les activités (traçabilité), avec pagination.
/// </summary>
public partial class HistoryView : UserControl
{
    private const string TOUS = "Tous";

    private readonly Pager<HistoryEntry> _pager = new();
    /// <summary>
    /// Starts true so events raised while controls are built are ignored until Loaded has filled
    /// the page-size list.
    /// </summary>
    private bool _loading = true;

    public HistoryView()
    {
        InitializeComponent();
        Loaded += (_, _) =>
        {
            FPageSize.ItemsSource = new[] { 25, 50, 100, 200 };
            FPageSize.SelectedItem = _pager.PageSize;
            _loading = false;
            Reload();
        };
    }

    private void Reload()
    {
        if (_loading) return;
        try
        {
            var all = Repo.History(1000);
            _pager.SetSource(all);
            // Liste des entités présentes
            var entities = new[] { TOUS }.Concat(all.Select(h => h.Entity).Distinct().OrderBy(x => x)).ToList();
            // The previous entity choice is kept only if it still appears among the reloaded
            // entities; otherwise the selection falls back to "Tous".
            var sel = FEntity.SelectedItem as string;
            FEntity.ItemsSource = entities;
            FEntity.SelectedItem = sel != null && entities.Contains(sel) ? sel : TOUS;
            ApplyAndShow();
        }
        catch (Exception ex) { MainWindow.Toast("CrmGUARD", Loc.T("CB.ErrorPrefix") + ex.Message, MainWindow.NotifyKind.Error); }
    }

    private void ApplyAndShow()
    {
        var q = FSearch.Text?.Trim() ?? "";
        var ent = FEntity.SelectedItem as string ?? TOUS;
        // An entry passes when its entity matches, or "Tous" is chosen, and, for non-empty search
        // text, Detail, Action or Entity contains it ignoring case.
        _pager.Apply(h =>
            (ent == TOUS || h.Entity == ent) &&
            (q.Length == 0 ||
             h.Detail.Contains(q, StringComparison.OrdinalIgnoreCase) ||
             h.Action.Contains(q, StringComparison.OrdinalIgnoreCase) ||
             h.Entity.Contains(q, StringComparison.OrdinalIgnoreCase)));
        Show();
    }

    private void Show()
    {
        Grid.ItemsSource = _pager.Page();
        TxtPage.Text = _pager.Summary("action", "actions");
        BtnPrev.IsEnabled = _pager.HasPrev;
        BtnNext.IsEnabled = _pager.HasNext;
    }

    private void Filter_Changed(object sender, TextChangedEventArgs e) { if (!_loading) ApplyAndShow(); }
    private void FilterSel_Changed(object sender, SelectionChangedEventArgs e) { if (!_loading) ApplyAndShow(); }

    private void Reset_Click(object? sender, RoutedEventArgs e)
    {
        // Without the flag, clearing both controls would trigger two refilters; with it, filtering
        // runs once at the end.
        _loading = true;
        FSearch.Text = "";
        if (FEntity.Items.Count > 0) FEntity.SelectedIndex = 0;
        _loading = false;
        ApplyAndShow();
    }

    private void Prev_Click(object sender, RoutedEventArgs e) { _pager.Prev(); Show(); }
    private void Next_Click(object sender, RoutedEventArgs e) { _pager.Next(); Show(); }

    private void PageSize_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (_loading) return;
        if (FPageSize.SelectedItem is int n)
        {
            _pager.PageSize = n;
            // Returns to the first page after the page size changes.
            _pager.First();
            Show();
        }
    }
}
