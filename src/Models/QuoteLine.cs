/*
 * A quote line whose Total is Quantity, a double converted to decimal, times UnitPrice, left
 * unrounded. For example, 2.5 × 12.34 gives 30.85, shown as French-formatted text with a euro
 * sign.
 */
using System.Globalization;

namespace SalesGUARD.Models;

public class QuoteLine
{
    public int Id { get; set; }
    public int QuoteId { get; set; }
    public string Label { get; set; } = "";
    public double Quantity { get; set; } = 1;

    public decimal UnitPrice { get; set; }

    public int Position { get; set; }

    public decimal Total => (decimal)Quantity * UnitPrice;
    public string TotalDisplay => Total.ToString("N2", new CultureInfo("fr-FR")) + " €";
}
