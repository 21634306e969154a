/*
 * Drives the database settings panel. The constructor fills the file statistics, loads the
 * automatic-backup options and colours the status card according to whether the main window
 * reports the database as ready; the action panel is disabled when it is not. Backup options are
 * read through Db.BackupSettings and written back on each toggle or retention change, and the
 * _loading flag stops the initial load from triggering a save. Maintenance buttons call
 * DbMaintenance or Db and report their outcome in TxtResult. Restore and purge run only from the
 * MainWindow.Ask confirmation callback, and afterwards refresh the statistics.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using SalesGUARD.Services;
using SalesGUARD.Models;

namespace SalesGUARD.Views;

public partial class SettingsView : UserControl
{
    /// <summary>
    /// One row of the automatic-backup grid, with date and size already formatted as text; Path is
    /// kept so that a selected row can be restored.
    /// </summary>
    private sealed class BackupRow
    {
        public string Path { get; init; } = "";
        public string When { get; init; } = "";
        public string Size { get; init; } = "";
    }

    /// <summary>
    /// Starts true so that change events raised while the controls are first populated return early
    /// instead of saving; LoadBackupSettings clears it once the values are in place.
    /// </summary>
    bool _loading = true;

    public SettingsView(MainWindow main)
    {
        InitializeComponent();
        // Statistics and backup settings are loaded before the readiness check, so they are filled
        // even when the action panel ends up disabled.
        RefreshStats();
        LoadBackupSettings();
        // DbReady decides both whether the actions are enabled and which palette and status text
        // the card gets.
        bool ready = main.DbReady;
        PanelActions.IsEnabled = ready;
        TxtNotReady.Visibility = ready ? Visibility.Collapsed : Visibility.Visible;
        if (ready)
        {
            DbStatusCard.Background = new SolidColorBrush(Color.FromRgb(236, 247, 239));
            DbStatusCard.BorderBrush = new SolidColorBrush(Color.FromRgb(46, 160, 67));
            TxtDbStatus.Foreground = new SolidColorBrush(Color.FromRgb(30, 122, 51));
            TxtDbStatus.Text = Loc.T("DB.Connected");
        }
        else
        {
            DbStatusCard.Background = new SolidColorBrush(Color.FromRgb(251, 236, 236));
            DbStatusCard.BorderBrush = new SolidColorBrush(Color.FromRgb(196, 48, 43));
            TxtDbStatus.Foreground = new SolidColorBrush(Color.FromRgb(165, 36, 32));
            TxtDbStatus.Text = Loc.T("DB.Error");
        }
        DbStatusCard.BorderThickness = new Thickness(1);
    }

    void LoadBackupSettings()
    {
        _loading = true;
        FKeep.ItemsSource = new[] { 3, 5, 10, 20, 30, 50 };
        var (auto, keep) = Db.BackupSettings();
        FAutoBackup.IsChecked = auto;
        FKeep.SelectedItem   = keep;
        // SelectedItem is matched against the boxed ints listed above, so a stored count outside
        // the list, such as 7, leaves the selection null and falls back to 10.
        if (FKeep.SelectedItem == null) FKeep.SelectedItem = 10;
        _loading = false;
        // These run after _loading is cleared, but they only refresh the display and never save.
        RefreshBackupList();
        UpdateBackupNote();
    }

    void RefreshBackupList()
    {
        // Size is bytes divided twice by 1024 and shown with one decimal, so 5,242,880 bytes gives
        // 5.0 Mo; the date is formatted day first.
        GridBackups.ItemsSource = Db.Backups().Select(b => new BackupRow
        {
            Path = b.path,
            When = b.date.ToString("dd/MM/yyyy HH:mm:ss"),
            Size = (b.size / 1024.0 / 1024.0).ToString("N1") + " Mo",
        }).ToList();
    }

    void UpdateBackupNote()
    {
        // Reads the settings back from Db rather than from the controls, so the note shows what
        // was actually stored.
        var (auto, keep) = Db.BackupSettings();
        TxtBackupNote.Text = auto
            ? $"Une copie horodatée est créée à chaque démarrage dans le sous-dossier « Backups », en conservant les {keep} plus récentes."
            : "Sauvegarde automatique désactivée. Vous pouvez toujours créer une sauvegarde manuellement ci-dessous.";
    }

    void AutoBackup_Toggled(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        // If no int is selected, 10 is saved as the count, the same fallback used when loading.
        int keep = FKeep.SelectedItem is int k ? k : 10;
        Db.SaveBackupSettings(FAutoBackup.IsChecked == true, keep);
        UpdateBackupNote();
    }

    void Keep_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (_loading) return;
        // Saves both values together, like the toggle handler, so each change persists the current
        // state of both controls.
        int keep = FKeep.SelectedItem is int k ? k : 10;
        Db.SaveBackupSettings(FAutoBackup.IsChecked == true, keep);
        UpdateBackupNote();
    }

    void OpenBackupFolder_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Creates the folder first so the shell has a path to open even before any backup
            // exists; UseShellExecute hands the folder to the shell to open.
            System.IO.Directory.CreateDirectory(Db.BackupFolder);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = Db.BackupFolder, UseShellExecute = true });
        }
        catch (Exception ex) { TxtResult.Text = "✘ Impossible d'ouvrir le dossier : " + ex.Message; TxtResult.Foreground = (Brush)FindResource("BrushDanger"); }
    }

    void RestoreSelected_Click(object sender, RoutedEventArgs e)
    {
        // A row must be chosen in GridBackups; without one, a muted hint is shown and no
        // confirmation is asked.
        if (GridBackups.SelectedItem is not BackupRow row)
        { TxtResult.Text = "Sélectionnez d'abord une sauvegarde dans la liste."; TxtResult.Foreground = (Brush)FindResource("BrushTextMuted"); return; }
        // The row's path is captured when the button is pressed and restored only if the prompt's
        // callback runs.
        MainWindow.Ask("Restaurer la base", "La restauration va écraser toutes les données actuelles par le contenu de cette sauvegarde. Cette action est irréversible.", "Restaurer", true,
            () => DoRestore(row.Path));
    }

    // ----- Base de données (Path / Statistics / Move) ---------------------

    void RefreshStats()
    {
        TxtDbPath.Text = "Fichier : " + Db.DbPath;
        try
        {
            // If either call fails, the whole statistics line is replaced by the error message.
            var size = DbMaintenance.DatabaseSizeMb();
            var tables = DbMaintenance.Tables();
            TxtDbStats.Text = $"{size:N1} Mo · {tables.Count} tables";
        }
        catch (Exception ex) { TxtDbStats.Text = "Statistiques indisponibles : " + ex.Message; }
    }

    void MoveDb_Click(object sender, RoutedEventArgs e)
    {
        // The dialog starts on the current file's name and folder; after the move, Db.DbPath is
        // read again so the message shows the path Db now reports.
        var dlg = new SaveFileDialog { FileName = System.IO.Path.GetFileName(Db.DbPath), InitialDirectory = System.IO.Path.GetDirectoryName(Db.DbPath), Filter = "Base SQLite (*.db)|*.db" };
        if (dlg.ShowDialog() != true) return;
        try
        {
            Db.MoveTo(dlg.FileName);
            RefreshStats();
            TxtResult.Text = "✔ Base déplacée vers " + Db.DbPath;
            TxtResult.Foreground = (Brush)FindResource("BrushOk");
        }
        catch (Exception ex) { TxtResult.Text = "✘ Échec du déplacement : " + ex.Message; TxtResult.Foreground = (Brush)FindResource("BrushDanger"); }
    }

    // ----- Sauvegarde / restauration / intégrité / compression / purge ----

    void Backup_Click(object sender, RoutedEventArgs e)
    {
        // The suggested name carries the current time to the minute in yyyyMMdd-HHmm form; the
        // file goes wherever the user chooses.
        var dlg = new SaveFileDialog { FileName = "salesguard-backup-" + DateTime.Now.ToString("yyyyMMdd-HHmm") + ".db", Filter = "Base SQLite (*.db)|*.db" };
        if (dlg.ShowDialog() != true) return;
        try
        {
            DbMaintenance.Backup(dlg.FileName);
            TxtResult.Text = "✔ Sauvegarde créée : " + dlg.FileName;
            TxtResult.Foreground = (Brush)FindResource("BrushOk");
        }
        catch (Exception ex) { TxtResult.Text = "✘ Échec de la sauvegarde : " + ex.Message; TxtResult.Foreground = (Brush)FindResource("BrushDanger"); }
    }

    void Restore_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog { Filter = "Base SQLite (*.db)|*.db" };
        if (dlg.ShowDialog() != true) return;
        // The file is picked before confirmation, and nothing is overwritten unless Ask runs the
        // callback.
        MainWindow.Ask("Restaurer la base", "La restauration va écraser toutes les données actuelles par le contenu de la sauvegarde. Cette action est irréversible.", "Restaurer", true,
            () => DoRestore(dlg.FileName));
    }

    /// <summary>
    /// Shared by both restore paths; on success, the statistics and backup list are reloaded
    /// because the database contents have changed.
    /// </summary>
    void DoRestore(string path)
    {
        try
        {
            DbMaintenance.Restore(path);
            TxtResult.Text = "✔ Restauration terminée.";
            TxtResult.Foreground = (Brush)FindResource("BrushOk");
            RefreshStats();
            RefreshBackupList();
        }
        catch (Exception ex) { TxtResult.Text = "✘ Échec de la restauration : " + ex.Message; TxtResult.Foreground = (Brush)FindResource("BrushDanger"); }
    }

    void Integrity_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var issues = DbMaintenance.IntegrityCheck();
            // An empty list is the only success case; otherwise all issues are joined into one
            // message, so two issues a and b give "✘ 2 problème(s) : a · b".
            if (issues.Count == 0)
            {
                TxtResult.Text = "✔ Intégrité OK, aucun problème détecté.";
                TxtResult.Foreground = (Brush)FindResource("BrushOk");
            }
            else
            {
                TxtResult.Text = "✘ " + issues.Count + " problème(s) : " + string.Join(" · ", issues);
                TxtResult.Foreground = (Brush)FindResource("BrushDanger");
            }
        }
        catch (Exception ex) { TxtResult.Text = "✘ Échec de la vérification : " + ex.Message; TxtResult.Foreground = (Brush)FindResource("BrushDanger"); }
    }

    void Compress_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The sizes before and after are shown to one decimal, and the statistics are
            // refreshed to display the new size.
            var (before, after) = DbMaintenance.Compress();
            TxtResult.Text = $"✔ Base compressée : {before:N1} Mo → {after:N1} Mo.";
            TxtResult.Foreground = (Brush)FindResource("BrushOk");
            RefreshStats();
        }
        catch (Exception ex) { TxtResult.Text = "✘ Échec de la compression : " + ex.Message; TxtResult.Foreground = (Brush)FindResource("BrushDanger"); }
    }

    void Purge_Click(object sender, RoutedEventArgs e)
    {
        // DoPurge is passed as the callback, so purging happens only on confirmation; the 90 days
        // stated in the prompt must match the argument used in DoPurge.
        MainWindow.Ask("Purger l'historique", "Les entrées d'historique de plus de 90 jours seront supprimées.", "Purger", true, DoPurge);
    }

    void DoPurge()
    {
        try
        {
            // The returned count of deleted entries is shown as is, including 0.
            var n = DbMaintenance.PurgeHistory(90);
            TxtResult.Text = $"✔ {n} entrée(s) d'historique supprimée(s).";
            TxtResult.Foreground = (Brush)FindResource("BrushOk");
            RefreshStats();
        }
        catch (Exception ex) { TxtResult.Text = "✘ Échec : " + ex.Message; TxtResult.Foreground = (Brush)FindResource("BrushDanger"); }
    }
}
