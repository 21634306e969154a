/*
 * Turns won opportunities and overdue active subscriptions into draft invoices, but only when the
 * company's auto-invoicing flag and trigger setting allow that path. OnOpportunityWon builds one
 * draft per opportunity and skips it if an invoice already references that opportunity.
 * RunDueSubscriptions walks subscriptions whose end date has passed and bills each one once per
 * end date, writing the billed date to the subscriptions table right after saving. Both paths rely
 * on NewDraft for the client details and company defaults.
 */
using System.Linq;
using Microsoft.Data.Sqlite;
using SalesGUARD.Models;
using SalesGUARD.Pdf;

namespace SalesGUARD.Services;

/// <summary>Facturation automatique :
/// — opportunité passée «Gagné» ⇒ facture brouillon pré-remplie (1 ligne = le marché) ;
/// — renouvellement toujours dû (échéance ≤ aujourd'hui) ⇒ facture brouillon par abonnement,
///   une seule fois par échéance (dédoublonnée via subscriptions.last_billed_end).
/// Les brouillons restent modifiables ; n'envoie rien.</summary>
public static class AutoInvoice
{
    /// <summary>Appelée après un enregistrement d'opportunité. Renvoie la facture créée, ou null.</summary>
    public static Invoice? OnOpportunityWon(int opportunityId)
    {
        var co = Repo.GetCompany();
        if (!TriggerAllows(co, forOpportunity: true)) return null;
        var o = Repo.GetOpportunity(opportunityId);
        if (o == null || o.Stage != "Gagné") return null;
        // Prevents a second draft when a still-won opportunity is saved again.
        if (Repo.InvoiceExistsForOpportunity(o.Id)) return null;
        // A ClientId of 0 means no linked client, so the draft falls back on the opportunity's
        // free-text client name.
        var c = o.ClientId != 0 ? Repo.GetClient(o.ClientId) : null;
        var inv = NewDraft(co, c, o.ClientName);
        inv.OpportunityId = o.Id;
        inv.Reference = o.Title;
        // For example, product "CRM" and title "Renewal" give "CRM — Renewal"; with no product
        // name the label is just the title.
        inv.Lines.Add(new InvoiceLine { Label = o.ProductName.Length > 0 ? o.ProductName + " — " + o.Title : o.Title, Quantity = 1, UnitPrice = o.Amount });
        Repo.SaveInvoice(inv);
        return inv;
    }

    /// <summary>Génère les brouillons pour les renouvellements toujours dus ;
    /// sans effet si le déclencheur est désactivé.</summary>
    public static Result RunDueSubscriptions()
    {
        var result = new Result();
        var co = Repo.GetCompany();
        if (!TriggerAllows(co, forOpportunity: false)) return result;
        // Filtered in memory: only "Actif" subscriptions whose end date is today or earlier are
        // kept.
        var due = Repo.ExpiringSubscriptions(0)
            .Where(s => s.Status == "Actif" && s.EndDate.Date <= System.DateTime.Today).ToList();
        if (due.Count == 0) return result;
        foreach (var s in due)
        {
            // Skipped when this exact end date was already billed; once the end date changes, the
            // subscription becomes billable again.
            if (AlreadyBilled(s.Id, s.EndDate)) continue;
            var c = s.ClientId != 0 ? Repo.GetClient(s.ClientId) : null;
            var inv = NewDraft(co, c, s.ClientName);
            inv.SubscriptionId = s.Id;
            inv.Reference = s.ProductName.Length > 0 ? s.ProductName : "Abonnement";
            inv.Lines.Add(new InvoiceLine
            {
                Label = (s.ProductName.Length > 0 ? s.ProductName : "Abonnement") + " — renouvellement au " + s.EndDate.ToString("dd/MM/yyyy"),
                Quantity = 1, UnitPrice = s.Amount
            });
            Repo.SaveInvoice(inv);
            // Marked only after the save; if SaveInvoice throws, the loop stops and this
            // subscription stays unmarked for the next run.
            MarkBilled(s.Id, s.EndDate);
            result.Created++;
            result.Labels.Add(inv.ClientName + " — " + inv.Reference);
        }
        return result;
    }

    /// <summary>
    /// Counts the drafts created in one run and keeps a "client — reference" label for each; Any is
    /// true once at least one exists.
    /// </summary>
    public sealed class Result
    {
        public int Created { get; set; }
        public System.Collections.Generic.List<string> Labels { get; } = new();
        public bool Any => Created > 0;
    }

    // Brouillon : reprend les données du client (adresse, n° fiscal), sinon le nom fourni ;
    // devise, taux de TVA et délai de paiement de la société.
    private static Invoice NewDraft(Company company, Client? client, string fallbackName)
    {
        // The address joins street, "postal code city" (trimmed) and country with newlines,
        // dropping blank parts, so an empty postal code with city "Lyon" yields just "Lyon"; zero
        // or negative payment days fall back to 30.
        return new Invoice
        {
            ClientId = client?.Id,
            ClientName = client?.Name ?? fallbackName,
            ClientAddress = client == null ? "" : string.Join("\n", new[] { client.Address, (client.PostalCode + " " + client.City).Trim(), client.Country }
                .Where(x => !string.IsNullOrWhiteSpace(x))),
            ClientVat = client?.Vat ?? "",
            Currency = company.Currency,
            VatRate = company.VatRate,
            Status = "Brouillon",
            Date = System.DateTime.Today,
            DueDate = System.DateTime.Today.AddDays(company.PaymentDays <= 0 ? 30 : company.PaymentDays)
        };
    }

    /// <summary>
    /// The value "les-deux" enables both the opportunity path and the subscription path.
    /// </summary>
    private static bool TriggerAllows(Company c, bool forOpportunity)
        => c.AutoInvoicing && (forOpportunity
            ? (c.InvoiceTrigger == "opportunite" || c.InvoiceTrigger == "les-deux")
            : (c.InvoiceTrigger == "abonnement" || c.InvoiceTrigger == "les-deux"));

    private static bool AlreadyBilled(int subscriptionId, System.DateTime endDate)
    {
        using var conn = Db.Open();
        using var cmd = new SqliteCommand("SELECT last_billed_end FROM subscriptions WHERE id = @i;", conn);
        cmd.Parameters.AddWithValue("@i", subscriptionId);
        var o = cmd.ExecuteScalar();
        if (o == null || o is System.DBNull) return false;
        // Compares by date only; text that fails to parse counts as not billed.
        return System.DateTime.TryParse(System.Convert.ToString(o), out var dt) && dt.Date == endDate.Date;
    }

    private static void MarkBilled(int subscriptionId, System.DateTime endDate)
    {
        using var conn = Db.Open();
        using var cmd = new SqliteCommand("UPDATE subscriptions SET last_billed_end = @e WHERE id = @i;", conn);
        // Stored as yyyy-MM-dd text, which AlreadyBilled parses back.
        cmd.Parameters.AddWithValue("@e", endDate.Date.ToString("yyyy-MM-dd"));
        cmd.Parameters.AddWithValue("@i", subscriptionId);
        cmd.ExecuteNonQuery();
    }
}
