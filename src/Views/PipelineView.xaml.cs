/*
 * Shows the opportunity pipeline as one column per stage, rebuilt from Repo on every Refresh.
 * Dragging a card onto another column saves its new stage through Repo.SetStage, asks AutoInvoice
 * for a draft invoice when that stage is "Gagné", and reloads the board. Double-clicking a card or
 * using the new button opens OpportunityEditView, whose callback navigates back to the pipeline.
 * The board can also be exported as CSV.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using SalesGUARD.Services;

namespace SalesGUARD.Views;

public partial class PipelineView : UserControl
{
    private readonly MainWindow _main;

    public PipelineView(MainWindow main)
    {
        _main = main;
        InitializeComponent();
        Loaded += (_, _) => Refresh();
    }

    private void Refresh()
    {
        try
        {
            var all = Repo.Opportunities(null, null);
            // Every stage gets a column even when it is empty; an opportunity whose stage is not
            // in Stages.All appears in no column.
            var columns = SalesGUARD.Models.Stages.All.Select(s => new StageColumn
            {
                Stage = s,
                Items = all.Where(o => o.Stage == s).ToList()
            }).ToList();
            Columns.ItemsSource = columns;
        }
        catch (Exception ex) { MainWindow.Toast("CrmGUARD", Loc.T("CB.ErrorPrefix") + ex.Message, MainWindow.NotifyKind.Error); }
    }

    private void New_Click(object sender, RoutedEventArgs e) =>
        _main.ShowView(new OpportunityEditView(_main, new SalesGUARD.Models.Opportunity(), false, () => _main.Navigate("pipeline")));

    private Point _dragStart;
    private void Card_MouseDown(object sender, MouseButtonEventArgs e)
    {
        _dragStart = e.GetPosition(null);
        if (e.ClickCount == 2 && sender is Border b && b.Tag is SalesGUARD.Models.Opportunity opp)
        {
            _main.ShowView(new OpportunityEditView(_main, opp, false,
                () => _main.Navigate("pipeline")));
            e.Handled = true;
        }
    }

    private void Card_MouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton != MouseButtonState.Pressed) return;
        var pos = e.GetPosition(null);
        // A drag only starts past the system drag distance, so clicks and double-clicks are not
        // turned into drags.
        if (Math.Abs(pos.X - _dragStart.X) < SystemParameters.MinimumHorizontalDragDistance &&
            Math.Abs(pos.Y - _dragStart.Y) < SystemParameters.MinimumVerticalDragDistance) return;
        if (sender is Border b && b.Tag is SalesGUARD.Models.Opportunity opp)
        {
            // The custom format name must match the one checked in Column_DragOver and
            // Column_Drop.
            var data = new DataObject("salesguard/opp", opp);
            DragDrop.DoDragDrop(b, data, DragDropEffects.Move);
        }
    }

    private void Column_DragOver(object sender, DragEventArgs e)
    {
        e.Effects = e.Data.GetDataPresent("salesguard/opp") ? DragDropEffects.Move : DragDropEffects.None;
        e.Handled = true;
    }

    private void Column_Drop(object sender, DragEventArgs e)
    {
        if (!e.Data.GetDataPresent("salesguard/opp")) return;
        // Each column's Border carries its stage string in Tag, while each card's Border carries
        // its Opportunity.
        if (sender is not Border b || b.Tag is not string newStage) return;
        var opp = e.Data.GetData("salesguard/opp") as SalesGUARD.Models.Opportunity;
        // Dropping a card back on its own column does nothing, which also keeps an already won
        // deal from getting a second draft invoice.
        if (opp == null || opp.Stage == newStage) return;
        Repo.SetStage(opp.Id, newStage, opp.Title);
        if (newStage == "Gagné" && AutoInvoice.OnOpportunityWon(opp.Id) != null)
            MainWindow.Toast("Facturation automatique",
                $"Un brouillon de facture a été créé pour « {opp.Title} ».\nRetrouvez-le dans Factures pour le compléter et l'émettre.",
                MainWindow.NotifyKind.Info);
        Refresh();
    }

    private void Export_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new SaveFileDialog { FileName = $"opportunites-{DateTime.Now:yyyyMMdd}.csv", Filter = "CSV (*.csv)|*.csv" };
        if (dlg.ShowDialog() != true) return;
        try
        {
            // The true argument writes a UTF-8 byte-order mark before the CSV text.
            File.WriteAllText(dlg.FileName, Repo.OpportunitiesCsv(), new UTF8Encoding(true));
            MainWindow.Toast("CrmGUARD", "Export terminé.", MainWindow.NotifyKind.Success);
        }
        catch (Exception ex) { MainWindow.Toast("Export impossible", ex.Message, MainWindow.NotifyKind.Error); }
    }

    public class StageColumn
    {
        public string Stage { get; set; } = "";
        public List<SalesGUARD.Models.Opportunity> Items { get; set; } = new();
        /// <summary>
        /// Empty columns read "vide"; otherwise the summary shows the count and the amount total
        /// with no decimals.
        /// </summary>
        public string Summary => Items.Count == 0 ? "vide" : $"{Items.Count} · {Items.Sum(i => i.Amount):N0} €";
    }
}
