/*
 * Exercises invoice storage, filtering, numbering, totals and HTML/PDF rendering, each test
 * against a fresh migrated SQLite base provided by the DbTest constructor. The Facture helper
 * saves a one-line invoice through Repo, and tests then read rows back with Repo.GetInvoice or
 * Repo.Invoices, so the asserted values are the ones the repository computed or stored on save.
 * The renderer tests call InvoiceRenderer directly on Company and Invoice objects, some never
 * saved, and search the produced HTML text for markers.
 */
using System.Globalization;
using SalesGUARD.Models;
using SalesGUARD.Pdf;
using SalesGUARD.Services;
using Xunit;

namespace SalesGUARD.Tests;

public class InvoiceTests : DbTest
{
    /// <summary>
    /// Saves before returning so the caller gets an invoice with its Id set; a null client gives a
    /// null ClientId and the name "Libre", and the due date is always 30 days after the given date.
    /// </summary>
    private static Invoice Facture(Client? c, string statut, DateTime date, decimal prix, string reference = "")
    {
        var f = new Invoice
        {
            ClientId = c?.Id, ClientName = c?.Name ?? "Libre", Status = statut, Date = date,
            DueDate = date.AddDays(30), Reference = reference,
            Lines = { new InvoiceLine { Label = "Prestation", Quantity = 1, UnitPrice = prix } }
        };
        Repo.SaveInvoice(f);
        return f;
    }

    [Fact]
    public void InvoicesList_FiltersPaysArchivesAndPreviews()
    {
        var acme = TestDb.Client("Acme");
        var a = Facture(acme, InvoiceStatuses.Emise, DateTime.Today, 100, "Projet X");
        var b = Facture(null, InvoiceStatuses.Brouillon, DateTime.Today.AddYears(-2), 50);

        // The search text is lowercase while the reference is "Projet X", so the match ignores
        // case; b has no reference and is left out.
        Assert.Equal(new[] { a.Id }, Repo.Invoices("projet").Select(f => f.Id));
        Assert.Equal(new[] { a.Id }, Repo.Invoices("", "Tous", acme.Id).Select(f => f.Id));
        // b is dated two years back, so the year argument alone separates it from a, which is
        // dated today.
        Assert.Equal(new[] { b.Id }, Repo.Invoices("", "Tous", null, DateTime.Today.Year - 2).Select(f => f.Id));
        Assert.Equal(new[] { b.Id }, Repo.Invoices("", InvoiceStatuses.Brouillon).Select(f => f.Id));

        // Marking paid goes through a full read, edit and save, so the PaidAt set here must
        // survive the round trip to be found under the Payée filter.
        var payee = Repo.GetInvoice(a.Id)!;
        payee.Status = InvoiceStatuses.Payee; payee.PaidAt = DateTime.Today;
        Repo.SaveInvoice(payee);
        Assert.Equal(DateTime.Today, Repo.Invoices("", InvoiceStatuses.Payee).Single().PaidAt);

        var archivee = Repo.GetInvoice(b.Id)!;
        archivee.Archived = true; Repo.SaveInvoice(archivee);
        // With no arguments archived invoices drop out of the list.
        Assert.Equal(new[] { a.Id }, Repo.Invoices().Select(f => f.Id));
        // The fifth argument returns only archived rows: a, which is not archived, is absent.
        Assert.Equal(new[] { b.Id }, Repo.Invoices("", "Tous", null, null, true).Select(f => f.Id));

        var co = Repo.GetCompany();
        // The preview and print outputs are file paths, so the HTML is read back from disk; only
        // the print version carries the window.print() call.
        Assert.Contains("Acme", File.ReadAllText(InvoiceRenderer.WritePreview(co, payee)));
        Assert.Contains("window.print()", File.ReadAllText(InvoiceRenderer.WriteForPrint(co, payee)));
    }

