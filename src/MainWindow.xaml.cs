/*
 * Main shell window: a sidebar of buttons hosts one view at a time in MainContent, and Navigate
 * picks that view from a page key. On Loaded, Init migrates the local database. Only if that
 * succeeds does it run a silent backup, create draft invoices for due subscriptions and apply
 * company branding, and it then opens the dashboard in either case. Keyboard gestures reach the
 * current view when that view implements IQuickActions. Window geometry persists in a text file
 * that the constructor reads and Window_Closing writes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SalesGUARD.Services;
using SalesGUARD.Views;

namespace SalesGUARD;

public partial class MainWindow : Window
{
    // Gestes de navigation globaux
    public static readonly RoutedCommand FocusSearchCommand =
        new("FocusSearch", typeof(MainWindow), new InputGestureCollection { new KeyGesture(Key.F, ModifierKeys.Control) });
    public static readonly RoutedCommand NewItemCommand =
        new("NewItem", typeof(MainWindow), new InputGestureCollection { new KeyGesture(Key.N, ModifierKeys.Control) });
    public static readonly RoutedCommand GoBackCommand =
        new("GoBack", typeof(MainWindow), new InputGestureCollection { new KeyGesture(Key.Escape) });

    /// <summary>
    /// Geometry file in the roaming AppData folder. It holds one comma-separated line: width,
    /// height, left, top and a maximized flag of "1" or "0".
    /// </summary>
    private static readonly string _winFile = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SalesGUARD", "window.txt");

    /// <summary>
    /// True only after Db.Migrate succeeds in Init. While it is false, backup, auto-invoicing and
    /// branding are skipped.
    /// </summary>
    public bool DbReady { get; private set; }

    /// <summary>Vue courante si elle supporte les raccourcis d'action rapide.</summary>
    private IQuickActions? CurrentQuickActions => MainContent.Content as IQuickActions;

    /// <summary>
    /// Each shortcut is forwarded to the current view only if that view implements IQuickActions;
    /// otherwise the gesture does nothing.
    /// </summary>
    private void FocusSearch_Executed(object sender, ExecutedRoutedEventArgs e) => CurrentQuickActions?.FocusSearch();
    private void NewItem_Executed(object sender, ExecutedRoutedEventArgs e) => CurrentQuickActions?.NewItem();
    private void GoBack_Executed(object sender, ExecutedRoutedEventArgs e) => CurrentQuickActions?.GoBack();

    public MainWindow()
    {
        InitializeComponent();
        // Geometry is restored before the window is shown, so it applies at first display.
        // Database work waits for Loaded.
        RestoreWindowSize();
        UpdateLangButtons();
        Loaded += (_, _) => Init();
    }

    // ===== Langue =====

    private void LangFr_Click(object sender, RoutedEventArgs e) => SetLanguage("fr");
    private void LangEn_Click(object sender, RoutedEventArgs e) => SetLanguage("en");

    /// <summary>
    /// Saves the choice through Loc, applies the matching culture, then recolors the language
    /// buttons.
    /// </summary>
    private void SetLanguage(string lang)
    {
        Loc.I.SetLang(lang);
        Loc.ApplyCulture(lang);
        UpdateLangButtons();
    }

    private void UpdateLangButtons()
    {
        var active = (Brush)FindResource("BrushSidebarActive");
        var inactive = new SolidColorBrush(Color.FromRgb(0x9F, 0xB0, 0xC8));
        // Each button is colored on its own, so if Loc reports neither language, both buttons stay
        // in the grey-blue inactive color.
        BtnLangFr.Foreground = Loc.I.IsFrench ? active : inactive;
        BtnLangEn.Foreground = Loc.I.IsEnglish ? active : inactive;
    }

    // ===== Memorisation taille/position fenetre =====

    private void RestoreWindowSize()
    {
        // Any read or parse error is swallowed, which leaves the XAML defaults for whatever was
        // not yet applied.
        try
        {
            if (!File.Exists(_winFile)) return;
            var p = File.ReadAllText(_winFile).Split(',');
            // A file with fewer than five fields is ignored entirely. Otherwise each field is
            // applied separately, so one bad value only leaves its own dimension at the default.
            if (p.Length >= 5)
            {
                // Example: "1200,800,50,30,1" gives width 1200, height 800, left 50, top 30 and a
                // maximized start. A width of 400 or less, a height of 300 or less and a negative
                // position are skipped.
                if (double.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var w) && w > 400) Width = w;
                if (double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var h) && h > 300) Height = h;
                // Manual placement is switched on only by a valid left value. A top value alone
                // takes effect only if the XAML startup location already allows it.
                if (double.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var l) && l >= 0) { Left = l; WindowStartupLocation = WindowStartupLocation.Manual; }
                if (double.TryParse(p[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var t) && t >= 0) Top = t;
                if (p[4].Trim() == "1") WindowState = WindowState.Maximized;
            }
        }
        catch { }
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_winFile)!);
            // Si la fenêtre est maximisée ou minimisée, on utilise ses dimensions normales (RestoreBounds)
            // pour éviter de plantrer la fenêtre en mode plein écran ou minuscule au prochain démarrage.
            var isMax = WindowState == WindowState.Maximized ? "1" : "0";
            // A minimized window is saved with its normal bounds and flag "0", so it reopens in
            // the normal state.
            var w = WindowState == WindowState.Normal ? Width : RestoreBounds.Width;
            var h = WindowState == WindowState.Normal ? Height : RestoreBounds.Height;
            var l = WindowState == WindowState.Normal ? Left : RestoreBounds.Left;
            var t = WindowState == WindowState.Normal ? Top : RestoreBounds.Top;
            // Invariant formatting writes "." as the decimal separator, which matches the
            // invariant parsing on restore. A comma decimal would also clash with the comma field
            // separator.
            File.WriteAllText(_winFile, FormattableString.Invariant($"{w},{h},{l},{t},{isMax}"));
        }
        catch { }
    }

    private void Init()
    {
        try
        {
            // If migration fails, DbReady stays false and the error is shown. The later database
            // steps are skipped, but the dashboard is still opened.
            Db.Migrate();
            DbReady = true;
        }
        catch (Exception ex)
        {
            DbReady = false;
            MessageBox.Show("Impossible d'initialiser la base locale :\n" + ex.Message,
                "CrmGUARD", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        // Sauvegarde automatique (silencieuse)
        if (DbReady) { try { Db.AutoBackup(); } catch { } }

        // Facturation automatique des abonnements échus (silencieuse en cas d'erreur)
        if (DbReady)
        {
            try
            {
                // Example: with two due subscriptions, the toast reports 2 drafts created and
                // lists their two labels on separate lines. Nothing is shown when none are due.
                var auto = AutoInvoice.RunDueSubscriptions();
                if (auto.Any)
                    Toast(Loc.T("S.Facturationautomatique"),
                        auto.Created + " brouillon(s) de facture créé(s) :\n" + string.Join("\n", auto.Labels),
                        NotifyKind.Success);
            }
            catch { }
        }

        // Branding : nom + slogan de la société sur la barre latérale
        if (DbReady) ApplyBranding();
        Navigate("dashboard");
    }

    /// <summary>Met à jour la marque de la barre latérale selon la fiche société.</summary>
    public void ApplyBranding()
    {
        try
        {
            // Errors while reading the company record are swallowed, which leaves the brand text
            // as set in XAML.
            var co = Repo.GetCompany();
            TxtBrand.Text = co.BrandName("CrmGUARD");
            // Slogan personnalisé, s'il est défini
            var slogan = co.AppSlogan?.Trim() ?? "";
            // An empty or whitespace-only slogan leaves the existing subtitle in place instead of
            // clearing it.
            if (slogan.Length > 0) TxtBrandSub.Text = slogan;
        }
        catch { }
    }

    // Affiche n'importe quelle vue
    public void ShowView(UserControl view)
    {
        // Swaps the content without changing sidebar highlighting, unlike Navigate.
        MainContent.Content = view;
    }

    // ===== Barre latérale (masquer / afficher) =====

    private void ToggleNav_Click(object sender, RoutedEventArgs e)
    {
        // A width of zero means the sidebar is hidden. A click then restores it to 220 units and
        // hides the reopen button; otherwise the click collapses it to zero and shows that button.
        bool show = NavColumn.Width.Value <= 0;
        NavColumn.Width = show ? new GridLength(220) : new GridLength(0);
        BtnReopenNav.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
    }

    private void OpenDoc_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var dir = AppContext.BaseDirectory;
            var primaryLang = Loc.I.IsEnglish ? "EN" : "FR";
            var secondaryLang = Loc.I.IsEnglish ? "FR" : "EN";

            string guide(string l) => Path.Combine(dir, "docs", $"CrmGUARD-Guide-{l}.html");

            var file = guide(primaryLang);
            // Lookup order in French: docs/CrmGUARD-Guide-FR.html, then
            // docs/CrmGUARD-Guide-EN.html, then CrmGUARD-Guide-FR.html at the application root. In
            // English, EN and FR swap.
            if (!File.Exists(file)) file = guide(secondaryLang);
            if (!File.Exists(file)) file = Path.Combine(dir, $"CrmGUARD-Guide-{primaryLang}.html");

            // UseShellExecute opens the HTML file with the system's default handler.
            if (File.Exists(file))
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file) { UseShellExecute = true });
            else
                Toast("CrmGUARD", Loc.T("DOC.NotFound"), NotifyKind.Error);
        }
        catch (Exception ex)
        {
            Toast("CrmGUARD", ex.Message, NotifyKind.Error);
        }
    }

    private void Nav_Click(object sender, RoutedEventArgs e)
    {
        // Sidebar buttons carry their page key in CommandParameter. Other senders and non-string
        // parameters are ignored.
        if (sender is Button b && b.CommandParameter is string page) Navigate(page);
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Application.Current.Shutdown();

    public void Navigate(string page)
    {
        var all = new[] { BtnDashboard, BtnClients, BtnPipeline, BtnTasks, BtnProducts, BtnHistory, BtnSettings, BtnCompany, BtnBilling, BtnAbout, BtnInvoices, BtnInvoicesArchive, BtnQuotes, BtnQuotesArchive };
        // Every highlight is cleared first, so only the matched page's button ends up "active". An
        // unknown key clears all highlights but keeps the current view.
        foreach (var b in all) b.Tag = null;

        switch (page)
        {
            // Each visit builds a new view instance, so state from a previous instance is not
            // reused.
            case "dashboard": BtnDashboard.Tag = "active"; MainContent.Content = new DashboardView(this); break;
            case "clients": BtnClients.Tag = "active"; MainContent.Content = new ClientsView(this); break;
            case "pipeline": BtnPipeline.Tag = "active"; MainContent.Content = new PipelineView(this); break;
            // The same view class serves both the current and the archive page; only the boolean
            // argument tells them apart.
            case "invoices": BtnInvoices.Tag = "active"; MainContent.Content = new InvoicesView(this, false); break;
            case "invoices-archive": BtnInvoicesArchive.Tag = "active"; MainContent.Content = new InvoicesView(this, true); break;
            case "quotes": BtnQuotes.Tag = "active"; MainContent.Content = new QuotesView(this, false); break;
            case "quotes-archive": BtnQuotesArchive.Tag = "active"; MainContent.Content = new QuotesView(this, true); break;
            case "tasks": BtnTasks.Tag = "active"; MainContent.Content = new TasksView(this); break;
            case "products": BtnProducts.Tag = "active"; MainContent.Content = new ProductsView(this); break;
            case "history": BtnHistory.Tag = "active"; MainContent.Content = new HistoryView(); break;
            case "settings": BtnSettings.Tag = "active"; MainContent.Content = new SettingsView(this); break;
            case "mesinfos": BtnCompany.Tag = "active"; MainContent.Content = new CompanySettingsView(this); break;
            case "billing": BtnBilling.Tag = "active"; MainContent.Content = new BillingSettingsView(this); break;
            case "about": BtnAbout.Tag = "active"; MainContent.Content = new AboutView(); break;
        }
    }
}
