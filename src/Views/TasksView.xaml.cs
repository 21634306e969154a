/*
 * Task list screen: loads tasks from Repo into a pager, filters them in memory by priority and by
 * a search over title and client name, and shows one page at a time. The _loading flag mutes the
 * event handlers until Loaded has filled the combo boxes, and again during a reset, so the data is
 * fetched once. Toggling the done checkbox queries the repository again, while the other filters
 * reapply to the rows already loaded. Add and edit open TaskEditView with a callback that
 * navigates back to this list.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SalesGUARD.Models;
using SalesGUARD.Pdf;
using SalesGUARD.Services;

namespace SalesGUARD.Views;

/// <summary>Gestion des tâches/relances — liste paginée, recherche, filtres (priorité,
/// statut), marquer fait/à faire, CRUD.</summary>
public partial class TasksView : UserControl
{
    private readonly MainWindow _main;
    /// <summary>
    /// First entry of the priority filter, meaning no priority restriction.
    /// </summary>
    private const string TOUTES = "Toutes";
    private readonly Pager<TaskItem> _pager = new();
    /// <summary>
    /// Starts true so that change events raised while the controls are being populated don't filter
    /// or query early.
    /// </summary>
    private bool _loading = true;

    public TasksView(MainWindow main)
    {
        _main = main;
        InitializeComponent();
        Loaded += (_, _) =>
        {
            FPriority.ItemsSource = new[] { TOUTES }.Concat(Priorities.All).ToList();
            FPriority.SelectedIndex = 0;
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
            // The done checkbox decides which rows Repo.Tasks returns; any failure is shown as an
            // error toast instead of propagating.
            _pager.SetSource(Repo.Tasks(ChkDone.IsChecked == true));
            ApplyAndShow();
        }
        catch (System.Exception ex) { MainWindow.Toast("CrmGUARD", Loc.T("CB.ErrorPrefix") + ex.Message, MainWindow.NotifyKind.Error); }
    }

    private void ApplyAndShow()
    {
        var q = FSearch.Text?.Trim() ?? "";
        var prio = FPriority.SelectedItem as string ?? TOUTES;
        // An empty search matches every task; otherwise the search is a case-insensitive substring
        // match on title or client name.
        _pager.Apply(t => (prio == TOUTES || t.Priority == prio)
            && (q.Length == 0 || t.Title.Contains(q, System.StringComparison.OrdinalIgnoreCase) || t.ClientName.Contains(q, System.StringComparison.OrdinalIgnoreCase)));
        Show();
    }

    private void Show()
    {
        Grid.ItemsSource = _pager.Page();
        TxtPage.Text = _pager.Summary("tâche", "tâches");
        BtnPrev.IsEnabled = _pager.HasPrev;
        BtnNext.IsEnabled = _pager.HasNext;
    }

    private void Search_Changed(object sender, TextChangedEventArgs e) { if (!_loading) ApplyAndShow(); }

    private void Filter_Changed(object sender, RoutedEventArgs e)
    {
        // The done checkbox changes what is fetched, so it triggers a full reload rather than a
        // re-filter.
        if (sender == ChkDone) { Reload(); return; }
        if (!_loading) ApplyAndShow();
    }

    private void FilterSel_Changed(object sender, SelectionChangedEventArgs e) { if (!_loading) ApplyAndShow(); }

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        // The flag is raised while the controls are reset so that each change doesn't refresh on
        // its own; a single Reload follows.
        _loading = true; FSearch.Text = ""; FPriority.SelectedIndex = 0; ChkDone.IsChecked = false; _loading = false;
        Reload();
    }

    private void Prev_Click(object sender, RoutedEventArgs e) { _pager.Prev(); Show(); }
    private void Next_Click(object sender, RoutedEventArgs e) { _pager.Next(); Show(); }
    private void PageSize_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (_loading) return;
        // A new page size sends the view back to the first page.
        if (FPageSize.SelectedItem is int n) { _pager.PageSize = n; _pager.First(); Show(); }
    }

    private void Add_Click(object sender, RoutedEventArgs e)
        => _main.ShowView(new TaskEditView(_main, new TaskItem(), () => _main.Navigate("tasks")));

    private void Edit_Click(object sender, RoutedEventArgs e) => Edit();
    private void Grid_DoubleClick(object sender, MouseButtonEventArgs e) => Edit();
    private void Edit()
    {
        if (Grid.SelectedItem is not TaskItem t) return;
        _main.ShowView(new TaskEditView(_main, t, () => _main.Navigate("tasks")));
    }

    private void Delete_Click(object sender, RoutedEventArgs e)
    {
        // SelectedItem tient compte de la vue paginée (évite l'index serveur).
        if (Grid.SelectedItem is not TaskItem t) return;
        // The deletion and the refresh run only inside the confirmation callback.
        MainWindow.Ask("Supprimer la tâche", "« " + t.Title + " » sera supprimée.", "Supprimer", danger: true,
            () => { Repo.DeleteTask(t.Id, t.Title); Reload(); });
    }

    private void Done_Click(object sender, RoutedEventArgs e)
    {
        // The row checkbox's Tag carries its task; the new state is saved at once, then reloaded
        // so the done filter applies.
        if (sender is CheckBox cb && cb.Tag is TaskItem t)
        {
            Repo.SetTaskDone(t.Id, cb.IsChecked == true, t.Title);
            Reload();
        }
    }
}