    [Fact]
    public void InvoicesList_OverdueIsItsOwnFilterAndLeavesIssued()
    {
        // Issued 40 days ago with a 30-day due date, this one is 10 days past due, while the one
        // issued today falls due in 30 days.
        var retard = Facture(null, InvoiceStatuses.Emise, DateTime.Today.AddDays(-40), 10);
        var emise = Facture(null, InvoiceStatuses.Emise, DateTime.Today, 20);
        // An old draft is never counted as overdue, even 90 days back.
        Facture(null, InvoiceStatuses.Brouillon, DateTime.Today.AddDays(-90), 30);

        Assert.Equal(new[] { retard.Id }, Repo.Invoices("", "En retard").Select(f => f.Id));
        // The overdue invoice still has status Emise in storage but is left out of the Emise
        // filter, so the two filters never overlap.
        Assert.Equal(new[] { emise.Id }, Repo.Invoices("", InvoiceStatuses.Emise).Select(f => f.Id));
        Assert.Equal("En retard", Repo.GetInvoice(retard.Id)!.StatusDisplay);
    }

    [Fact]
    public void InvoiceEditor_SavesIssuesAndDeletes()
    {
        var co = Repo.GetCompany();
        co.InvoicePrefix = "F"; co.NextNumber = 7; Repo.SaveCompany(co);
        // The blank-label line tests that empty lines are dropped on save, and Suivi has no
        // Quantity set.
        var f = new Invoice
        {
            ClientName = "Acme", VatRate = 21,
            Lines = { new() { Label = "Audit", Quantity = 2, UnitPrice = 100 }, new() { Label = "  " }, new() { Label = "Suivi", UnitPrice = 50 } }
        };
        Repo.SaveInvoice(f);
        var lue = Repo.GetInvoice(f.Id)!;
        // After save the blank line is gone and positions are renumbered without a gap: Suivi
        // moves from index 2 to 1.
        Assert.Equal(new[] { ("Audit", 0), ("Suivi", 1) }, lue.Lines.Select(l => (l.Label, l.Position)));
        // 2 × 100 + 50 = 250 shows that Suivi's unset quantity counts as 1; VAT is 21 % of 250 =
        // 52.5, and 250 + 52.5 = 302.5.
        Assert.Equal((250m, 52.5m, 302.5m), (lue.SubTotal, lue.VatAmount, lue.Total));

        var numero = Repo.EmitInvoice(lue);
        // The number is the prefix, the current year, a dash and the counter padded to four
        // digits: F, year, -0007.
        Assert.Equal($"F{DateTime.Today.Year}-0007", numero);
        Assert.Equal(8, Repo.GetCompany().NextNumber);
        Assert.Equal(InvoiceStatuses.Emise, Repo.GetInvoice(f.Id)!.Status);
        // Une seconde émission garde le numéro et ne touche pas au compteur.
        Assert.Equal(numero, Repo.EmitInvoice(lue));
        Assert.Equal(8, Repo.GetCompany().NextNumber);

        // Deleting also removes the lines and writes one "suppression" history entry carrying the
        // number.
        Repo.DeleteInvoice(f.Id, numero);
        Assert.Null(Repo.GetInvoice(f.Id));
        Assert.Equal(0, TestDb.Scalar("SELECT COUNT(*) FROM invoice_lines"));
        Assert.Equal("suppression", Repo.History(1).Single().Action);
        // Rien supprimé, rien journalisé.
        Repo.DeleteInvoice(f.Id, numero);
        // The count stays at 1 after the second delete, so a delete on a missing id writes no
        // history.
        Assert.Equal(1, TestDb.Scalar("SELECT COUNT(*) FROM history WHERE action = 'suppression'"));
    }

    [Fact]
    public void Invoice_VatIsRoundedOnceOnTheSubtotal()
    {
        var f = new Invoice { VatRate = 21 };
        for (int i = 0; i < 3; i++) f.Lines.Add(new InvoiceLine { Label = "a", UnitPrice = 0.03m });
        Repo.SaveInvoice(f);
        // 0,09 × 21 % = 0,0189 → 0,02 (trois lignes arrondies une à une donneraient 0,03).
        Assert.Equal(0.02m, Repo.GetInvoice(f.Id)!.VatAmount);
    }

