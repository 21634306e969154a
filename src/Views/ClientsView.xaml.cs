/*
 * Lists client companies one page at a time, filtered by a free-text search and by status,
 * priority and country combo boxes. Every filter or page change ends in Refresh, which counts the
 * matching rows, brings the current page back into range, fetches only that slice and then updates
 * the pager labels and buttons. The _loading flag stays raised while the filters are filled or
 * reset, so programmatic selection changes do not each query the database. Loaded fills the
 * filters before clearing the flag and running the first refresh. Double-click and New open
 * ClientDetailView through the main window, and import and export exchange CSV files through the
 * repository.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using SalesGUARD.Models;
using SalesGUARD.Services;

namespace SalesGUARD.Views;

/// <summary>Annuaire des entreprises, avec filtres, pagination serveur et import/export CSV.</summary>
public partial class ClientsView : UserControl, IQuickActions
{
    private readonly MainWindow _main;
    private bool _loading = true;          // bloque les rafraîchissements pendant l'init des filtres
    /// <summary>
    /// Zero-based page index. Next_Click can push it past the last page, and Refresh brings it back
    /// into range.
    /// </summary>
    private int _page;
    private int _pageSize = 50;
    private int _total;
    /// <summary>
    /// Sentinel first entry of each filter combo meaning no filter. Sel turns it into an empty
    /// string before it reaches the repository.
    /// </summary>
    private const string TOUS = "Tous";

    public ClientsView(MainWindow main)
    {
        _main = main;
        InitializeComponent();
        Loaded += (_, _) =>
        {
            LoadFilters();
            _loading = false;
            Refresh();
        };
    }

    // ---------------------------------------------------------- Filtres & tableau

    private void LoadFilters()
    {
        // The sentinel is prepended so that index 0 always means no filter, which Reset_Click
        // relies on.
        FStatus.ItemsSource = new[] { TOUS }.Concat(ClientStatuses.All).ToList();
        FStatus.SelectedIndex = 0;
        FPriority.ItemsSource = new[] { TOUS }.Concat(Priorities.All).ToList();
        FPriority.SelectedIndex = 0;
        var countries = new List<string> { TOUS };
        countries.AddRange(Repo.ClientCountries());
        FCountry.ItemsSource = countries;
        FCountry.SelectedIndex = 0;
        FPageSize.ItemsSource = new[] { 25, 50, 100, 200 };
        // Selects the boxed 50 from the array. PageSize_Changed ignores this change because
        // _loading is still true.
        FPageSize.SelectedItem = _pageSize;
    }

    /// <summary>Recharge la page courante selon les filtres. Ne fait rien pendant l'initialisation
    /// (afin de ne pas interroger la base en cascade à chaque case remplie).</summary>
    private void Refresh()
    {
        if (_loading) return;
        try
        {
            string? search = FSearch.Text;
            string? status = Sel(FStatus), prio = Sel(FPriority), country = Sel(FCountry);
            _total = Repo.ClientsCount(search, status, prio, country);
            // Rounds up, so 120 rows at 50 per page gives 2.4, which becomes 3 pages. Zero rows
            // still gives 1 page, so index 0 stays valid.
            int pageCount = Math.Max(1, (int)Math.Ceiling(_total / (double)_pageSize));
            // Handles a result set that shrank or a Next press past the end. For example, index 4
            // with 3 pages becomes 2.
            if (_page >= pageCount) _page = pageCount - 1;
            if (_page < 0) _page = 0;
            // The row offset is the page index times the page size, so index 2 at 50 per page
            // fetches rows 100 to 149.
            var page = Repo.ClientsPage(_page * _pageSize, _pageSize, search, status, prio, country);
            Grid.ItemsSource = page;
            UpdatePager(pageCount, page.Count);
        }
        catch (Exception ex) { MainWindow.Toast("CrmGUARD", Loc.T("CB.ErrorPrefix") + ex.Message, MainWindow.NotifyKind.Error); }
    }

    private void UpdatePager(int pageCount, int shownOnPage)
    {
        // The page is shown one-based, so index 0 reads as page 1.
        TxtCount.Text = _total == 0 ? "Aucun client" : $"{_total} client(s) · page {_page + 1} sur {pageCount}";
        TxtPage.Text = _total == 0 ? "" : $"{shownOnPage} affiché(s) sur cette page";
        BtnPrev.IsEnabled = _page > 0;
        // With a single page, both Prev and Next are disabled.
        BtnNext.IsEnabled = _page < pageCount - 1;
    }

    /// <summary>Valeur sélectionnée d'un filtre, ou une chaîne vide s'il vaut « Tous ».</summary>
    private static string Sel(ComboBox cb)
    {
        string? v = cb.SelectedItem as string;
        // A null or empty selection is also treated as no filter.
        return string.IsNullOrEmpty(v) || v == TOUS ? "" : v;
    }

    /// <summary>
    /// Any change in criteria returns to the first page, since the old index may point beyond the
    /// new results.
    /// </summary>
    private void Search_Changed(object sender, TextChangedEventArgs e) { _page = 0; Refresh(); }
    private void Filter_Changed(object sender, SelectionChangedEventArgs e) { _page = 0; Refresh(); }

    private void PageSize_Changed(object sender, SelectionChangedEventArgs e)
    {
        // Skips the selection made by LoadFilters during initialisation.
        if (_loading) return;
        if (FPageSize.SelectedItem is int n) _pageSize = n;
        _page = 0;
        Refresh();
    }

    private void Prev_Click(object sender, RoutedEventArgs e) { if (_page > 0) { _page--; Refresh(); } }
    /// <summary>
    /// No upper bound is checked here. Refresh clamps the index against the fresh page count.
    /// </summary>
    private void Next_Click(object sender, RoutedEventArgs e) { _page++; Refresh(); }

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        // Each of the four assignments below fires Search_Changed or Filter_Changed, which return
        // early while the flag is up. A single Refresh then follows.
        _loading = true;
        FSearch.Text = "";
        FStatus.SelectedIndex = 0;
        FPriority.SelectedIndex = 0;
        FCountry.SelectedIndex = 0;
        _loading = false;
        _page = 0;
        Refresh();
    }

    /// <summary>
    /// Opens the detail view with a null id, whereas a double-click passes an existing client's Id.
    /// </summary>
    private void New_Click(object sender, RoutedEventArgs e) => _main.ShowView(new ClientDetailView(_main, null, 0));

    // -------------------------------------------------- Raccourcis de navigation

    /// <summary>Place le curseur dans la recherche plein texte.</summary>
    public bool FocusSearch() { FSearch.Focus(); FSearch.SelectAll(); return true; }

    /// <summary>Crée un nouveau client (Ctrl+N).</summary>
    public bool NewItem() { New_Click(this, new RoutedEventArgs()); return true; }

    /// <summary>La liste est la racine de la navigation : rien à faire de plus.</summary>
    public bool GoBack() => false;

    private void Grid_DoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Does nothing unless the selected row is a Client.
        if (Grid.SelectedItem is Client c) _main.ShowView(new ClientDetailView(_main, c.Id, 0));
    }

    // ------------------------------------------------------ Import / Export CSV

    private void Import_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog { Filter = "CSV (*.csv)|*.csv|Tous les fichiers (*.*)|*.*", Title = "Importer des clients depuis un CSV" };
        if (dlg.ShowDialog() != true) return;

        // The import runs only inside the confirmation callback, which reads the chosen path from
        // the captured dialog.
        MainWindow.Ask(
            "Importer des clients",
            "Le fichier doit suivre le format de l'export (colonnes Nom;Secteur;Taille;Pays;TVA;Email;… séparées par des points-virgules). "
            + "Chaque ligne crée un nouveau client. Continuer ?",
            "Importer", false, () =>
        {
            try
            {
                // Returns the number of rows created and skipped. The message describes skipped
                // rows as rows without a name.
                var (imported, skipped) = Repo.ImportClientsCsv(dlg.FileName);
                _page = 0;
                Refresh();
                string msg = $"{imported} client(s) importé(s)."
                    + (skipped > 0 ? $" {skipped} ligne(s) ignorée(s) (sans nom)." : "");
                // Shown as a success only when at least one client was created, otherwise as
                // information.
                MainWindow.Toast("Import terminé", msg, imported > 0 ? MainWindow.NotifyKind.Success : MainWindow.NotifyKind.Info);
            }
            catch (Exception ex)
            {
                MainWindow.Toast("Import impossible", ex.Message, MainWindow.NotifyKind.Error);
            }
        });
    }

    private void Export_Click(object sender, RoutedEventArgs e)
    {
        // The suggested file name carries today's date, for example clients-20240105.csv.
        var dlg = new SaveFileDialog { FileName = "clients-" + DateTime.Now.ToString("yyyyMMdd") + ".csv", Filter = "CSV (*.csv)|*.csv" };
        if (dlg.ShowDialog() != true) return;

        try
        {
            // Repo.ClientsCsv takes no filter arguments, so the export does not follow the
            // on-screen filters.
            System.IO.File.WriteAllText(dlg.FileName, Repo.ClientsCsv(), new System.Text.UTF8Encoding(true));   // BOM pour l'accentuation
            MainWindow.Toast("CrmGUARD", "Export terminé.", MainWindow.NotifyKind.Success);
        }
        catch (Exception ex) { MainWindow.Toast("Export impossible", ex.Message, MainWindow.NotifyKind.Error); }
    }
}
