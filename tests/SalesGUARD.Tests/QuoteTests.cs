/*
 * Checks the quote lifecycle: numbering on issue, acceptance, conversion to an invoice, archiving,
 * the computed expired state, and HTML rendering in French and English. The Devis helper saves a
 * two-line quote with an address, VAT number and notes, so later steps and rendered output have
 * known content to look for. Conversion copies a saved, accepted quote into a draft invoice and
 * records the invoice id back on the quote, and the quote and invoice keep separate counters.
 */
using SalesGUARD.Models;
using SalesGUARD.Services;
using Xunit;

namespace SalesGUARD.Tests;

public class QuoteTests : DbTest
{
    /// <summary>
    /// The validity is given in days from today, so a negative value builds a quote already past
    /// its date.
    /// </summary>
    private static Quote Devis(Client c, string statut = QuoteStatuses.Brouillon, int validiteJours = 30)
    {
        var q = new Quote
        {
            ClientId = c.Id, ClientName = c.Name, ClientAddress = "Rue 1\n1000 Bruxelles", ClientVat = "BE0123",
            Status = statut, ValidUntil = DateTime.Today.AddDays(validiteJours), Notes = "Délai : 2 semaines",
            Lines = { new() { Label = "Audit <AD>", Quantity = 2, UnitPrice = 1000 }, new() { Label = "Restitution", UnitPrice = 950 } }
        };
        Repo.SaveQuote(q);
        return q;
    }

    [Fact]
    public void Quotes_IssueAcceptConvertAndArchive()
    {
        var co = Repo.GetCompany(); co.QuotePrefix = "DV"; co.PaymentDays = 10; Repo.SaveCompany(co);
        var acme = TestDb.Client("Acme");
        var q = Devis(acme);

        // Quotes use their own counter: DV, current year, -0001; the invoice counter NextNumber
        // stays at 1.
        var numero = Repo.EmitQuote(q);
        Assert.Equal($"DV{DateTime.Today.Year}-0001", numero);
        Assert.Equal(2, Repo.GetCompany().NextQuoteNo);
        Assert.Equal(1, Repo.GetCompany().NextNumber);
        // Issuing moves the quote to Envoyé.
        Assert.Equal(new[] { q.Id }, Repo.Quotes("", QuoteStatuses.Envoye).Select(x => x.Id));

        var accepte = Repo.GetQuote(q.Id)!;
        accepte.Status = QuoteStatuses.Accepte; accepte.DecidedAt = DateTime.Today;
        Repo.SaveQuote(accepte);
        // The converted invoice is a numberless draft that refers to the quote number and falls
        // due after the 10 payment days set above.
        var f = Repo.ConvertQuoteToInvoice(accepte);

        var facture = Repo.GetInvoice(f.Id)!;
        Assert.Equal(("Devis " + numero, InvoiceStatuses.Brouillon, ""), (facture.Reference, facture.Status, facture.Number));
        Assert.Equal(DateTime.Today.AddDays(10), facture.DueDate);
        Assert.Equal(accepte.Lines.Select(l => (l.Label, l.Quantity, l.UnitPrice)), facture.Lines.Select(l => (l.Label, l.Quantity, l.UnitPrice)));
        Assert.Equal(accepte.Total, facture.Total);
        Assert.Equal(f.Id, Repo.GetQuote(q.Id)!.InvoiceId);

        accepte.Archived = true; Repo.SaveQuote(accepte);
        Assert.Empty(Repo.Quotes());
        // The archived quote reappears only with the archive flag, and the lowercase search,
        // client and year filters still match it.
        Assert.Single(Repo.Quotes("acme", "Tous", acme.Id, DateTime.Today.Year, true));
        // Deleting the quote leaves the invoice made from it in place.
        Repo.DeleteQuote(q.Id, numero);
        Assert.Null(Repo.GetQuote(q.Id));
        Assert.NotNull(Repo.GetInvoice(f.Id));
    }

    [Fact]
    public void Quotes_OnlyASentQuoteExpires()
    {
        var acme = TestDb.Client("Acme");
        var expire = Devis(acme, QuoteStatuses.Envoye, -1);
        var brouillon = Devis(acme, QuoteStatuses.Brouillon, -1);
        var envoye = Devis(acme, QuoteStatuses.Envoye, 5);

        // Expiré is computed, not stored: only a sent quote past its date shows under it.
        Assert.Equal(new[] { expire.Id }, Repo.Quotes("", "Expiré").Select(x => x.Id));
        Assert.Equal(new[] { envoye.Id }, Repo.Quotes("", QuoteStatuses.Envoye).Select(x => x.Id));
        // A draft past its validity date keeps its Brouillon display.
        Assert.Equal(QuoteStatuses.Brouillon, Repo.GetQuote(brouillon.Id)!.StatusDisplay);
    }

    [Fact]
    public void QuoteEditor_RendersFrenchEnglishAndPrintable()
    {
        var acme = TestDb.Client("Acme");
        var q = Devis(acme);
        q.Number = "D2026-0004";
        var c = new Company { Name = "Émetteur SA", LegalFooter = "Mentions légales", Vat = "BE0999" };

        var fr = QuoteRenderer.Render(c, q, false);
        Assert.Contains("<div class=\"titre\">Devis</div>", fr);
        Assert.Contains("D2026-0004", fr);
        Assert.Contains("Valable jusqu'au", fr);
        Assert.Contains("Rue 1<br>1000 Bruxelles", fr);
        Assert.Contains("Audit &lt;AD&gt;", fr);
        // The quote sets no VAT rate, yet 21 % is shown.
        Assert.Contains("TVA 21 %", fr);
        Assert.Contains("Total TTC", fr);
        // 2 × 1000 + 950 = 2950; the fr-FR group separator may be a narrow or ordinary no-break
        // space, so both are replaced by a plain space before matching.
        Assert.Contains("2 950,00", fr.Replace('\u202F', ' ').Replace('\u00A0', ' '));
        Assert.Contains("Délai : 2 semaines", fr);
        Assert.Contains("Ce devis est valable jusqu'au", fr);
        Assert.Contains("Mentions légales", fr);
        Assert.Contains("Émetteur SA", fr);

        var en = QuoteRenderer.Render(c, q, true);
        Assert.Contains("<div class=\"titre\">Quote</div>", en);
        Assert.Contains("Total incl. VAT", en);
        Assert.Contains("This quote is valid until", en);
        Assert.DoesNotContain("Valable", en);

        // The preview file has no print call, while the print version does and carries the English
        // title with the number.
        Assert.DoesNotContain("window.print()", File.ReadAllText(QuoteRenderer.WritePreview(c, q, false)));
        var imprimable = File.ReadAllText(QuoteRenderer.WriteForPrint(c, q, true));
        Assert.Contains("window.print()", imprimable);
        Assert.Contains("Quote D2026-0004", imprimable);
    }
}