    [Fact]
    public async Task InvoiceEditor_PdfIsWrittenIntoAMissingFolder()
    {
        var f = Facture(TestDb.Client("Acme"), InvoiceStatuses.Emise, DateTime.Today, 100);
        // The GUID folder and its subfolder do not exist yet, so the export has to create the
        // missing directories before writing.
        var pdf = Path.Combine(TestDb.Root, Guid.NewGuid().ToString("N"), "CrmGUARD-Mail", "facture.pdf");

        await PdfExporter.ExportAsync(InvoiceRenderer.Render(Repo.GetCompany(), f), pdf);

        // A PDF file always starts with the four ASCII bytes %PDF, which is enough to prove a PDF
        // was written.
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(pdf), 0, 4));
    }

    [Fact]
    public void BillingSettings_SavedAndShownOnTheSampleInvoice()
    {
        var c = Repo.GetCompany();
        // Every billing field is changed at once so the read-back below checks that each one is
        // stored, not left at its default.
        c.Name = "Ma Société"; c.AutoInvoicing = true; c.InvoiceTrigger = "les-deux"; c.Template = "bandeau";
        c.InvoicePrefix = "FA"; c.NextNumber = 12; c.Currency = "CHF"; c.VatRate = 7.7; c.PaymentDays = 0;
        c.LateFee = "Pénalités <10 %>"; c.Discount = "Pas d'escompte";
        Repo.SaveCompany(c);

        var lu = Repo.GetCompany();
        // NextInvoiceNumber is derived from the prefix, the current year and NextNumber: FA, year,
        // -0012.
        Assert.Equal(("les-deux", "bandeau", $"FA{DateTime.Today.Year}-0012"), (lu.InvoiceTrigger, lu.Template, lu.NextInvoiceNumber));
        Assert.Equal("Les deux", InvoiceTriggers.LabelOf(lu.InvoiceTrigger));
        // An unknown trigger code falls back to the label of the first trigger in the list.
        Assert.Equal(InvoiceTriggers.All[0].Label, InvoiceTriggers.LabelOf("inconnu"));
        var exemple = InvoiceRenderer.Sample(lu);
        // With PaymentDays set to 0, the sample invoice still falls due 30 days from today.
        Assert.Equal(DateTime.Today.AddDays(30), exemple.DueDate);
        var html = File.ReadAllText(InvoiceRenderer.WritePreview(lu, exemple));
        Assert.Contains("class=\"bandeau\"", html);
        // The 7.7 rate is written with a French decimal comma, and the angle brackets in the
        // late-fee text come out HTML-escaped.
        Assert.Contains("TVA 7,7 %", html);
        Assert.Contains("Pénalités &lt;10 %&gt;", html);
        Assert.Contains(" CHF", html);
    }

    [Theory]
    [InlineData("epure", "letter-spacing:.16em")]
    [InlineData("bandeau", "class=\"bandeau\"")]
    [InlineData("classique", "Georgia")]
    [InlineData("compact", "grid-template-columns")]
    [InlineData("inconnu", "letter-spacing:.16em")]
    public void InvoiceRenderer_EachTemplateHasItsLayout(string modele, string marque)
    {
        var c = new Company { Name = "Émetteur", Template = modele };
        // The "inconnu" case expects the epure marker, so an unknown template renders with the
        // epure layout.
        Assert.Contains(marque, InvoiceRenderer.Render(c, InvoiceRenderer.Sample(c)));
    }

    [Fact]
    public void InvoiceRenderer_EscapesTextAndWritesFrenchAmounts()
    {
        var logo = Path.Combine(TestDb.Root, "logo.png");
        File.WriteAllBytes(logo, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
        var c = new Company { Name = "A & <B>", Iban = "BE71 0961", LogoPath = logo, LegalFooter = "Mentions", RegistryId = "0123" };
        // 1.5 × 823 gives a line total of 1234.50, a value chosen to need a thousands separator.
        var f = new Invoice { Number = "F1", ClientName = "<script>", Lines = { new() { Label = "x", Quantity = 1.5, UnitPrice = 823m } } };

        var html = InvoiceRenderer.Render(c, f);

        // The group separator is read from the runtime's fr-FR culture, since it differs between
        // platforms.
        var sep = new CultureInfo("fr-FR").NumberFormat.NumberGroupSeparator;
        Assert.Contains($"1{sep}234,50 €", html);
        Assert.Contains(">1,5<", html);
        Assert.Contains("A &amp; &lt;B&gt;", html);
        // The client name "<script>" must appear only escaped, never as a raw tag.
        Assert.DoesNotContain("<script>", html);
        Assert.Contains("IBAN BE71 0961", html);
        // The logo file's bytes are inlined into the HTML as a base64 data URI rather than linked
        // by path.
        Assert.Contains("data:image/png;base64,iVBORw==", html);
        Assert.Contains("N° d'entreprise 0123", html);
        Assert.Contains("Mentions", html);
    }
}
