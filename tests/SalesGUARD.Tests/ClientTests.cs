/*
 * Checks client management in the repository: filtered counts and paging, CSV export read back
 * through import, removal of child records on deletion, note logging, and country name
 * normalisation. Tests run on the database prepared by DbTest, with clients created through
 * TestDb.Client.
 */
using SalesGUARD.Models;
using SalesGUARD.Services;
using Xunit;

namespace SalesGUARD.Tests;

public class ClientTests : DbTest
{
    [Fact]
    public void ClientsList_FiltersPagesAndListsCountries()
    {
        TestDb.Client("Gamma", "Actif", "France");
        TestDb.Client("Alpha", "Prospect", "Belgique");
        TestDb.Client("Beta", "Actif", "");
        // GetClient(1) is expected to be Gamma, the first client created, so only Gamma gets
        // priority Haute and the tag cloud.
        var c = Repo.GetClient(1)!; c.Priority = "Haute"; c.Tags = "cloud"; Repo.SaveClient(c);

        // There are two Actif clients, and adding priority and country narrows them to Gamma. The
        // search CLOUD matches the lower-case tag, so the text filter ignores case.
        Assert.Equal(2, Repo.ClientsCount("", "Actif"));
        Assert.Equal(1, Repo.ClientsCount("", "Actif", "Haute", "France"));
        Assert.Equal(1, Repo.ClientsCount("CLOUD"));
        // Pages are sorted by name and the first argument is an offset: offset 0 with size 2 gives
        // Alpha and Beta, offset 2 gives Gamma.
        Assert.Equal(new[] { "Alpha", "Beta" }, Repo.ClientsPage(0, 2).Select(x => x.Name));
        Assert.Equal(new[] { "Gamma" }, Repo.ClientsPage(2, 2).Select(x => x.Name));
        // The country list is distinct and sorted, and it leaves out the empty country.
        Assert.Equal(new[] { "Belgique", "France" }, Repo.ClientCountries());
    }

    [Fact]
    public void ClientsCsv_ExportReadsBackThroughImport()
    {
        TestDb.Client("Dupont; \"fils\"", "Actif", "France");
        TestDb.Client("Martin", "Inactif", "Belgique");
        var file = Path.Combine(TestDb.Root, Guid.NewGuid() + ".csv");
        // Three extra rows are appended to the export: one with an empty first field, a blank
        // line, and a row with a single field.
        File.WriteAllText(file, Repo.ClientsCsv() + ";Sans nom;;;\n\nSolo\n");

        var (ok, ko) = Repo.ImportClientsCsv(file);

        // Expected: Dupont, Martin and Solo are imported, the row with an empty name is rejected,
        // and the blank line is not counted at all.
        Assert.Equal((3, 1), (ok, ko));
        var copies = Repo.Clients().Where(x => x.Source == "Import CSV").ToList();
        Assert.Equal(3, copies.Count);
        var dupont = copies.Single(x => x.Name.StartsWith("Dupont"));
        // The semicolon and quotes in the name survive the round trip, so export and import agree
        // on quoting fields.
        Assert.Equal("Dupont; \"fils\"", dupont.Name);
        Assert.Equal(("Actif", "France"), (dupont.Status, dupont.Country));
        // Ligne courte : valeurs par défaut.
        var solo = copies.Single(x => x.Name == "Solo");
        Assert.Equal(("Prospect", "Normale"), (solo.Status, solo.Priority));
    }

    [Fact]
    public void ClientRecord_ChildrenAreKeptAndGoWithTheClient()
    {
        // Countries.Normalize turns "fr" into France before the client is saved.
        var c = TestDb.Client("Acme", country: Countries.Normalize("fr"));
        Assert.Equal("France", Repo.GetClient(c.Id)!.Country);

        var contact = new Contact { ClientId = c.Id, Name = "Jean" };
        Repo.SaveContact(contact);
        contact.Role = "DSI"; Repo.SaveContact(contact);
        Repo.SaveContact(new Contact { ClientId = c.Id, Name = "Anne" });
        // Saving an existing contact updates it, and contacts are listed in name order.
        Assert.Equal(new[] { "Anne", "Jean" }, Repo.ContactsFor(c.Id).Select(x => x.Name));
        Assert.Equal("DSI", Repo.ContactsFor(c.Id)[1].Role);
        Repo.DeleteContact(contact.Id, contact.Name);
        Assert.Single(Repo.ContactsFor(c.Id));

        var opp = new Opportunity { ClientId = c.Id, Title = "Audit", Amount = 900 };
        Repo.SaveOpportunity(opp);
        Repo.AddNote(c.Id, "Premier appel");
        Assert.Equal("Premier appel", Assert.Single(Repo.NotesFor(c.Id)).Content);
        var f = new Invoice { ClientId = c.Id, ClientName = "Acme", Lines = { new InvoiceLine { Label = "x", UnitPrice = 10 } } };
        Repo.SaveInvoice(f);
        Assert.Single(Repo.Invoices("", "Tous", c.Id));
        Assert.Contains(Repo.History(200, c.Id), h => h.Action == "création");

        // Deleting the client removes its contacts, opportunities and notes, but not its invoices.
        Repo.DeleteClient(c.Id, c.Name);

        Assert.Null(Repo.GetClient(c.Id));
        Assert.Equal(0, TestDb.Scalar("SELECT COUNT(*) FROM contacts"));
        Assert.Empty(Repo.Opportunities());
        Assert.Empty(Repo.NotesFor(c.Id));
        // La facture survit à son client, avec le nom figé.
        var reste = Repo.GetInvoice(f.Id)!;
        Assert.Null(reste.ClientId);
        Assert.Equal("Acme", reste.ClientName);
    }

    [Fact]
    public void Notes_DeleteAndLogLineCutAtSixtyCharacters()
    {
        var c = TestDb.Client("Acme");
        var longue = new string('a', 70);
        Repo.AddNote(c.Id, longue);
        var log = Repo.History(1).Single();
        Assert.Equal(("note", "création"), (log.Entity, log.Action));
        // The log detail keeps the first 60 characters and adds an ellipsis: 70 "a" characters
        // give 60 of them followed by "…".
        Assert.Equal(new string('a', 60) + "…", log.Detail);
        Repo.DeleteNote(Repo.NotesFor(c.Id).Single().Id);
        Assert.Empty(Repo.NotesFor(c.Id));
    }

    /// <summary>
    /// Matching trims, ignores case and accents, and accepts English names and the prefix Belg.
    /// Alg, an unknown code or name, and empty input all give an empty string.
    /// </summary>
    [Theory]
    [InlineData("fr", "France")]
    [InlineData(" be ", "Belgique")]
    [InlineData("algerie", "Algérie")]
    [InlineData("Germany", "Allemagne")]
    [InlineData("Belg", "Belgique")]
    [InlineData("Alg", "")]
    [InlineData("XX", "")]
    [InlineData("Atlantide", "")]
    [InlineData("", "")]
    public void Countries_Normalize(string saisie, string attendu) =>
        Assert.Equal(attendu, Countries.Normalize(saisie));
}
