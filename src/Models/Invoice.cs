/*
 * Holds an invoice with its lines and works out money, lateness and French display strings from
 * them on every read. Nothing is cached, so changing Lines, VatRate, Status or DueDate changes
 * SubTotal, Total, Overdue and StatusDisplay straight away. InvoiceStatuses and PaymentMethods
 * supply fixed French labels, and Status defaults to the draft label.
 */
using System.Globalization;

namespace SalesGUARD.Models;

public class Invoice
{
    public int Id { get; set; }
    public int? ClientId { get; set; }
    public string Number { get; set; } = "";

    // Photo du client figée à l'émission : on garde le libellé saisi, le client
    // pouvant évoluer ou disparaître par la suite.
    public string ClientName { get; set; } = "";
    public string ClientAddress { get; set; } = "";
    public string ClientVat { get; set; } = "";

    public DateTime Date { get; set; } = DateTime.Today;
    /// <summary>
    /// Both defaults are taken when the object is built. A new invoice falls due 30 days after its
    /// creation day, and changing Date afterwards does not move DueDate.
    /// </summary>
    public DateTime DueDate { get; set; } = DateTime.Today.AddDays(30);
    public string Status { get; set; } = InvoiceStatuses.Brouillon;
    public DateTime? PaidAt { get; set; }

    public string PaymentMethod { get; set; } = "";   // forme de paiement
    public string Reference { get; set; } = "";
    public string Notes { get; set; } = "";
    public string Currency { get; set; } = "EUR";
    public double VatRate { get; set; } = 21;

    public bool Archived { get; set; }
    public int? OpportunityId { get; set; }   // facture issue d'un devis accepté
    public int? SubscriptionId { get; set; }  // échéance de renouvellement émise
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }

    public List<InvoiceLine> Lines { get; set; } = new();

    public decimal SubTotal => Lines.Sum(l => l.Total);
    /// <summary>
    /// Line totals are summed unrounded and only the VAT is rounded, to 2 places with decimal's
    /// default to-even rounding. A 59.97 subtotal at 21 gives 12.5937, stored as 12.59, so Total is
    /// 72.56. A 0.50 subtotal gives 0.105, which becomes 0.10.
    /// </summary>
    public decimal VatAmount => Math.Round(SubTotal * (decimal)VatRate / 100m, 2);
    public decimal Total => SubTotal + VatAmount;

    /// <summary>
    /// Only an issued invoice can be late, and only from the day after DueDate. Draft, paid and
    /// cancelled invoices never count as late, whatever their dates.
    /// </summary>
    public bool Overdue => Status == InvoiceStatuses.Emise && DueDate.Date < DateTime.Today;

    public string StatusDisplay => Overdue ? "En retard" : Status;
    public string TotalDisplay => Total.ToString("N2", new CultureInfo("fr-FR")) + " €";
    /// <summary>
    /// In a custom format the slash stands for the current culture's date separator. These dates
    /// therefore follow the machine's culture, while TotalDisplay is fixed to French formatting.
    /// </summary>
    public string DateDisplay => Date.ToString("dd/MM/yyyy");
    public string DueDisplay => DueDate.ToString("dd/MM/yyyy");
    public string PaidDisplay => PaidAt?.ToString("dd/MM/yyyy") ?? "";
    public string ArchivedDisplay => Archived ? "archivée" : "";
    /// <summary>
    /// The label of the first line in the list, plus a count of the other lines. Three lines
    /// starting with "Audit" give "Audit (+2)"; no lines give an empty string.
    /// </summary>
    public string Subject =>
        Lines.Count == 0 ? "" : Lines[0].Label + (Lines.Count > 1 ? $" (+{Lines.Count - 1})" : "");
}

public static class InvoiceStatuses
{
    public const string Brouillon = "Brouillon";
    public const string Emise = "Émise";
    public const string Payee = "Payée";
    public const string Annulee = "Annulée";

    public static readonly string[] All = { Brouillon, Emise, Payee, Annulee };
    /// <summary>
    /// "En retard" is not a stored status: it matches the StatusDisplay value derived from Overdue.
    /// "Tous" stands for no filter.
    /// </summary>
    public static readonly string[] Filters = { "Tous", Brouillon, Emise, "En retard", Payee, Annulee };
}

public static class PaymentMethods
{
    public static readonly string[] All =
        { "Virement", "Carte", "Prélèvement", "Chèque", "Espèces", "Autre" };
}
