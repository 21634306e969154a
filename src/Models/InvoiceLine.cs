using System.Globalization;

namespace SalesGUARD.Models;

/// <summary>
/// One invoice line; Position keeps the order in which lines are shown.
/// </summary>
public class InvoiceLine
{
    public int Id { get; set; }
    public int InvoiceId { get; set; }
    public string Label { get; set; } = "";
    public double Quantity { get; set; } = 1;
    public decimal UnitPrice { get; set; }
    public int Position { get; set; }

    /// <summary>
    /// Quantity is a double converted to decimal, so 1.5 × 40.00 gives 60.00; the total is not
    /// rounded here.
    /// </summary>
    public decimal Total => (decimal)Quantity * UnitPrice;
    public string TotalDisplay => Total.ToString("N2", new CultureInfo("fr-FR")) + " €";
}
