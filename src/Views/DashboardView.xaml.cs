/*
 * Fills the sales dashboard from Repo: KPI texts, revenue per product as a list and a hand-drawn
 * donut, a monthly revenue bar chart, open opportunities grouped by stage, the six largest open
 * opportunities and overdue tasks. Refresh loads everything once and keeps the monthly series in
 * _trend, so the bar chart can be redrawn on each canvas resize without querying Repo again. Both
 * charts are built as WPF shapes on canvases, and donut slices take the same Palette colour as
 * their legend row. Any failure during loading becomes an error toast instead of propagating.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using SalesGUARD.Models;
using SalesGUARD.Services;

namespace SalesGUARD.Views;

public partial class DashboardView : UserControl
{
    private readonly MainWindow _main;
    /// <summary>
    /// Colours are assigned by rank, so a ninth product reuses the first colour; Palette[0] also
    /// colours the trend bars.
    /// </summary>
    private static readonly Brush[] Palette =
    {
        new SolidColorBrush(Color.FromRgb(0x2F, 0x6F, 0xED)),
        new SolidColorBrush(Color.FromRgb(0x1F, 0x9D, 0x55)),
        new SolidColorBrush(Color.FromRgb(0xC7, 0x77, 0x00)),
        new SolidColorBrush(Color.FromRgb(0x7B, 0x5C, 0xE0)),
        new SolidColorBrush(Color.FromRgb(0x0E, 0x9C, 0xA8)),
        new SolidColorBrush(Color.FromRgb(0xC4, 0x30, 0x2B)),
        new SolidColorBrush(Color.FromRgb(0x8A, 0x99, 0xAD)),
        new SolidColorBrush(Color.FromRgb(0xD1, 0x4E, 0x9C)),
    };

    /// <summary>Ligne de produit : montant + part du total.</summary>
    public class ProductRow
    {
        public string Name { get; set; } = "";
        public decimal Amount { get; set; }
        /// <summary>
        /// Pixel width relative to the largest product, from 0 up to 200.
        /// </summary>
        public double BarWidth { get; set; }
        /// <summary>Part du montant produit dans le total encaissé (0..1).</summary>
        public double Share { get; set; }
        public Brush Brush { get; set; } = Brushes.Gray;
        public string AmountDisplay => Amount.ToString("N0") + " €";
        public string PercentDisplay => (Share * 100).ToString("0.#") + " %";
    }

    /// <summary>Une étape du pipeline : nombre d'opportunités + montant total.</summary>
    public class StageRow
    {
        public string Stage { get; set; } = "";
        public int Count { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Pixel width relative to the largest open stage, from 0 up to 190.
        /// </summary>
        public double BarWidth { get; set; }
        public string Display => Count + " · " + Amount.ToString("N0") + " €";
    }

    /// <summary>
    /// Starts empty so a resize before the first Refresh draws nothing.
    /// </summary>
    private List<(string Mois, decimal Montant)> _trend = new();
    /// <summary>
    /// Donut centre and outer and inner radii in canvas coordinates, giving a ring 34 px thick.
    /// </summary>
    private const double Cx = 98, Cy = 98, RExt = 92, RInt = 58;

    public DashboardView(MainWindow main)
    {
        _main = main;
        InitializeComponent();
        // Runs again each time Loaded fires, so figures are reloaded whenever the view is shown.
        Loaded += (_, _) => Refresh();
        // Redraws from the cached _trend only, so resizing never reloads data.
        TrendCanvas.SizeChanged += (_, _) => DessinerTendance();
    }

    private void Refresh()
    {
        TxtDate.Text = DateTime.Now.ToString("dddd d MMMM yyyy");
        try
        {
            var k = Repo.Kpis();
            var echus = Repo.Tasks(false).Where(t => t.Overdue).ToList();

            // KPI
            KpiClients.Text = k.ClientsTotal.ToString();
            KpiClientsSub.Text = $"{k.ClientsActive} actifs";
            KpiPipeline.Text = k.PipelineAmount.ToString("N0") + " €";
            KpiPipelineSub.Text = $"{k.PipelineCount} opportunités ouvertes";
            KpiWonYear.Text = k.WonYear.ToString("N0") + " €";
            KpiWonMonth.Text = k.WonMonth.ToString("N0") + " € ce mois";

            // CA par produit : montant encaissé + part du total + barre relative
            var max = k.WonByProduct.Count > 0 ? k.WonByProduct.Values.Max() : 0m;
            var total = k.WonByProduct.Values.Sum();
            var ligneProduits = k.WonByProduct
                .OrderByDescending(p => p.Value)
                .Select((p, i) => new ProductRow
                {
                    Name = p.Key,
                    Amount = p.Value,
                    Share = total > 0 ? (double)(p.Value / total) : 0,
                    BarWidth = max > 0 ? (double)(p.Value / max) * 200.0 : 0,
                    Brush = Palette[i % Palette.Length],
                }).ToList();
            ProductList.ItemsSource = ligneProduits;
            DonutTotal.Text = total.ToString("N0") + " €";
            // Rows are already sorted, so each slice and its legend row share the same Palette
            // index.
            DessinerAnneau(ligneProduits, total);
            TxtNoProduct.Visibility = ligneProduits.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            // Tendance mensuelle du CA encaissé
            _trend = k.MonthlyWon;
            // May draw nothing if the canvas is not laid out yet; the SizeChanged handler draws it
            // later.
            DessinerTendance();

            // Pipeline : opportunités ouvertes regroupées par étape
            var ouvertes = Repo.Opportunities().Where(o => Models.Stages.Open.Contains(o.Stage)).ToList();
            // Largest summed amount over the open stages, used to scale every stage bar.
            var maxEtape = ouvertes.Count > 0
                ? Models.Stages.Open.Max(st => ouvertes.Where(o => o.Stage == st).Sum(o => o.Amount))
                : 0m;
            // Rows follow the order of Stages.Open; stages with no opportunity are removed only
            // after the scale is computed.
            var etapes = Models.Stages.Open.Select(st =>
            {
                var s = ouvertes.Where(o => o.Stage == st).ToList();
                return new StageRow
                {
                    Stage = st,
                    Count = s.Count,
                    Amount = s.Sum(o => o.Amount),
                    BarWidth = maxEtape > 0 ? (double)(s.Sum(o => o.Amount) / maxEtape) * 190.0 : 0,
                };
            }).Where(r => r.Count > 0).ToList();
            StageList.ItemsSource = etapes;
            TxtNoStage.Visibility = etapes.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            // Top 6 opportunités ouvertes par montant
            var top = ouvertes.OrderByDescending(o => o.Amount).Take(6).ToList();
            OppList.ItemsSource = top;
            TxtNoOpp.Visibility = top.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            OverdueList.ItemsSource = echus;
            TxtNoOverdue.Visibility = echus.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        catch (Exception ex)
        {
            // Controls filled before the exception keep their new values.
            MainWindow.Toast("CrmGUARD", "Erreur de chargement du tableau de bord :\n" + ex.Message,
                MainWindow.NotifyKind.Error);
        }
    }

    /// <summary>
    /// Dessine l'anneau de répartition du CA par produit : un arc par produit
    /// (taille proportionnelle au montant), couleur cohérente avec la légende.
    /// Un seul produit → disque plein de sa couleur (un arc 0→360° est dégénéré).
    /// </summary>
    private void DessinerAnneau(List<ProductRow> rows, decimal total)
    {
        DonutCanvas.Children.Clear();
        if (total <= 0 || rows.Count == 0) return;

        if (rows.Count == 1)
        {
            // A stroke is centred on the outline: diameter 150 gives radius 75, and thickness 34
            // covers 58 to 92, exactly the ring of the other slices.
            var disque = new Ellipse { Width = RExt + RInt, Height = RExt + RInt, Stroke = rows[0].Brush, StrokeThickness = RExt - RInt, Fill = Brushes.Transparent };
            Canvas.SetLeft(disque, Cx - (RExt + RInt) / 2);
            Canvas.SetTop(disque, Cy - (RExt + RInt) / 2);
            DonutCanvas.Children.Add(disque);
            return;
        }

        // With WPF's y axis pointing down, increasing angles run clockwise from the top.
        double angle = -90; // départ en haut
        foreach (var r in rows)
        {
            double balayage = r.Share * 360.0;
            // Slices of 0.05 degree or less are skipped without advancing the angle.
            if (balayage <= 0.05) continue;
            DonutCanvas.Children.Add(Part(angle, balayage, r.Brush));
            angle += balayage;
        }
    }

    /// <summary>
    /// Builds one ring sector: outer arc clockwise from p1 to p2, a line inward to p3, the inner
    /// arc back counterclockwise to p4, then the figure closes to p1.
    /// </summary>
    private static Path Part(double depart, double balayage, Brush teinte)
    {
        var p1 = Polaire(RExt, depart);
        var p2 = Polaire(RExt, depart + balayage);
        var p3 = Polaire(RInt, depart + balayage);
        var p4 = Polaire(RInt, depart);
        // Without the large-arc flag a sweep over 180 degrees would be drawn the short way round.
        bool grand = balayage > 180;
        var fig = new PathFigure { StartPoint = p1, IsClosed = true };
        fig.Segments.Add(new ArcSegment(p2, new Size(RExt, RExt), 0, grand, SweepDirection.Clockwise, true));
        fig.Segments.Add(new LineSegment(p3, true));
        fig.Segments.Add(new ArcSegment(p4, new Size(RInt, RInt), 0, grand, SweepDirection.Counterclockwise, true));
        return new Path { Data = new PathGeometry { Figures = new PathFigureCollection { fig } }, Fill = teinte, Stroke = Brushes.White, StrokeThickness = 2 };
    }

    /// <summary>
    /// Dessine un histogramme du chiffre d'affaires encaissé mensuellement
    /// (uniquement Gagné). Le graphique s'étire avec la fenêtre.
    /// </summary>
    private void DessinerTendance()
    {
        TrendCanvas.Children.Clear();
        if (_trend.Count == 0) return;
        var w = TrendCanvas.ActualWidth;
        var h = TrendCanvas.ActualHeight;
        // Before layout ActualWidth and ActualHeight are 0, so nothing is drawn until the canvas
        // is at least 40 by 40.
        if (w < 40 || h < 40) return;

        var totalPeriode = _trend.Sum(p => p.Montant);
        TxtNoTrend.Visibility = totalPeriode <= 0 ? Visibility.Visible : Visibility.Collapsed;
        TrendSub.Text = totalPeriode > 0 ? "Total sur la période : " + totalPeriode.ToString("N0") + " €" : "";
        if (totalPeriode <= 0) return;

        var max = (double)_trend.Max(p => p.Montant);
        const double haut = 16;   // marge haute : le montant des barres y tient
        const double bas = 22;    // label des mois
        // Example: a height of 200 leaves 162 px for the bars.
        var plotH = h - haut - bas;
        var n = _trend.Count;
        var partMois = w / n;
        // Example: a width of 600 with 12 months gives 50 px per month and bars 30 px wide; wider
        // slots stop at 38 px.
        var largeurBarre = Math.Min(38.0, partMois * 0.6);
        var couleur = Palette[0];
        var couleurMois = (Brush)FindResource("BrushTextMuted");

        // ligne de base
        var ligneBase = new Rectangle { Width = w, Height = 1, Fill = (Brush)FindResource("BrushBorder") };
        Canvas.SetLeft(ligneBase, 0.0);
        Canvas.SetTop(ligneBase, haut + plotH);
        TrendCanvas.Children.Add(ligneBase);

        for (int i = 0; i < n; i++)
        {
            var (mois, montant) = _trend[i];
            var centre = i * partMois + partMois / 2;
            var hBarre = max > 0 ? (double)montant / max * plotH : 0;
            // on garde au moins 3px visibles pour les mois non nuls.
            if (hBarre < 0) hBarre = 0;
            // A non-zero month always shows at least 3 px, even when tiny against the maximum.
            if (montant > 0 && hBarre < 3) hBarre = 3;

            var barre = new Rectangle
            {
                Width = largeurBarre, Height = hBarre, Fill = couleur,
                RadiusX = 3, RadiusY = 3,
            };
            Canvas.SetLeft(barre, centre - largeurBarre / 2);
            Canvas.SetTop(barre, haut + plotH - hBarre);
            TrendCanvas.Children.Add(barre);

            if (montant > 0)
            {
                var libelle = new TextBlock
                {
                    Text = montant >= 1000 ? (montant / 1000m).ToString("0.#") + "k" : montant.ToString("0"),
                    FontSize = 10, FontWeight = FontWeights.SemiBold,
                    Foreground = (Brush)FindResource("BrushText"),
                };
                // Measuring yields DesiredSize before layout, which is needed to centre the label
                // on the bar.
                libelle.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Canvas.SetLeft(libelle, centre - libelle.DesiredSize.Width / 2);
                // The label sits 16 px above the bar top, which for the tallest bar falls inside
                // the top margin.
                Canvas.SetTop(libelle, haut + plotH - hBarre - 16);
                TrendCanvas.Children.Add(libelle);
            }

            var libelleMois = new TextBlock { Text = mois, FontSize = 10, Foreground = couleurMois };
            libelleMois.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(libelleMois, centre - libelleMois.DesiredSize.Width / 2);
            // Month names go in the bottom margin, 5 px below the baseline.
            Canvas.SetTop(libelleMois, haut + plotH + 5);
            TrendCanvas.Children.Add(libelleMois);
        }
    }

    /// <summary>
    /// Converts an angle in degrees to a point around the donut centre; 0 is to the right and 90 is
    /// down. Example: radius 92 at -90 gives (98, 6).
    /// </summary>
    private static Point Polaire(double rayon, double degres)
    {
        double rad = degres * Math.PI / 180.0;
        return new Point(Cx + rayon * Math.Cos(rad), Cy + rayon * Math.Sin(rad));
    }

    private void Pipeline_Click(object sender, RoutedEventArgs e) => _main.Navigate("pipeline");

    private void Opp_Click(object sender, RoutedEventArgs e)
    {
        // The button's Tag must hold the opportunity id as an int; the record is fetched again
        // from Repo and nothing happens if it is not found. The callback returns to the dashboard
        // when the editor closes.
        if (sender is Button { Tag: int id } && Repo.Opportunities().FirstOrDefault(o => o.Id == id) is { } opp)
            _main.ShowView(new OpportunityEditView(_main, opp, false, () => _main.Navigate("dashboard")));
    }
}
