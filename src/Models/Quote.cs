/*
 * Holds a quote with its lines, parallel to an invoice. Totals, expiry and display strings are
 * computed on each read from Lines, VatRate, Status and ValidUntil. QuoteStatuses gives the four
 * stored French status labels plus the filter list, which includes a derived "Expiré" entry.
 */
using System.Globalization;

namespace SalesGUARD.Models;

public class Quote
{
    public int Id { get; set; }
    public int? ClientId { get; set; }
    public string Number { get; set; } = "";

    // Photo du client figée à l'émission : on garde le libellé saisi, le client
    // pouvant évoluer ou disparaître par la suite.
    public string ClientName { get; set; } = "";
    public string ClientAddress { get; set; } = "";
    public string ClientVat { get; set; } = "";

    public string Profile { get; set; } = "client-final";

    public DateTime Date { get; set; } = DateTime.Today;
    public DateTime ValidUntil { get; set; } = DateTime.Today.AddDays(30);
    public string Status { get; set; } = QuoteStatuses.Brouillon;
    public DateTime? DecidedAt { get; set; }

    public string Reference { get; set; } = "";
    public string Notes { get; set; } = "";
    public string Currency { get; set; } = "EUR";
    public double VatRate { get; set; } = 21;

    public bool Archived { get; set; }
    public int? OpportunityId { get; set; }
    public int? InvoiceId { get; set; }   // facture émise à partir de ce devis
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }

    public List<QuoteLine> Lines { get; set; } = new();

    public decimal SubTotal => Lines.Sum(l => l.Total);
    /// <summary>
    /// Only the VAT is rounded to cents, so Total can carry more decimals. Three lines at 33.333
    /// give a SubTotal of 99.999 and VAT of 20.99979, rounded to 21.00, for a Total of 120.999.
    /// TotalDisplay then shows it as 121,00 €.
    /// </summary>
    public decimal VatAmount => Math.Round(SubTotal * (decimal)VatRate / 100m, 2);
    public decimal Total => SubTotal + VatAmount;

    /// <summary>
    /// Only a sent quote expires, from the day after ValidUntil. A quote that is accepted, refused
    /// or still a draft keeps its own status even when that date has passed.
    /// </summary>
    public bool Expired => Status == QuoteStatuses.Envoye && ValidUntil.Date < DateTime.Today;

    /// <summary>
    /// "Expiré" replaces the stored status for display only; Status itself stays "Envoyé".
    /// </summary>
    public string StatusDisplay => Expired ? "Expiré" : Status;
    public string TotalDisplay => Total.ToString("N2", new CultureInfo("fr-FR")) + " €";
    public string DateDisplay => Date.ToString("dd/MM/yyyy");
    public string ValidDisplay => ValidUntil.ToString("dd/MM/yyyy");
    public string DecidedDisplay => DecidedAt?.ToString("dd/MM/yyyy") ?? "";
    public string ArchivedDisplay => Archived ? "archivé" : "";
    public string Subject =>
        Lines.Count == 0 ? "" : Lines[0].Label + (Lines.Count > 1 ? $" (+{Lines.Count - 1})" : "");
}

public static class QuoteStatuses
{
    public const string Brouillon = "Brouillon";
    public const string Envoye = "Envoyé";
    public const string Accepte = "Accepté";
    public const string Refuse = "Refusé";

    public static readonly string[] All = { Brouillon, Envoye, Accepte, Refuse };
    /// <summary>
    /// "Expiré" is not a member of All: it matches StatusDisplay for sent quotes past ValidUntil.
    /// </summary>
    public static readonly string[] Filters = { "Tous", Brouillon, Envoye, "Expiré", Accepte, Refuse };
}
