/*
 * Data access for an SQLite database that holds clients, contacts, notes, opportunities, products
 * and product kinds, quotes, invoices, subscriptions, tasks, data sources, a single company row
 * and an activity history. Every method that touches the database calls Db.Open itself and
 * disposes the result, so no connection is shared between public calls. Rows become model objects
 * through the small column readers S, I, In, M, B, D and Dn. Save methods insert when Id is 0 and
 * read the new rowid back, or update otherwise. Most writes then append a history row through Log
 * on the same connection. Quote and invoice numbers come from counters in the company row, so
 * EmitInvoice, EmitQuote and ConvertQuoteToInvoice chain GetCompany, SaveCompany and the save
 * methods.
 */
using Microsoft.Data.Sqlite;
using SalesGUARD.Models;
namespace SalesGUARD.Services;

/// <summary>
/// The class keeps no mutable state, only two SQL text constants. Each call therefore sees whatever
/// the database holds at that moment. Callers get back fresh lists or objects, and the save methods
/// write assigned ids and timestamps back into the object passed in.
/// </summary>
public static class Repo
{
    // ---------- jointures ----------

    private const string OppSelect = """
        SELECT o.*, c.name AS client_name,
            COALESCE(p.name,'') || CASE WHEN p.id IS NULL THEN '' ELSE ' — ' || p.kind END AS product_name
            FROM opportunities o
            JOIN clients c ON c.id = o.client_id
            LEFT JOIN products p ON p.id = o.product_id
        """;

    /// <summary>
    /// Same join shape as OppSelect, but for subscriptions. The inner JOIN on clients drops rows
    /// whose client_id matches no client. The LEFT JOIN on products keeps rows without a product,
    /// and then product_name is the empty string. With a product it is "name — kind", for example a
    /// product "Suite" of kind "Licence" gives "Suite — Licence". Callers append their own WHERE
    /// and ORDER BY, so the text must end with no trailing semicolon.
    /// </summary>
    private const string SubSelect = """
        SELECT s.*, c.name AS client_name,
            COALESCE(p.name,'') || CASE WHEN p.id IS NULL THEN '' ELSE ' — ' || p.kind END AS product_name
            FROM subscriptions s
            JOIN clients c ON c.id = s.client_id
            LEFT JOIN products p ON p.id = s.product_id
        """;

    // ---------- utilitaires de mapping ----------

    private static object V(object? o) => o ?? DBNull.Value;

    /// <summary>
    /// Reads a text column by name and turns SQL NULL into "". The string properties of the models
    /// therefore never receive null from this class. Any other storage type is handed to GetString
    /// as is.
    /// </summary>
    private static string S(System.Data.IDataRecord r, string col)
    {
        int i = r.GetOrdinal(col);
        return r.IsDBNull(i) ? "" : r.GetString(i);
    }

    /// <summary>
    /// Converts whatever the column holds (an Int64 in SQLite) to int. A NULL column gives DBNull
    /// here, which Convert.ToInt32 cannot convert, so nullable columns must go through In instead.
    /// </summary>
    private static int I(System.Data.IDataRecord r, string col)
        => Convert.ToInt32(r.GetValue(r.GetOrdinal(col)));

    /// <summary>
    /// Nullable form of I: returns null for SQL NULL and otherwise the value converted to int. It
    /// is used for optional foreign keys such as product_id and client_id on tasks.
    /// </summary>
    private static int? In(System.Data.IDataRecord r, string col)
    {
        int i = r.GetOrdinal(col);
        return r.IsDBNull(i) ? null : Convert.ToInt32(r.GetValue(i));
    }

    /// <summary>
    /// Money columns are stored as REAL, so the value is read as a double and converted to decimal.
    /// Writers cast decimal amounts to double before binding, which keeps the two directions
    /// matched.
    /// </summary>
    private static decimal M(System.Data.IDataRecord r, string col)
        => Convert.ToDecimal(r.GetDouble(r.GetOrdinal(col)));

    /// <summary>
    /// Flags are stored as integers: 0 reads as false and any other value, 1 included, reads as
    /// true. Writers bind either 1/0 or a bool, which the Sqlite provider also stores as an
    /// integer.
    /// </summary>
    private static bool B(System.Data.IDataRecord r, string col)
        => r.GetInt64(r.GetOrdinal(col)) != 0;

    /// <summary>
    /// Reads a non-nullable date through the provider's own DateTime parsing of the stored value.
    /// Nullable date columns go through Dn, because a NULL here would fail.
    /// </summary>
    private static DateTime D(System.Data.IDataRecord r, string col)
        => r.GetDateTime(r.GetOrdinal(col));

    /// <summary>
    /// Nullable date reader: SQL NULL becomes null, so optional dates such as last_recon_at,
    /// paid_at or close_date come back as DateTime? rather than a default date.
    /// </summary>
    private static DateTime? Dn(System.Data.IDataRecord r, string col)
    {
        int i = r.GetOrdinal(col);
        return r.IsDBNull(i) ? null : r.GetDateTime(i);
    }

    /// <summary>Écrit dans le journal d'activité (à appeler avec la connexion déjà ouverte).</summary>
    private static void Log(SqliteConnection db, string entity, int entityId, string action, string detail)
    {
        // Uses the caller's connection rather than opening its own. That lets every write method
        // log the change on the connection it just used, and it is why Log always runs after the
        // row id is known.
        using var cmd = new SqliteCommand(
            "INSERT INTO history (entity, entity_id, action, detail, at) VALUES (@e, @i, @a, @d, @t);", db);
        cmd.Parameters.AddWithValue("@e", entity);
        cmd.Parameters.AddWithValue("@i", entityId);
        cmd.Parameters.AddWithValue("@a", action);
        // Caps the stored detail at 500 characters. A 620-character note detail keeps its first
        // 500 characters, and anything of 500 or fewer is stored whole.
        cmd.Parameters.AddWithValue("@d", detail.Length > 500 ? detail[..500] : detail);
        // The timestamp is local time taken at the moment of logging. History sorts on this
        // column, so entries appear in the order the writes were logged.
        cmd.Parameters.AddWithValue("@t", DateTime.Now);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// last_insert_rowid belongs to the connection, so this must run on the same connection right
    /// after the INSERT. Every caller reads it before calling Log, because Log's own INSERT into
    /// history would otherwise become the last inserted row.
    /// </summary>
    private static int LastId(SqliteConnection db)
    {
        using var cmd = new SqliteCommand("SELECT last_insert_rowid();", db);
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    // ---------- export CSV ----------

    public static string ClientsCsv()
    {
        // Builds the whole export in memory and returns it as one string, header first. Writing it
        // to a file or clipboard is left to the caller.
        var sb = new System.Text.StringBuilder();
        // Semicolon-separated header, in the exact order ImportClientsCsv reads the columns back:
        // Nom is field 0, Tags field 11, and the creation date field 12, which the import ignores.
        sb.AppendLine("Nom;Secteur;Taille;Pays;TVA;Email;Téléphone;Site;Statut;Source;Priorité;Tags;Créé le");
        foreach (var c in Clients())
        {
            // Every text field goes through Csv, so a value holding a semicolon, quote or newline
            // is quoted. The creation date is written as day/month/year without going through Csv,
            // since that format contains none of those characters.
            sb.AppendLine(string.Join(";",
                Csv(c.Name), Csv(c.Sector), Csv(c.Size), Csv(c.Country), Csv(c.Vat),
                Csv(c.Email), Csv(c.Phone), Csv(c.Website), Csv(c.Status), Csv(c.Source),
                Csv(c.Priority), Csv(c.Tags), c.CreatedAt.ToString("dd/MM/yyyy")));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Exports every opportunity, in the order Opportunities returns them (latest updated_at
    /// first). Client and product names come from the joins in OppSelect.
    /// </summary>
    public static string OpportunitiesCsv()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("Client;Titre;Produit;Étape;Montant;Probabilité;Clôture prévue;Créée le");
        foreach (var o in Opportunities())
        {
            // The amount uses "0.##", so 1500 prints as "1500" and 1500.5 as "1500.5". Probability
            // gets a trailing "%", and a missing close date leaves an empty field.
            sb.AppendLine(string.Join(";",
                Csv(o.ClientName), Csv(o.Title), Csv(o.ProductName), Csv(o.Stage),
                o.Amount.ToString("0.##"), o.Probability + "%", o.CloseDate?.ToString("dd/MM/yyyy") ?? "",
                o.CreatedAt.ToString("dd/MM/yyyy")));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Quotes a field only when it contains a semicolon, a double quote or a newline, doubling any
    /// inner quotes. For example, Dupont; Fils becomes "Dupont; Fils", and a"b becomes "a""b".
    /// Plain text passes through unchanged. ParseCsvLine reverses exactly this scheme.
    /// </summary>
    private static string Csv(string s) =>
        (s.Contains(';') || s.Contains('"') || s.Contains('\n'))
            ? "\"" + s.Replace("\"", "\"\"") + "\""
            : s;

    // ---------- clients ----------

    public static List<Client> Clients(string search = "", string status = "",
        string priority = "", string country = "")
    {
        // Returns all matching clients at once, ordered by name. The paged path (ClientsCount plus
        // ClientsPage) builds the same filter through ClientsWhere and AddClientsFilters.
        var list = new List<Client>();
        using var db = Db.Open();
        // Each filter is added only when its argument is non-blank, and all present filters are
        // joined with AND. With no arguments the query returns every client.
        var sql = "SELECT * FROM clients";
        var filters = new List<string>();
        if (!string.IsNullOrWhiteSpace(search))
            filters.Add("(name LIKE @q OR sector LIKE @q OR country LIKE @q OR tags LIKE @q OR email LIKE @q)");
        if (!string.IsNullOrWhiteSpace(status)) filters.Add("status = @st");
        if (!string.IsNullOrWhiteSpace(priority)) filters.Add("priority = @pr");
        if (!string.IsNullOrWhiteSpace(country)) filters.Add("country = @co");
        // The search clause matches the same @q pattern against five columns. Status, priority and
        // country are exact matches.
        if (filters.Count > 0) sql += " WHERE " + string.Join(" AND ", filters);
        sql += " ORDER BY name;";
        using var cmd = new SqliteCommand(sql, db);
        // Each parameter is bound under exactly the same test that added its placeholder, so every
        // @name in the built SQL gets a value. The search term is trimmed and wrapped, so " acme "
        // becomes "%acme%".
        if (!string.IsNullOrWhiteSpace(search))
            cmd.Parameters.AddWithValue("@q", "%" + search.Trim() + "%");
        if (!string.IsNullOrWhiteSpace(status)) cmd.Parameters.AddWithValue("@st", status);
        if (!string.IsNullOrWhiteSpace(priority)) cmd.Parameters.AddWithValue("@pr", priority);
        if (!string.IsNullOrWhiteSpace(country)) cmd.Parameters.AddWithValue("@co", country);
        // ReadClient maps each row. An empty result gives an empty list, never null.
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add(ReadClient(r));
        return list;
    }

    // ---------- clients : pagination et régions ----------

    /// <summary>Clause WHERE partagée pour compter et paginer.</summary>
    private static string ClientsWhere(string search, string status, string priority, string country)
    {
        // Produces either "" or " WHERE ..." with a leading space, so callers can append it
        // straight after the table name. ClientsCount and ClientsPage both use it, which keeps the
        // count and the pages on the same row set.
        var filters = new List<string>();
        if (!string.IsNullOrWhiteSpace(search))
            filters.Add("(name LIKE @q OR sector LIKE @q OR country LIKE @q OR tags LIKE @q OR email LIKE @q)");
        if (!string.IsNullOrWhiteSpace(status)) filters.Add("status = @st");
        if (!string.IsNullOrWhiteSpace(priority)) filters.Add("priority = @pr");
        if (!string.IsNullOrWhiteSpace(country)) filters.Add("country = @co");
        return filters.Count > 0 ? " WHERE " + string.Join(" AND ", filters) : "";
    }

    /// <summary>
    /// Must test the same four conditions as ClientsWhere, so that the placeholders the WHERE text
    /// contains and the parameters bound here always match one for one.
    /// </summary>
    private static void AddClientsFilters(SqliteCommand cmd, string search, string status, string priority, string country)
    {
        if (!string.IsNullOrWhiteSpace(search)) cmd.Parameters.AddWithValue("@q", "%" + search.Trim() + "%");
        if (!string.IsNullOrWhiteSpace(status)) cmd.Parameters.AddWithValue("@st", status);
        if (!string.IsNullOrWhiteSpace(priority)) cmd.Parameters.AddWithValue("@pr", priority);
        if (!string.IsNullOrWhiteSpace(country)) cmd.Parameters.AddWithValue("@co", country);
    }

    /// <summary>
    /// Number of clients under the same filters as ClientsPage, which lets a caller compute the
    /// page count. For example, 45 matches with a limit of 20 give 3 pages.
    /// </summary>
    public static int ClientsCount(string search = "", string status = "",
        string priority = "", string country = "")
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("SELECT COUNT(*) FROM clients" + ClientsWhere(search, status, priority, country) + ";", db);
        AddClientsFilters(cmd, search, status, priority, country);
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    /// <summary>
    /// Returns one page in name order. An offset of 40 with a limit of 20 yields matches 41 to 60.
    /// In SQLite a negative LIMIT means no upper bound.
    /// </summary>
    public static List<Client> ClientsPage(int offset, int limit, string search = "", string status = "",
        string priority = "", string country = "")
    {
        var list = new List<Client>();
        using var db = Db.Open();
        using var cmd = new SqliteCommand(
            "SELECT * FROM clients" + ClientsWhere(search, status, priority, country) +
            " ORDER BY name LIMIT @lim OFFSET @off;", db);
        AddClientsFilters(cmd, search, status, priority, country);
        // Limit and offset are bound as parameters after the filter parameters. Their placeholders
        // come last in the SQL, and binding is by name, so the order of the calls does not matter.
        cmd.Parameters.AddWithValue("@lim", limit);
        cmd.Parameters.AddWithValue("@off", offset);
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add(ReadClient(r));
        return list;
    }

    /// <summary>Pays présents dans au moins une fiche client (zones géographiques).</summary>
    public static List<string> ClientCountries()
    {
        // Distinct, sorted list of countries used by clients. A NULL country fails the <> '' test
        // in SQL just like an empty one, so neither appears. That is also why GetString(0) never
        // meets a NULL.
        var list = new List<string>();
        using var db = Db.Open();
        using var cmd = new SqliteCommand("SELECT DISTINCT country FROM clients WHERE country <> '' ORDER BY country;", db);
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add(r.GetString(0));
        return list;
    }

    /// <summary>
    /// Returns null when no client has that id. Otherwise the first row is mapped, and since the
    /// filter is on id at most one row is expected.
    /// </summary>
    public static Client? GetClient(int id)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("SELECT * FROM clients WHERE id = @i;", db);
        cmd.Parameters.AddWithValue("@i", id);
        using var r = cmd.ExecuteReader();
        if (!r.Read()) return null;
        return ReadClient(r);
    }

    /// <summary>
    /// Maps every clients column by name, so column order in the table does not matter. A missing
    /// column would throw from GetOrdinal. Text columns fall back to "" and only last_recon_at may
    /// be null.
    /// </summary>
    private static Client ReadClient(System.Data.IDataRecord r) => new()
    {
        Id = I(r, "id"), Name = S(r, "name"), Sector = S(r, "sector"), Size = S(r, "size"),
        Country = S(r, "country"), Vat = S(r, "vat"), Email = S(r, "email"), Phone = S(r, "phone"),
        Website = S(r, "website"), Status = S(r, "status"), Source = S(r, "source"),
        Priority = S(r, "priority"), Tags = S(r, "tags"), Info = S(r, "info"),
        Address = S(r, "address"), PostalCode = S(r, "postal_code"), City = S(r, "city"),
        RegistryId = S(r, "registry_id"), Founded = S(r, "founded"), LinkedIn = S(r, "linkedin"),
        LastReconAt = Dn(r, "last_recon_at"),
        CreatedAt = D(r, "created_at"), UpdatedAt = D(r, "updated_at")
    };

    /// <summary>
    /// Both branches stamp the same DateTime.Now value so created_at and updated_at start equal on
    /// insert. The object passed in is updated in place with its new Id and timestamps, so the
    /// caller's copy matches the row.
    /// </summary>
    public static void SaveClient(Client c)
    {
        using var db = Db.Open();
        var now = DateTime.Now;
        // Id 0 marks an object not yet stored. Any other value is treated as an existing row, and
        // if no row has that id the UPDATE changes nothing but a "modification" is still logged.
        if (c.Id == 0)
        {
            using var cmd = new SqliteCommand("""
                INSERT INTO clients
                    (name, sector, size, country, vat, email, phone, website, status, source, priority, tags, info,
                     address, postal_code, city, registry_id, founded, linkedin,
                     last_recon_at, created_at, updated_at)
                    VALUES (@n, @se, @sz, @co, @v, @em, @ph, @w, @st, @so, @pr, @tg, @in,
                            @ad, @pc, @ci, @rg, @fd, @li, @lr, @c, @u);
                """, db);
            // FillClient binds the shared columns. Only @c and @u are added here, because
            // created_at is written once and never appears in the UPDATE.
            FillClient(cmd, c);
            cmd.Parameters.AddWithValue("@c", now);
            cmd.Parameters.AddWithValue("@u", now);
            cmd.ExecuteNonQuery();
            // LastId runs before Log, for the reason given at LastId, and the resulting id is what
            // the history row refers to.
            c.Id = LastId(db); c.CreatedAt = now; c.UpdatedAt = now;
            Log(db, "client", c.Id, "création", c.Name);
        }
        else
        {
            // The UPDATE leaves created_at untouched and rewrites every other column from the
            // object. Fields the caller did not set are therefore written as their current
            // in-memory values.
            using var cmd = new SqliteCommand("""
                UPDATE clients SET
                    name=@n, sector=@se, size=@sz, country=@co, vat=@v, email=@em, phone=@ph, website=@w,
                    status=@st, source=@so, priority=@pr, tags=@tg, info=@in,
                    address=@ad, postal_code=@pc, city=@ci, registry_id=@rg, founded=@fd, linkedin=@li,
                    last_recon_at=@lr,
                    updated_at=@u WHERE id=@i;
                """, db);
            FillClient(cmd, c);
            cmd.Parameters.AddWithValue("@u", now);
            cmd.Parameters.AddWithValue("@i", c.Id);
            cmd.ExecuteNonQuery();
            c.UpdatedAt = now;
            Log(db, "client", c.Id, "modification", c.Name);
        }
    }

    /// <summary>
    /// Binds the nineteen columns shared by the INSERT and UPDATE of SaveClient. Every placeholder
    /// name must match both SQL texts.
    /// </summary>
    private static void FillClient(SqliteCommand cmd, Client c)
    {
        cmd.Parameters.AddWithValue("@n", c.Name);
        cmd.Parameters.AddWithValue("@se", c.Sector);
        cmd.Parameters.AddWithValue("@sz", c.Size);
        cmd.Parameters.AddWithValue("@co", c.Country);
        cmd.Parameters.AddWithValue("@v", c.Vat);
        cmd.Parameters.AddWithValue("@em", c.Email);
        cmd.Parameters.AddWithValue("@ph", c.Phone);
        cmd.Parameters.AddWithValue("@w", c.Website);
        cmd.Parameters.AddWithValue("@st", c.Status);
        cmd.Parameters.AddWithValue("@so", c.Source);
        cmd.Parameters.AddWithValue("@pr", c.Priority);
        cmd.Parameters.AddWithValue("@tg", c.Tags);
        cmd.Parameters.AddWithValue("@in", c.Info);
        cmd.Parameters.AddWithValue("@ad", c.Address);
        cmd.Parameters.AddWithValue("@pc", c.PostalCode);
        cmd.Parameters.AddWithValue("@ci", c.City);
        cmd.Parameters.AddWithValue("@rg", c.RegistryId);
        cmd.Parameters.AddWithValue("@fd", c.Founded);
        cmd.Parameters.AddWithValue("@li", c.LinkedIn);
        // Only this date is optional; V turns a null LastReconAt into DBNull so the column is
        // stored as SQL NULL rather than failing the bind.
        cmd.Parameters.AddWithValue("@lr", V(c.LastReconAt));
    }

    /// <summary>Importe un CSV produit par le logiciel (mêmes colonnes que l'export).
    /// Retourne (importés, ignorés).</summary>
    public static (int Ok, int Ko) ImportClientsCsv(string path)
    {
        // ok counts rows handed to SaveClient, and ko counts rows skipped for a blank name. Blank
        // lines are counted in neither.
        int ok = 0, ko = 0;
        // Reads the whole file as UTF-8 lines up front. Each line is one record, so a quoted field
        // cannot span lines here.
        var lignes = System.IO.File.ReadAllLines(path, System.Text.Encoding.UTF8);
        bool premiere = true;
        foreach (var brut in lignes)
        {
            // Lines that are empty or whitespace only are skipped before the header check, so the
            // header test applies to the first line with content.
            if (string.IsNullOrWhiteSpace(brut)) continue;
            // Only the first non-blank line can be a header. It is dropped when it starts with
            // "Nom" in any letter case, as the ClientsCsv header does. Otherwise it is imported
            // like any other row.
            if (premiere)
            {
                premiere = false;
                if (brut.TrimStart().StartsWith("Nom", StringComparison.OrdinalIgnoreCase)) continue;
            }
            // Splits on semicolons with quote handling, so fields written by Csv come back with
            // their original text.
            var champs = ParseCsvLine(brut);
            // Missing trailing columns read as "" rather than failing, so a line with only a name
            // still imports. Every field is trimmed.
            string Get(int i) => i < champs.Count ? champs[i].Trim() : "";
            string nom = Get(0);
            // A row without a name is counted as ignored and not saved.
            if (string.IsNullOrWhiteSpace(nom)) { ko++; continue; }
            // Each row goes through SaveClient with Id 0, so every row inserts a new client and
            // logs a "création" entry. Importing the same file twice therefore creates duplicates.
            // Blank status, source and priority fall back to "Prospect", "Import CSV" and
            // "Normale".
            SaveClient(new Client
            {
                Name = nom, Sector = Get(1), Size = Get(2), Country = Get(3), Vat = Get(4),
                Email = Get(5), Phone = Get(6), Website = Get(7),
                Status = string.IsNullOrWhiteSpace(Get(8)) ? "Prospect" : Get(8),
                Source = string.IsNullOrWhiteSpace(Get(9)) ? "Import CSV" : Get(9),
                Priority = string.IsNullOrWhiteSpace(Get(10)) ? "Normale" : Get(10),
                Tags = Get(11)
            });
            ok++;
        }
        return (ok, ko);
    }

    /// <summary>
    /// Small state machine over one line. `entre` is true inside quotes, where semicolons are
    /// literal text and a doubled quote yields one quote. For example, "A;B";C gives the two fields
    /// A;B and C. A trailing semicolon yields a final empty field.
    /// </summary>
    private static List<string> ParseCsvLine(string ligne)
    {
        var champs = new List<string>();
        var cur = new System.Text.StringBuilder();
        bool entre = false;
        for (int i = 0; i < ligne.Length; i++)
        {
            char c = ligne[i];
            if (entre)
            {
                if (c == '"')
                {
                    // Inside quotes, "" is an escaped quote: one quote is appended and the index
                    // skips the second. A single quote closes the quoted part instead.
                    if (i + 1 < ligne.Length && ligne[i + 1] == '"') { cur.Append('"'); i++; }
                    else entre = false;
                }
                else cur.Append(c);
            }
            else
            {
                // Outside quotes, a quote reopens quoted mode even mid-field, so ab"c;d" reads as
                // the single field abc;d.
                if (c == '"') entre = true;
                else if (c == ';') { champs.Add(cur.ToString()); cur.Clear(); }
                else cur.Append(c);
            }
        }
        // The last field has no semicolon after it, so it is added here. An empty line would give
        // a list holding one empty string.
        champs.Add(cur.ToString());
        return champs;
    }

    /// <summary>
    /// Deletes by id and then logs with the name the caller supplies, since the row is gone by
    /// then. The log entry is written whether or not a row matched.
    /// </summary>
    public static void DeleteClient(int id, string name)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("DELETE FROM clients WHERE id = @i;", db);
        cmd.Parameters.AddWithValue("@i", id);
        cmd.ExecuteNonQuery();
        // The history rows of this client stay in place after the delete, because history is a
        // separate table with no link enforced by this code.
        Log(db, "client", id, "suppression", name);
    }

    // ---------- société ----------

    public static Company GetCompany()
    {
        using var db = Db.Open();
        // The company is a single row fixed at id 1. Every read and write of it uses that id.
        using var cmd = new SqliteCommand("SELECT * FROM company WHERE id = 1;", db);
        using var r = cmd.ExecuteReader();
        // When the row does not exist, a default Company object is returned instead of null, so
        // callers such as EmitInvoice can always read its counters.
        if (!r.Read()) return new Company();
        return new Company
        {
            Name = S(r, "name"), LegalForm = S(r, "legal_form"), Capital = S(r, "capital"),
            Address = S(r, "address"), PostalCode = S(r, "postal_code"), City = S(r, "city"),
            Country = S(r, "country"), Vat = S(r, "vat"), RegistryId = S(r, "registry_id"), Rcs = S(r, "rcs"),
            Email = S(r, "email"), Phone = S(r, "phone"), Website = S(r, "website"),
            Iban = S(r, "iban"), Bic = S(r, "bic"), Bank = S(r, "bank"),
            LogoPath = S(r, "logo_path"), LegalFooter = S(r, "legal_footer"),
            AppName = S(r, "app_name"), AppSlogan = S(r, "app_slogan"),
            AutoInvoicing = B(r, "auto_invoicing"), InvoiceTrigger = S(r, "invoice_trigger"),
            Template = S(r, "template"), InvoicePrefix = S(r, "invoice_prefix"), NextNumber = I(r, "next_number"),
            QuotePrefix = S(r, "quote_prefix"), NextQuoteNo = I(r, "next_quote_no"),
            Currency = S(r, "currency"), VatRate = r.GetDouble(r.GetOrdinal("vat_rate")),
            PaymentDays = I(r, "payment_days"), LateFee = S(r, "late_fee"), Discount = S(r, "discount"),
        };
    }

    /// <summary>
    /// Writes every field of the company row, the invoice and quote counters included. EmitInvoice
    /// and EmitQuote rely on this to persist an incremented counter. The UPDATE targets id 1 only
    /// and never inserts, so if that row is missing nothing is stored, yet the change is still
    /// logged.
    /// </summary>
    public static void SaveCompany(Company c)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("""
            UPDATE company SET
                name=@n, legal_form=@lf, capital=@cap, address=@ad, postal_code=@pc, city=@ci,
                country=@co, vat=@v, registry_id=@rg, rcs=@rcs, email=@em, phone=@ph, website=@w,
                iban=@ib, bic=@bic, bank=@bk, logo_path=@lg, legal_footer=@fo,
                app_name=@an, app_slogan=@as,
                auto_invoicing=@ai, invoice_trigger=@it, template=@tp, invoice_prefix=@px,
                next_number=@nn, quote_prefix=@qpx, next_quote_no=@qno,
                currency=@cu, vat_rate=@vr, payment_days=@pd,
                late_fee=@lt, discount=@ds WHERE id = 1;
            """, db);
        cmd.Parameters.AddWithValue("@n", c.Name);
        cmd.Parameters.AddWithValue("@lf", c.LegalForm);
        cmd.Parameters.AddWithValue("@cap", c.Capital);
        cmd.Parameters.AddWithValue("@ad", c.Address);
        cmd.Parameters.AddWithValue("@pc", c.PostalCode);
        cmd.Parameters.AddWithValue("@ci", c.City);
        cmd.Parameters.AddWithValue("@co", c.Country);
        cmd.Parameters.AddWithValue("@v", c.Vat);
        cmd.Parameters.AddWithValue("@rg", c.RegistryId);
        cmd.Parameters.AddWithValue("@rcs", c.Rcs);
        cmd.Parameters.AddWithValue("@em", c.Email);
        cmd.Parameters.AddWithValue("@ph", c.Phone);
        cmd.Parameters.AddWithValue("@w", c.Website);
        cmd.Parameters.AddWithValue("@ib", c.Iban);
        cmd.Parameters.AddWithValue("@bic", c.Bic);
        cmd.Parameters.AddWithValue("@bk", c.Bank);
        cmd.Parameters.AddWithValue("@lg", c.LogoPath);
        cmd.Parameters.AddWithValue("@fo", c.LegalFooter);
        cmd.Parameters.AddWithValue("@an", c.AppName);
        cmd.Parameters.AddWithValue("@as", c.AppSlogan);
        // The boolean is bound as 1 or 0 to match how B reads it back.
        cmd.Parameters.AddWithValue("@ai", c.AutoInvoicing ? 1 : 0);
        cmd.Parameters.AddWithValue("@it", c.InvoiceTrigger);
        cmd.Parameters.AddWithValue("@tp", c.Template);
        cmd.Parameters.AddWithValue("@px", c.InvoicePrefix);
        cmd.Parameters.AddWithValue("@nn", c.NextNumber);
        cmd.Parameters.AddWithValue("@qpx", c.QuotePrefix);
        cmd.Parameters.AddWithValue("@qno", c.NextQuoteNo);
        cmd.Parameters.AddWithValue("@cu", c.Currency);
        cmd.Parameters.AddWithValue("@vr", c.VatRate);
        cmd.Parameters.AddWithValue("@pd", c.PaymentDays);
        cmd.Parameters.AddWithValue("@lt", c.LateFee);
        cmd.Parameters.AddWithValue("@ds", c.Discount);
        cmd.ExecuteNonQuery();
        // The company is logged under entity id 1, the fixed key it is read and written with.
        Log(db, "société", 1, "modification", c.Name);
    }

    // ---------- contacts ----------

    public static List<Contact> ContactsFor(int clientId)
    {
        var list = new List<Contact>();
        using var db = Db.Open();
        // Contacts of one client, sorted by name. An unknown client id simply gives an empty list.
        using var cmd = new SqliteCommand("SELECT * FROM contacts WHERE client_id = @c ORDER BY name;", db);
        cmd.Parameters.AddWithValue("@c", clientId);
        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            list.Add(new Contact
            {
                Id = I(r, "id"), ClientId = I(r, "client_id"), Name = S(r, "name"), Role = S(r, "role"),
                Email = S(r, "email"), Phone = S(r, "phone"), Mobile = S(r, "mobile"), LinkedIn = S(r, "linkedin")
            });
        }
        return list;
    }

    /// <summary>
    /// Same insert-or-update pattern as SaveClient, without timestamps. On insert the new id is
    /// written back into the contact before logging.
    /// </summary>
    public static void SaveContact(Contact c)
    {
        using var db = Db.Open();
        if (c.Id == 0)
        {
            using var cmd = new SqliteCommand("""
                INSERT INTO contacts (client_id, name, role, email, phone, mobile, linkedin)
                    VALUES (@c, @n, @r, @e, @p, @m, @l);
                """, db);
            FillContact(cmd, c);
            cmd.ExecuteNonQuery();
            // Read on the same connection right after the INSERT and before Log, as LastId
            // requires.
            c.Id = LastId(db);
            Log(db, "contact", c.Id, "création", c.Name);
        }
        else
        {
            using var cmd = new SqliteCommand("""
                UPDATE contacts SET client_id=@c, name=@n, role=@r, email=@e,
                    phone=@p, mobile=@m, linkedin=@l WHERE id=@i;
                """, db);
            FillContact(cmd, c);
            cmd.Parameters.AddWithValue("@i", c.Id);
            cmd.ExecuteNonQuery();
            Log(db, "contact", c.Id, "modification", c.Name);
        }
    }

    private static void FillContact(SqliteCommand cmd, Contact c)
    {
        cmd.Parameters.AddWithValue("@c", c.ClientId);
        cmd.Parameters.AddWithValue("@n", c.Name);
        cmd.Parameters.AddWithValue("@r", c.Role);
        cmd.Parameters.AddWithValue("@e", c.Email);
        cmd.Parameters.AddWithValue("@p", c.Phone);
        cmd.Parameters.AddWithValue("@m", c.Mobile);
        cmd.Parameters.AddWithValue("@l", c.LinkedIn);
    }

    /// <summary>
    /// Logs the supplied name after deleting, whether or not a row matched the id.
    /// </summary>
    public static void DeleteContact(int id, string name)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("DELETE FROM contacts WHERE id = @i;", db);
        cmd.Parameters.AddWithValue("@i", id);
        cmd.ExecuteNonQuery();
        Log(db, "contact", id, "suppression", name);
    }


    // ---------- journal d'activité ----------

    public static List<HistoryEntry> History(int limit = 200, int? clientId = null)
    {
        var list = new List<HistoryEntry>();
        using var db = Db.Open();
        string sql = "SELECT * FROM history";
        // With a client id, only entries logged with entity 'client' are returned. Actions on that
        // client's contacts, notes or opportunities are logged under their own entity and id, so
        // they are not included.
        if (clientId.HasValue)
            sql += " WHERE entity = 'client' AND entity_id = @c";
        // The limit is an int concatenated into the SQL rather than bound. Newest entries come
        // first, and a limit of 200 returns at most the 200 latest rows.
        sql += " ORDER BY at DESC LIMIT " + limit + ";";
        using var cmd = new SqliteCommand(sql, db);
        if (clientId.HasValue) cmd.Parameters.AddWithValue("@c", clientId.Value);
        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            list.Add(new HistoryEntry
            {
                Id = I(r, "id"), Entity = S(r, "entity"), EntityId = I(r, "entity_id"),
                Action = S(r, "action"), Detail = S(r, "detail"), At = D(r, "at")
            });
        }
        return list;
    }

    // ---------- tableau de bord ----------

    public static KpiSet Kpis()
    {
        var k = new KpiSet();
        using var db = Db.Open();

        // One pass over clients gives the total and the number with status 'Actif'. COALESCE turns
        // the SUM over an empty table (NULL) into 0, so both counts read as 0 when there are no
        // clients.
        using (var cmd = new SqliteCommand("SELECT COUNT(*), COALESCE(SUM(CASE WHEN status = 'Actif' THEN 1 ELSE 0 END), 0) FROM clients;", db))
        using (var r = cmd.ExecuteReader())
            if (r.Read()) { k.ClientsTotal = r.GetInt32(0); k.ClientsActive = r.GetInt32(1); }

        // The pipeline is every opportunity whose stage is neither 'Gagné' nor 'Perdu', with its
        // count and summed amount. An empty set gives 0 through COALESCE.
        using (var cmd = new SqliteCommand("SELECT COUNT(*), COALESCE(SUM(amount), 0) FROM opportunities WHERE stage NOT IN ('Gagné', 'Perdu');", db))
        using (var r = cmd.ExecuteReader())
            if (r.Read()) { k.PipelineCount = r.GetInt32(0); k.PipelineAmount = Convert.ToDecimal(r.GetDouble(1)); }

        // Half-open ranges [start, end) for the current calendar year and month. For example, the
        // year range runs from January 1 up to but not including January 1 of the next year, so
        // the last moments of December 31 are still counted.
        var now = DateTime.Now;
        var yearStart = new DateTime(now.Year, 1, 1);
        var yearEnd = yearStart.AddYears(1);
        var monthStart = new DateTime(now.Year, now.Month, 1);
        var monthEnd = monthStart.AddMonths(1);
        // A won opportunity is assigned to the year and month of its updated_at. SaveOpportunity
        // and SetStage both set updated_at to now, so the period of a win is the period of its
        // last save. The bounds are bound as DateTime values the same way updated_at is written,
        // which keeps the comparisons consistent.
        using (var cmd = new SqliteCommand("""
            SELECT
                COALESCE(SUM(CASE WHEN updated_at >= @ys AND updated_at < @ye THEN amount ELSE 0 END), 0),
                COALESCE(SUM(CASE WHEN updated_at >= @ms AND updated_at < @me THEN amount ELSE 0 END), 0)
                FROM opportunities WHERE stage = 'Gagné';
            """, db))
        {
            // Both pairs of bounds go into one query, so the year and month totals come from a
            // single scan of the won opportunities.
            cmd.Parameters.AddWithValue("@ys", yearStart);
            cmd.Parameters.AddWithValue("@ye", yearEnd);
            cmd.Parameters.AddWithValue("@ms", monthStart);
            cmd.Parameters.AddWithValue("@me", monthEnd);
            using var r = cmd.ExecuteReader();
            if (r.Read())
            {
                k.WonYear = Convert.ToDecimal(r.GetDouble(0));
                k.WonMonth = Convert.ToDecimal(r.GetDouble(1));
            }
        }

        // Répartition par produit
        using (var cmd = new SqliteCommand("""
            SELECT COALESCE(p.name, 'Sans produit') AS pname, SUM(o.amount)
                FROM opportunities o LEFT JOIN products p ON p.id = o.product_id
                WHERE o.stage = 'Gagné' AND o.updated_at >= @ys AND o.updated_at < @ye
                GROUP BY pname ORDER BY 2 DESC;
            """, db))
        {
            // Uses the same year range as WonYear. Rows are grouped by product name alone, so
            // products that share a name but differ in kind add up under one key, and wins with no
            // product fall under 'Sans produit'.
            cmd.Parameters.AddWithValue("@ys", yearStart);
            cmd.Parameters.AddWithValue("@ye", yearEnd);
            using var r = cmd.ExecuteReader();
            while (r.Read()) k.WonByProduct[r.GetString(0)] = Convert.ToDecimal(r.GetDouble(1));
        }

        // 12 derniers mois
        var start = new DateTime(now.Year, now.Month, 1).AddMonths(-11);
        // Holds the won total per "yyyy-MM" key as produced by strftime. The loop below looks
        // months up in it and fills any gaps.
        var byMonth = new Dictionary<string, decimal>();
        // start is the first day of the month eleven months back, so the window covers the current
        // month and the eleven before it. For example, if the current month is March, the window
        // runs from April of the previous year to March.
        using (var cmd = new SqliteCommand("""
            SELECT
                strftime('%Y-%m', updated_at) AS ym, COALESCE(SUM(amount), 0)
                FROM opportunities
                WHERE stage = 'Gagné' AND updated_at >= @since
                GROUP BY ym;
            """, db))
        {
            cmd.Parameters.AddWithValue("@since", start);
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                // strftime gives NULL when updated_at cannot be read as a date. Such rows are
                // skipped rather than breaking the loop.
                if (!r.IsDBNull(0)) byMonth[r.GetString(0)] = Convert.ToDecimal(r.GetDouble(1));
            }
        }
        // Always produces exactly twelve entries in chronological order, so the chart has a fixed
        // width. Months with no win get 0.
        for (int i = 0; i < 12; i++)
        {
            var d = start.AddMonths(i);
            string key = d.ToString("yyyy-MM");
            // The lookup key uses the same "yyyy-MM" shape as strftime, while the label shown is
            // "MM/yy". For example, a win in April is found under its yyyy-04 key and labelled
            // 04/yy.
            k.MonthlyWon.Add((d.ToString("MM/yy"), byMonth.TryGetValue(key, out var v) ? v : 0m));
        }

        return k;
    }

    /// <summary>
    /// Active subscriptions whose end date falls on or before today plus `days`, soonest first.
    /// Subscriptions already past their end date but still 'Actif' are included as well. With the
    /// default 30, anything ending within the next month shows up.
    /// </summary>
    public static List<Subscription> ExpiringSubscriptions(int days = 30)
    {
        var list = new List<Subscription>();
        using var db = Db.Open();
        // Starts from DateTime.Today, which is midnight, so the cutoff is midnight of the target
        // day. An end date stored with a later time on that same day is not matched.
        var cutoff = DateTime.Today.AddDays(days);
        // Same joins and product_name construction as SubSelect, with the filter and order added,
        // so rows map through ReadSub the same way as in Subscriptions.
        using var cmd = new SqliteCommand("SELECT s.*, c.name AS client_name,\n            COALESCE(p.name,'') || CASE WHEN p.id IS NULL THEN '' ELSE ' — ' || p.kind END AS product_name\n            FROM subscriptions s\n            JOIN clients c ON c.id = s.client_id\n            LEFT JOIN products p ON p.id = s.product_id WHERE s.status = 'Actif' AND s.end_date <= @cutoff ORDER BY s.end_date;", db);
        cmd.Parameters.AddWithValue("@cutoff", cutoff);
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add(ReadSub(r));
        return list;
    }

    // ---------- factures ----------

    public static List<Invoice> Invoices(string search = "", string status = "Tous", int? clientId = null,
        int? year = null, bool archived = false)
    {
        var list = new List<Invoice>();
        using var db = Db.Open();
        // The client name is taken from the clients table while that client exists. Once it is
        // deleted, or when no client id is set, the name copied into the invoice is used instead.
        // Archived and live invoices are listed separately, never together.
        string sql = """
            SELECT i.*, COALESCE(c.name, i.client_name) AS cname
                        FROM invoices i LEFT JOIN clients c ON c.id = i.client_id
                        WHERE i.archived = @arch
            """;
        // Only the archive flag, the client and the text search are applied in SQL. The year and
        // status filters run in memory below, after the lines are loaded.
        if (clientId.HasValue) sql += " AND i.client_id = @cid";
        if (!string.IsNullOrWhiteSpace(search))
            sql += " AND (i.number LIKE @q OR i.client_name LIKE @q OR i.reference LIKE @q)";
        sql += " ORDER BY i.date DESC, i.id DESC;";
        using var cmd = new SqliteCommand(sql, db);
        // archived is stored as 1 or 0, matching how FillInvoice writes it and how B reads it.
        cmd.Parameters.AddWithValue("@arch", archived ? 1 : 0);
        if (clientId.HasValue) cmd.Parameters.AddWithValue("@cid", clientId.Value);
        if (!string.IsNullOrWhiteSpace(search)) cmd.Parameters.AddWithValue("@q", "%" + search.Trim() + "%");
        // The reader is disposed before the lines are loaded. Its using statement ends the moment
        // the loop finishes, so the line queries run on the same connection with no reader still
        // open on it.
        using (var r = cmd.ExecuteReader())
            while (r.Read()) list.Add(ReadInvoice(r));
        // Each invoice costs one more query for its lines, and they are attached to every invoice
        // before any filtering.
        foreach (var f in list) f.Lines = InvoiceLines(db, f.Id);
        // filtre par année d'émission
        if (year.HasValue)
            list = list.Where(f => f.Date.Year == year.Value).ToList();
        // Status filtering: "En retard" keeps only overdue invoices whatever their stored status.
        // "Émise" keeps issued invoices that are not overdue. Any other non-blank value other than
        // "Tous" is an exact match, and "Tous" or blank keeps everything.
        if (status == "En retard")
            list = list.Where(f => f.Overdue).ToList();
        else if (status != "Tous" && !string.IsNullOrWhiteSpace(status))
            list = list.Where(f => f.Status == status && (status != "Émise" || !f.Overdue)).ToList();
        return list;
    }

    public static Invoice? GetInvoice(int id)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("SELECT i.*, COALESCE(c.name, i.client_name) AS cname\n                  FROM invoices i LEFT JOIN clients c ON c.id = i.client_id WHERE i.id = @i;", db);
        cmd.Parameters.AddWithValue("@i", id);
        Invoice? f = null;
        using (var r = cmd.ExecuteReader())
            if (r.Read()) f = ReadInvoice(r);
        // Lines are loaded only when the invoice exists. A missing id returns null without
        // querying the lines.
        if (f != null) f.Lines = InvoiceLines(db, f.Id);
        return f;
    }

    private static List<InvoiceLine> InvoiceLines(SqliteConnection db, int invoiceId)
    {
        var list = new List<InvoiceLine>();
        // Lines come back in the order of their stored position, with id breaking ties.
        // SaveInvoice writes positions 0, 1, 2 and so on in list order, so this restores the order
        // the lines were saved in.
        using var cmd = new SqliteCommand("SELECT * FROM invoice_lines WHERE invoice_id = @i ORDER BY position, id;", db);
        cmd.Parameters.AddWithValue("@i", invoiceId);
        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            list.Add(new InvoiceLine
            {
                Id = I(r, "id"), InvoiceId = I(r, "invoice_id"), Label = S(r, "label"),
                Quantity = r.GetDouble(r.GetOrdinal("quantity")),
                UnitPrice = Convert.ToDecimal(r.GetDouble(r.GetOrdinal("unit_price"))),
                Position = I(r, "position")
            });
        }
        return list;
    }

    /// <summary>
    /// The client is read from the cname alias of the join, not from client_name. Optional links
    /// (client, opportunity, subscription) become null when the column is NULL, and the paid date
    /// goes through Dn.
    /// </summary>
    private static Invoice ReadInvoice(System.Data.IDataRecord r) => new()
    {
        Id = I(r, "id"), Number = S(r, "number"),
        ClientId = r.IsDBNull(r.GetOrdinal("client_id")) ? null : I(r, "client_id"),
        ClientName = S(r, "cname"), ClientAddress = S(r, "client_address"), ClientVat = S(r, "client_vat"),
        Date = D(r, "date"), DueDate = D(r, "due_date"), Status = S(r, "status"), PaidAt = Dn(r, "paid_at"),
        PaymentMethod = S(r, "payment_method"), Reference = S(r, "reference"), Notes = S(r, "notes"),
        Currency = S(r, "currency"), VatRate = r.GetDouble(r.GetOrdinal("vat_rate")),
        Archived = B(r, "archived"),
        OpportunityId = r.IsDBNull(r.GetOrdinal("opportunity_id")) ? null : I(r, "opportunity_id"),
        SubscriptionId = r.IsDBNull(r.GetOrdinal("subscription_id")) ? null : I(r, "subscription_id"),
        CreatedAt = D(r, "created_at"), UpdatedAt = D(r, "updated_at"),
    };

    /// <summary>
    /// Saves the header row, logs, then replaces every line. The Number is logged when it is set,
    /// and "brouillon" when it is still empty.
    /// </summary>
    public static void SaveInvoice(Invoice f)
    {
        using var db = Db.Open();
        var now = DateTime.Now;
        // Id 0 means insert. created_at and updated_at then get the same timestamp, and the new id
        // is written back into the invoice before its lines are stored, because the lines need it.
        if (f.Id == 0)
        {
            using var cmd = new SqliteCommand("""
                INSERT INTO invoices
                    (number, client_id, client_name, client_address, client_vat, date, due_date,
                     status, paid_at, payment_method, reference, notes, currency, vat_rate,
                     archived, opportunity_id, subscription_id, created_at, updated_at)
                    VALUES (@n, @ci, @cn, @ca, @cv, @d, @dd, @st, @pa, @pm, @rf, @no, @cu, @vr,
                            @ar, @oi, @si, @c, @u);
                """, db);
            FillInvoice(cmd, f);
            cmd.Parameters.AddWithValue("@c", now);
            cmd.Parameters.AddWithValue("@u", now);
            cmd.ExecuteNonQuery();
            // Must be read before Log and before any line INSERT, since both would change
            // last_insert_rowid on this connection.
            f.Id = LastId(db);
            // An unnumbered invoice is logged as "brouillon". Once EmitInvoice has set a number,
            // later saves log that number.
            Log(db, "facture", f.Id, "création", f.Number.Length > 0 ? f.Number : "brouillon");
        }
        else
        {
            using var cmd = new SqliteCommand("""
                UPDATE invoices SET
                    number=@n, client_id=@ci, client_name=@cn, client_address=@ca, client_vat=@cv,
                    date=@d, due_date=@dd, status=@st, paid_at=@pa, payment_method=@pm,
                    reference=@rf, notes=@no, currency=@cu, vat_rate=@vr, archived=@ar,
                    opportunity_id=@oi, subscription_id=@si, updated_at=@u WHERE id=@id;
                """, db);
            FillInvoice(cmd, f);
            cmd.Parameters.AddWithValue("@u", now);
            cmd.Parameters.AddWithValue("@id", f.Id);
            cmd.ExecuteNonQuery();
            Log(db, "facture", f.Id, "modification", f.Number.Length > 0 ? f.Number : "brouillon");
        }
        // les lignes : on remplace tout
        using (var del = new SqliteCommand("DELETE FROM invoice_lines WHERE invoice_id = @i;", db))
        {
            del.Parameters.AddWithValue("@i", f.Id);
            del.ExecuteNonQuery();
        }
        // Old lines were deleted just above, so every save rebuilds them from f.Lines. The line
        // ids therefore change on each save, and positions restart at 0 in the current list order.
        int pos = 0;
        // Lines with a blank label are dropped and do not use up a position. Three lines with the
        // middle one blank end up stored at positions 0 and 1.
        foreach (var l in f.Lines.Where(x => !string.IsNullOrWhiteSpace(x.Label)))
        {
            using var cmd = new SqliteCommand("""
                INSERT INTO invoice_lines
                    (invoice_id, label, quantity, unit_price, position)
                    VALUES (@i, @l, @q, @p, @o);
                """, db);
            cmd.Parameters.AddWithValue("@i", f.Id);
            cmd.Parameters.AddWithValue("@l", l.Label.Trim());
            cmd.Parameters.AddWithValue("@q", l.Quantity);
            // Decimal prices are stored as REAL through a double cast, and InvoiceLines converts
            // them back to decimal on read.
            cmd.Parameters.AddWithValue("@p", (double)l.UnitPrice);
            cmd.Parameters.AddWithValue("@o", pos++);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Binds the seventeen columns shared by the INSERT and UPDATE of SaveInvoice. The optional
    /// links and the paid date go through V, so null is stored as SQL NULL.
    /// </summary>
    private static void FillInvoice(SqliteCommand cmd, Invoice f)
    {
        cmd.Parameters.AddWithValue("@n", f.Number);
        cmd.Parameters.AddWithValue("@ci", V(f.ClientId));
        cmd.Parameters.AddWithValue("@cn", f.ClientName);
        cmd.Parameters.AddWithValue("@ca", f.ClientAddress);
        cmd.Parameters.AddWithValue("@cv", f.ClientVat);
        cmd.Parameters.AddWithValue("@d", f.Date);
        cmd.Parameters.AddWithValue("@dd", f.DueDate);
        cmd.Parameters.AddWithValue("@st", f.Status);
        cmd.Parameters.AddWithValue("@pa", V(f.PaidAt));
        cmd.Parameters.AddWithValue("@pm", f.PaymentMethod);
        cmd.Parameters.AddWithValue("@rf", f.Reference);
        cmd.Parameters.AddWithValue("@no", f.Notes);
        cmd.Parameters.AddWithValue("@cu", f.Currency);
        cmd.Parameters.AddWithValue("@vr", f.VatRate);
        cmd.Parameters.AddWithValue("@ar", f.Archived ? 1 : 0);
        cmd.Parameters.AddWithValue("@oi", V(f.OpportunityId));
        cmd.Parameters.AddWithValue("@si", V(f.SubscriptionId));
    }

    /// <summary>
    /// Logs only when a row was actually deleted. Its lines are not removed here.
    /// </summary>
    public static void DeleteInvoice(int id, string number)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("DELETE FROM invoices WHERE id = @i;", db);
        cmd.Parameters.AddWithValue("@i", id);
        // The caller supplies the number, because the row no longer exists when the log entry is
        // written.
        if (cmd.ExecuteNonQuery() > 0) Log(db, "facture", id, "suppression", number);
    }

    /// <summary>Émet la facture : lui attribue un numéro à partir du compteur et passe en
    /// « Émise ».</summary>
    public static string EmitInvoice(Invoice f)
    {
        // The company row supplies the invoice counter through NextInvoiceNumber. The counter is
        // read fresh on each call.
        var c = GetCompany();
        // A number is assigned only once. Emitting an invoice that already has one keeps it and
        // leaves the counter alone, so re-emitting never uses up a number.
        if (f.Number.Length == 0)
        {
            f.Number = c.NextInvoiceNumber;
            c.NextNumber += 1;
            // The advanced counter is saved before the invoice itself. Each call advances it by
            // one, so the next call receives the next value.
            SaveCompany(c);
        }
        f.Status = "Émise";
        // Saving with status "Émise" also rewrites the lines and logs the number.
        SaveInvoice(f);
        return f.Number;
    }

    // ---------- notes (journal sur fiche client) ----------

    public static List<Note> NotesFor(int clientId)
    {
        var list = new List<Note>();
        using var db = Db.Open();
        // Newest notes first. Notes have no update path, only add and delete.
        using var cmd = new SqliteCommand("SELECT * FROM notes WHERE client_id = @c ORDER BY created_at DESC;", db);
        cmd.Parameters.AddWithValue("@c", clientId);
        using var r = cmd.ExecuteReader();
        while (r.Read())
            list.Add(new Note { Id = I(r, "id"), ClientId = I(r, "client_id"), Content = S(r, "content"), CreatedAt = D(r, "created_at") });
        return list;
    }

    public static void AddNote(int clientId, string content)
    {
        using var db = Db.Open();
        using (var cmd = new SqliteCommand("INSERT INTO notes (client_id, content, created_at) VALUES (@c, @t, @d);", db))
        {
            cmd.Parameters.AddWithValue("@c", clientId);
            cmd.Parameters.AddWithValue("@t", content);
            cmd.Parameters.AddWithValue("@d", DateTime.Now);
            cmd.ExecuteNonQuery();
        }
        // The id of the note just inserted is read on the same connection before Log, which is the
        // only place it is used here.
        int id = LastId(db);
        // The log keeps a short preview: content longer than 60 characters is cut to its first 60
        // plus "…". For example, a 100-character note logs 60 characters and the ellipsis.
        Log(db, "note", id, "création", content.Length > 60 ? content[..60] + "…" : content);
    }

    public static void DeleteNote(int id)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("DELETE FROM notes WHERE id = @i;", db);
        cmd.Parameters.AddWithValue("@i", id);
        cmd.ExecuteNonQuery();
        // Logs with an empty detail, since no note text is passed in, and logs even when no row
        // matched.
        Log(db, "note", id, "suppression", "");
    }

    // ---------- opportunités ----------

    public static List<Opportunity> Opportunities(string? stage = null, int? clientId = null)
    {
        var list = new List<Opportunity>();
        using var db = Db.Open();
        // Starts from OppSelect, so opportunities whose client row no longer exists are left out
        // by its inner join.
        string sql = OppSelect;
        var filters = new List<string>();
        // A null stage means any stage, and an empty string would match only opportunities whose
        // stage is empty. Filters are joined with AND.
        if (stage != null) filters.Add("o.stage = @s");
        if (clientId.HasValue) filters.Add("o.client_id = @c");
        if (filters.Count > 0) sql += " WHERE " + string.Join(" AND ", filters);
        // The most recently changed opportunities come first. SetStage touches updated_at, so
        // moving a card on the board brings it to the top.
        sql += " ORDER BY o.updated_at DESC;";
        using var cmd = new SqliteCommand(sql, db);
        if (stage != null) cmd.Parameters.AddWithValue("@s", stage);
        if (clientId.HasValue) cmd.Parameters.AddWithValue("@c", clientId.Value);
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add(ReadOpp(r));
        return list;
    }

    public static Opportunity? GetOpportunity(int id)
    {
        using var db = Db.Open();
        // Same joins and product_name construction as OppSelect, filtered by id. Returns null when
        // nothing matches, including when the client row is missing.
        using var cmd = new SqliteCommand("SELECT o.*, c.name AS client_name,\n            COALESCE(p.name,'') || CASE WHEN p.id IS NULL THEN '' ELSE ' — ' || p.kind END AS product_name\n            FROM opportunities o\n            JOIN clients c ON c.id = o.client_id\n            LEFT JOIN products p ON p.id = o.product_id WHERE o.id = @i;", db);
        cmd.Parameters.AddWithValue("@i", id);
        using var r = cmd.ExecuteReader();
        return r.Read() ? ReadOpp(r) : null;
    }

    /// <summary>
    /// True when at least one invoice is linked to this opportunity, whether archived or not.
    /// </summary>
    public static bool InvoiceExistsForOpportunity(int oppId)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("SELECT COUNT(*) FROM invoices WHERE opportunity_id = @o;", db);
        cmd.Parameters.AddWithValue("@o", oppId);
        return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
    }

    /// <summary>
    /// Maps the opportunity columns plus the client_name and product_name aliases of OppSelect.
    /// Only rows read through that join, or the same query with a WHERE, can be mapped here.
    /// </summary>
    private static Opportunity ReadOpp(System.Data.IDataRecord r) => new()
    {
        Id = I(r, "id"), ClientId = I(r, "client_id"), ProductId = In(r, "product_id"),
        Title = S(r, "title"), Stage = S(r, "stage"), Amount = M(r, "amount"),
        Probability = I(r, "probability"), CloseDate = Dn(r, "close_date"),
        Notes = S(r, "notes"), Info = S(r, "info"), CreatedAt = D(r, "created_at"), UpdatedAt = D(r, "updated_at"),
        ClientName = S(r, "client_name"), ProductName = S(r, "product_name")
    };

    /// <summary>
    /// Same insert-or-update pattern as SaveClient. On insert both timestamps get the same now and
    /// the new id is written back; on update only updated_at changes.
    /// </summary>
    public static void SaveOpportunity(Opportunity o)
    {
        using var db = Db.Open();
        var now = DateTime.Now;
        if (o.Id == 0)
        {
            using var cmd = new SqliteCommand("""
                INSERT INTO opportunities
                    (client_id, product_id, title, stage, amount, probability, close_date, notes, info, created_at, updated_at)
                    VALUES (@c, @p, @t, @s, @a, @pr, @d, @n, @in, @cr, @u);
                """, db);
            FillOpp(cmd, o);
            cmd.Parameters.AddWithValue("@cr", now);
            cmd.Parameters.AddWithValue("@u", now);
            cmd.ExecuteNonQuery();
            o.Id = LastId(db);
            Log(db, "opportunité", o.Id, "création", o.Title);
        }
        else
        {
            using var cmd = new SqliteCommand("""
                UPDATE opportunities SET client_id=@c, product_id=@p, title=@t,
                    stage=@s, amount=@a, probability=@pr, close_date=@d, notes=@n, info=@in, updated_at=@u WHERE id=@i;
                """, db);
            FillOpp(cmd, o);
            cmd.Parameters.AddWithValue("@u", now);
            cmd.Parameters.AddWithValue("@i", o.Id);
            cmd.ExecuteNonQuery();
            Log(db, "opportunité", o.Id, "modification", o.Title);
        }
    }

    /// <summary>
    /// The product and close date are optional and go through V. The amount is cast to double,
    /// matching how M reads it back.
    /// </summary>
    private static void FillOpp(SqliteCommand cmd, Opportunity o)
    {
        cmd.Parameters.AddWithValue("@c", o.ClientId);
        cmd.Parameters.AddWithValue("@p", V(o.ProductId));
        cmd.Parameters.AddWithValue("@t", o.Title);
        cmd.Parameters.AddWithValue("@s", o.Stage);
        // Decimal amounts are stored as REAL, so values beyond double precision are rounded when
        // saved.
        cmd.Parameters.AddWithValue("@a", (double)o.Amount);
        cmd.Parameters.AddWithValue("@pr", o.Probability);
        cmd.Parameters.AddWithValue("@d", V(o.CloseDate));
        cmd.Parameters.AddWithValue("@n", o.Notes);
        cmd.Parameters.AddWithValue("@in", o.Info);
    }

    /// <summary>Changement d'étape depuis le pipeline kanban (action fréquente).</summary>
    public static void SetStage(int oppId, string stage, string title)
    {
        using var db = Db.Open();
        // Changes only the stage and updated_at, leaving every other field as stored. The Kpis
        // queries date wins by this updated_at, so moving a card to 'Gagné' counts it in the
        // current month.
        using var cmd = new SqliteCommand("UPDATE opportunities SET stage=@s, updated_at=@u WHERE id=@i;", db);
        cmd.Parameters.AddWithValue("@s", stage);
        cmd.Parameters.AddWithValue("@u", DateTime.Now);
        cmd.Parameters.AddWithValue("@i", oppId);
        cmd.ExecuteNonQuery();
        // The caller passes the title for the log text, which reads as the title, an arrow and the
        // new stage.
        Log(db, "opportunité", oppId, "changement d'étape", title + " → " + stage);
    }

    /// <summary>
    /// Deletes the opportunity row only and logs the supplied title, even when no row matched.
    /// </summary>
    public static void DeleteOpportunity(int id, string title)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("DELETE FROM opportunities WHERE id = @i;", db);
        cmd.Parameters.AddWithValue("@i", id);
        cmd.ExecuteNonQuery();
        Log(db, "opportunité", id, "suppression", title);
    }

    // ---------- produits ----------

    public static List<Product> Products()
    {
        var list = new List<Product>();
        using var db = Db.Open();
        // Sorted by name and then kind, so products that share a name are grouped together.
        using var cmd = new SqliteCommand("SELECT * FROM products ORDER BY name, kind;", db);
        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            list.Add(new Product
            {
                Id = I(r, "id"), Code = S(r, "code"), Name = S(r, "name"), Kind = S(r, "kind"),
                Price = M(r, "price"), Info = S(r, "info")
            });
        }
        return list;
    }

    /// <summary>
    /// Insert or update by Id as elsewhere. The log detail is taken from p.Display rather than the
    /// raw name.
    /// </summary>
    public static void SaveProduct(Product p)
    {
        using var db = Db.Open();
        if (p.Id == 0)
        {
            using var cmd = new SqliteCommand("""
                INSERT INTO products (code, name, kind, price, info)
                    VALUES (@c, @n, @k, @p, @in);
                """, db);
            cmd.Parameters.AddWithValue("@c", p.Code);
            cmd.Parameters.AddWithValue("@n", p.Name);
            cmd.Parameters.AddWithValue("@k", p.Kind);
            cmd.Parameters.AddWithValue("@p", (double)p.Price);
            cmd.Parameters.AddWithValue("@in", p.Info);
            cmd.ExecuteNonQuery();
            p.Id = LastId(db);
            Log(db, "produit", p.Id, "création", p.Display);
        }
        else
        {
            using var cmd = new SqliteCommand("""
                UPDATE products SET code=@c, name=@n, kind=@k, price=@p, info=@in WHERE id=@i;
                """, db);
            cmd.Parameters.AddWithValue("@c", p.Code);
            cmd.Parameters.AddWithValue("@n", p.Name);
            cmd.Parameters.AddWithValue("@k", p.Kind);
            cmd.Parameters.AddWithValue("@p", (double)p.Price);
            cmd.Parameters.AddWithValue("@in", p.Info);
            cmd.Parameters.AddWithValue("@i", p.Id);
            cmd.ExecuteNonQuery();
            Log(db, "produit", p.Id, "modification", p.Display);
        }
    }

    /// <summary>
    /// Logs the supplied name after the delete, whether or not a row matched.
    /// </summary>
    public static void DeleteProduct(int id, string name)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("DELETE FROM products WHERE id = @i;", db);
        cmd.Parameters.AddWithValue("@i", id);
        cmd.ExecuteNonQuery();
        Log(db, "produit", id, "suppression", name);
    }

    // ---------- types de produit ----------

    public static List<string> ProductKinds()
    {
        var list = new List<string>();
        using var db = Db.Open();
        // Returns only the labels, sorted. Kinds are referred to by label everywhere
        // (products.kind stores the text), not by id.
        using var cmd = new SqliteCommand("SELECT label FROM product_kinds ORDER BY label;", db);
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add(r.GetString(0));
        return list;
    }

    public static void AddProductKind(string label)
    {
        using var db = Db.Open();
        // INSERT OR IGNORE means a row SQLite refuses, such as one that breaks a constraint on
        // label, is skipped silently instead of throwing. The label is trimmed before it is
        // stored.
        using var cmd = new SqliteCommand("INSERT OR IGNORE INTO product_kinds (label) VALUES (@l);", db);
        cmd.Parameters.AddWithValue("@l", label.Trim());
        // A skipped insert reports 0 rows, so only a real addition is logged. The entity id is 0
        // because kinds are keyed by label, not by a row id used here.
        if (cmd.ExecuteNonQuery() > 0)
            Log(db, "type de produit", 0, "création", label.Trim());
    }

    /// <summary>
    /// Counts products whose kind text equals the label exactly, for example to warn before
    /// DeleteProductKind. That deletion does not check this count itself.
    /// </summary>
    public static int ProductsUsingKind(string label)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("SELECT COUNT(*) FROM products WHERE kind = @l;", db);
        cmd.Parameters.AddWithValue("@l", label);
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    /// <summary>
    /// Logs only when a row with that exact label was removed. Products still using the label keep
    /// it as their kind text.
    /// </summary>
    public static void DeleteProductKind(string label)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("DELETE FROM product_kinds WHERE label = @l;", db);
        cmd.Parameters.AddWithValue("@l", label);
        if (cmd.ExecuteNonQuery() > 0)
            Log(db, "type de produit", 0, "suppression", label);
    }

    /// <summary>
    /// Every product code in code order. Duplicates and empty codes are returned as stored.
    /// </summary>
    public static List<string> ProductCodes()
    {
        var list = new List<string>();
        using var db = Db.Open();
        using var cmd = new SqliteCommand("SELECT code FROM products ORDER BY code;", db);
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add(r.GetString(0));
        return list;
    }

    // ---------- devis ----------

    public static List<Quote> Quotes(string search = "", string status = "Tous", int? clientId = null,
        int? year = null, bool archived = false)
    {
        var list = new List<Quote>();
        using var db = Db.Open();
        // Same scheme as Invoices: the live client name when the client still exists, otherwise
        // the stored one. Archived and live quotes are listed separately.
        string sql = """
            SELECT q.*, COALESCE(c.name, q.client_name) AS cname
                        FROM quotes q LEFT JOIN clients c ON c.id = q.client_id
                        WHERE q.archived = @arch
            """;
        if (clientId.HasValue) sql += " AND q.client_id = @cid";
        if (!string.IsNullOrWhiteSpace(search))
            sql += " AND (q.number LIKE @q OR q.client_name LIKE @q OR q.reference LIKE @q)";
        sql += " ORDER BY q.date DESC, q.id DESC;";
        using var cmd = new SqliteCommand(sql, db);
        cmd.Parameters.AddWithValue("@arch", archived ? 1 : 0);
        if (clientId.HasValue) cmd.Parameters.AddWithValue("@cid", clientId.Value);
        if (!string.IsNullOrWhiteSpace(search)) cmd.Parameters.AddWithValue("@q", "%" + search.Trim() + "%");
        using (var r = cmd.ExecuteReader())
            while (r.Read()) list.Add(ReadQuote(r));
        foreach (var q in list) q.Lines = QuoteLines(db, q.Id);
        if (year.HasValue)
            list = list.Where(q => q.Date.Year == year.Value).ToList();
        // Status filtering: "Expiré" keeps only expired quotes whatever their stored status.
        // "Envoyé" keeps sent quotes that are not expired. Any other non-blank value other than
        // "Tous" is an exact match, and "Tous" or blank keeps everything. The year filter runs
        // just before, in memory.
        if (status == "Expiré")
            list = list.Where(q => q.Expired).ToList();
        else if (status != "Tous" && !string.IsNullOrWhiteSpace(status))
            list = list.Where(q => q.Status == status && (status != "Envoyé" || !q.Expired)).ToList();
        return list;
    }

    /// <summary>
    /// Returns null for an unknown id, otherwise the quote with its lines loaded on the same
    /// connection after the reader is disposed.
    /// </summary>
    public static Quote? GetQuote(int id)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("SELECT q.*, COALESCE(c.name, q.client_name) AS cname\n                  FROM quotes q LEFT JOIN clients c ON c.id = q.client_id WHERE q.id = @i;", db);
        cmd.Parameters.AddWithValue("@i", id);
        Quote? q = null;
        using (var r = cmd.ExecuteReader())
            if (r.Read()) q = ReadQuote(r);
        if (q != null) q.Lines = QuoteLines(db, q.Id);
        return q;
    }

    /// <summary>
    /// Same layout as InvoiceLines: lines in stored position order, ties broken by id, with prices
    /// converted from REAL to decimal.
    /// </summary>
    private static List<QuoteLine> QuoteLines(SqliteConnection db, int quoteId)
    {
        var list = new List<QuoteLine>();
        using var cmd = new SqliteCommand("SELECT * FROM quote_lines WHERE quote_id = @i ORDER BY position, id;", db);
        cmd.Parameters.AddWithValue("@i", quoteId);
        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            list.Add(new QuoteLine
            {
                Id = I(r, "id"), QuoteId = I(r, "quote_id"), Label = S(r, "label"),
                Quantity = r.GetDouble(r.GetOrdinal("quantity")),
                UnitPrice = Convert.ToDecimal(r.GetDouble(r.GetOrdinal("unit_price"))),
                Position = I(r, "position")
            });
        }
        return list;
    }

    /// <summary>
    /// Maps the quote columns, taking the client name from the cname alias. Optional links and the
    /// decision date become null when the column is NULL.
    /// </summary>
    private static Quote ReadQuote(System.Data.IDataRecord r) => new()
    {
        Id = I(r, "id"), Number = S(r, "number"),
        ClientId = r.IsDBNull(r.GetOrdinal("client_id")) ? null : I(r, "client_id"),
        ClientName = S(r, "cname"), ClientAddress = S(r, "client_address"), ClientVat = S(r, "client_vat"),
        Profile = S(r, "profile"),
        Date = D(r, "date"), ValidUntil = D(r, "valid_until"), Status = S(r, "status"),
        DecidedAt = Dn(r, "decided_at"),
        Reference = S(r, "reference"), Notes = S(r, "notes"),
        Currency = S(r, "currency"), VatRate = r.GetDouble(r.GetOrdinal("vat_rate")),
        Archived = B(r, "archived"),
        OpportunityId = r.IsDBNull(r.GetOrdinal("opportunity_id")) ? null : I(r, "opportunity_id"),
        InvoiceId = r.IsDBNull(r.GetOrdinal("invoice_id")) ? null : I(r, "invoice_id"),
        CreatedAt = D(r, "created_at"), UpdatedAt = D(r, "updated_at"),
    };

    /// <summary>
    /// Mirrors SaveInvoice: insert or update the header, log, then delete every line and reinsert
    /// the non-blank ones with positions 0, 1, 2 and so on.
    /// </summary>
    public static void SaveQuote(Quote q)
    {
        using var db = Db.Open();
        var now = DateTime.Now;
        if (q.Id == 0)
        {
            using var cmd = new SqliteCommand("""
                INSERT INTO quotes
                    (number, client_id, client_name, client_address, client_vat, profile, date,
                     valid_until, status, decided_at, reference, notes, currency, vat_rate,
                     archived, opportunity_id, invoice_id, created_at, updated_at)
                    VALUES (@n, @ci, @cn, @ca, @cv, @pr, @d, @vu, @st, @da, @rf, @no, @cu, @vr,
                            @ar, @oi, @ii, @c, @u);
                """, db);
            FillQuote(cmd, q);
            cmd.Parameters.AddWithValue("@c", now);
            cmd.Parameters.AddWithValue("@u", now);
            cmd.ExecuteNonQuery();
            q.Id = LastId(db);
            Log(db, "devis", q.Id, "création", q.Number.Length > 0 ? q.Number : "brouillon");
        }
        else
        {
            using var cmd = new SqliteCommand("""
                UPDATE quotes SET
                    number=@n, client_id=@ci, client_name=@cn, client_address=@ca, client_vat=@cv,
                    profile=@pr, date=@d, valid_until=@vu, status=@st, decided_at=@da,
                    reference=@rf, notes=@no, currency=@cu, vat_rate=@vr, archived=@ar,
                    opportunity_id=@oi, invoice_id=@ii, updated_at=@u WHERE id=@id;
                """, db);
            FillQuote(cmd, q);
            cmd.Parameters.AddWithValue("@u", now);
            cmd.Parameters.AddWithValue("@id", q.Id);
            cmd.ExecuteNonQuery();
            Log(db, "devis", q.Id, "modification", q.Number.Length > 0 ? q.Number : "brouillon");
        }
        // Runs on both branches after q.Id is known, so a new quote's lines are stored under its
        // fresh id.
        using (var del = new SqliteCommand("DELETE FROM quote_lines WHERE quote_id = @i;", db))
        {
            del.Parameters.AddWithValue("@i", q.Id);
            del.ExecuteNonQuery();
        }
        int pos = 0;
        // Blank-label lines are skipped and do not use up a position, and labels are trimmed
        // before they are stored.
        foreach (var l in q.Lines.Where(x => !string.IsNullOrWhiteSpace(x.Label)))
        {
            using var cmd = new SqliteCommand("""
                INSERT INTO quote_lines
                    (quote_id, label, quantity, unit_price, position)
                    VALUES (@i, @l, @q, @p, @o);
                """, db);
            cmd.Parameters.AddWithValue("@i", q.Id);
            cmd.Parameters.AddWithValue("@l", l.Label.Trim());
            cmd.Parameters.AddWithValue("@q", l.Quantity);
            cmd.Parameters.AddWithValue("@p", (double)l.UnitPrice);
            cmd.Parameters.AddWithValue("@o", pos++);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Binds the seventeen columns shared by the INSERT and UPDATE of SaveQuote. The optional links
    /// and the decision date go through V.
    /// </summary>
    private static void FillQuote(SqliteCommand cmd, Quote q)
    {
        cmd.Parameters.AddWithValue("@n", q.Number);
        cmd.Parameters.AddWithValue("@ci", V(q.ClientId));
        cmd.Parameters.AddWithValue("@cn", q.ClientName);
        cmd.Parameters.AddWithValue("@ca", q.ClientAddress);
        cmd.Parameters.AddWithValue("@cv", q.ClientVat);
        cmd.Parameters.AddWithValue("@pr", q.Profile);
        cmd.Parameters.AddWithValue("@d", q.Date);
        cmd.Parameters.AddWithValue("@vu", q.ValidUntil);
        cmd.Parameters.AddWithValue("@st", q.Status);
        cmd.Parameters.AddWithValue("@da", V(q.DecidedAt));
        cmd.Parameters.AddWithValue("@rf", q.Reference);
        cmd.Parameters.AddWithValue("@no", q.Notes);
        cmd.Parameters.AddWithValue("@cu", q.Currency);
        cmd.Parameters.AddWithValue("@vr", q.VatRate);
        cmd.Parameters.AddWithValue("@ar", q.Archived ? 1 : 0);
        cmd.Parameters.AddWithValue("@oi", V(q.OpportunityId));
        cmd.Parameters.AddWithValue("@ii", V(q.InvoiceId));
    }

    /// <summary>
    /// Logs only when a row was actually deleted. The quote's lines are not removed here.
    /// </summary>
    public static void DeleteQuote(int id, string number)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("DELETE FROM quotes WHERE id = @i;", db);
        cmd.Parameters.AddWithValue("@i", id);
        if (cmd.ExecuteNonQuery() > 0) Log(db, "devis", id, "suppression", number);
    }

    /// <summary>Émet le devis : numéro + passage en « Envoyé ».</summary>
    public static string EmitQuote(Quote q)
    {
        // The quote counter is kept separately from the invoice counter in the same company row
        // and is read fresh on each call.
        var c = GetCompany();
        // Numbers a quote only once: re-emitting a quote that already has a number keeps it and
        // does not advance NextQuoteNo. The counter is saved before the quote is saved as
        // "Envoyé".
        if (q.Number.Length == 0)
        {
            q.Number = c.NextQuoteNumber;
            c.NextQuoteNo += 1;
            SaveCompany(c);
        }
        q.Status = "Envoyé";
        SaveQuote(q);
        return q.Number;
    }

    /// <summary>Transforme un devis en facture : crée le brouillon, lie les deux, retourne la facture.</summary>
    public static Invoice ConvertQuoteToInvoice(Quote q)
    {
        // The company row is read only for its payment term, which sets the due date of the new
        // invoice.
        var c = GetCompany();
        // The invoice copies the client details, notes, currency, VAT rate, opportunity link and
        // every line of the quote, blank ones included (SaveInvoice drops them). The due date is
        // today plus the payment term, with 30 days when that term is 0 or negative. For example,
        // PaymentDays 45 gives today plus 45 and 0 gives today plus 30. The reference becomes
        // "Devis" followed by the number once the quote is numbered.
        var invoice = new Invoice
        {
            ClientId = q.ClientId, ClientName = q.ClientName, ClientAddress = q.ClientAddress,
            ClientVat = q.ClientVat, Date = DateTime.Today, DueDate = DateTime.Today.AddDays(c.PaymentDays <= 0 ? 30 : c.PaymentDays),
            Status = "Brouillon",
            Reference = q.Number.Length > 0 ? "Devis " + q.Number : q.Reference,
            Notes = q.Notes, Currency = q.Currency, VatRate = q.VatRate,
            OpportunityId = q.OpportunityId,
            Lines = q.Lines.Select(l => new InvoiceLine { Label = l.Label, Quantity = l.Quantity, UnitPrice = l.UnitPrice, Position = l.Position }).ToList()
        };
        // The invoice must be saved first so it has an id. It stays a draft with no number until
        // EmitInvoice is called on it.
        SaveInvoice(invoice);
        // The link is kept on the quote side only: q.InvoiceId points to the new invoice, and the
        // quote is saved again, which also rewrites its lines.
        q.InvoiceId = invoice.Id;
        SaveQuote(q);
        return invoice;
    }


    // ---------- sources gérées (API et RNE) ----------

    public static List<SourceDef> Sources(bool enabledOnly = false)
    {
        var list = new List<SourceDef>();
        using var db = Db.Open();
        string sql = "SELECT * FROM sources";
        // With enabledOnly set, only rows whose enabled flag is exactly 1 are kept.
        if (enabledOnly) sql += " WHERE enabled = 1";
        // is_custom sorts 0 before 1, so built-in sources come before ones entered by hand, then
        // by kind, zone and name.
        sql += " ORDER BY is_custom, kind, zone, name;";
        using var cmd = new SqliteCommand(sql, db);
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add(ReadSource(r));
        return list;
    }

    /// <summary>
    /// Maps every sources column. The path fields hold where the name, activity, city, id and
    /// website values sit in a source's results, read as plain text here.
    /// </summary>
    private static SourceDef ReadSource(System.Data.IDataRecord r) => new()
    {
        Id = I(r, "id"), Code = S(r, "code"), Name = S(r, "name"), Zone = S(r, "zone"),
        Kind = S(r, "kind"), Enabled = B(r, "enabled"), RequiresKey = B(r, "requires_key"),
        ApiKey = S(r, "api_key"), BaseUrl = S(r, "base_url"), DocUrl = S(r, "doc_url"),
        Notes = S(r, "notes"), Implemented = B(r, "implemented"),
        SupportsActivity = B(r, "supports_activity"),
        IsCustom = B(r, "is_custom"), AuthHeader = S(r, "auth_header"),
        ResultsPath = S(r, "results_path"), NamePath = S(r, "name_path"),
        ActivityPath = S(r, "activity_path"), CityPath = S(r, "city_path"),
        IdPath = S(r, "id_path"), WebsitePath = S(r, "website_path")
    };

    /// <summary>
    /// Insert or update by Id, with every column bound by FillSource. Only the insert branch writes
    /// a history entry.
    /// </summary>
    public static void SaveSource(SourceDef s)
    {
        using var db = Db.Open();
        if (s.Id == 0)
        {
            using var cmd = new SqliteCommand("""
                INSERT INTO sources
                    (code, name, zone, kind, enabled, requires_key, api_key, base_url, doc_url, notes,
                     implemented, supports_activity, is_custom, auth_header, results_path,
                     name_path, activity_path, city_path, id_path, website_path)
                    VALUES (@c, @n, @z, @k, @e, @rk, @ak, @b, @d, @o, @i, @sa, @ic, @ah, @rp,
                            @np, @ap, @cp, @ip, @wp);
                """, db);
            FillSource(cmd, s);
            cmd.ExecuteNonQuery();
            // The new id is read on this connection before the creation is logged.
            s.Id = LastId(db);
            Log(db, "source", s.Id, "création", s.Name);
        }
        else
        {
            using var cmd = new SqliteCommand("""
                UPDATE sources SET
                    code=@c, name=@n, zone=@z, kind=@k, enabled=@e, requires_key=@rk, api_key=@ak,
                    base_url=@b, doc_url=@d, notes=@o, implemented=@i, supports_activity=@sa,
                    is_custom=@ic, auth_header=@ah, results_path=@rp, name_path=@np,
                    activity_path=@ap, city_path=@cp, id_path=@ip, website_path=@wp
                    WHERE id=@id;
                """, db);
            FillSource(cmd, s);
            cmd.Parameters.AddWithValue("@id", s.Id);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Binds all twenty columns shared by the INSERT and UPDATE. The five flags are bound as 1 or 0
    /// to match how B reads them.
    /// </summary>
    private static void FillSource(SqliteCommand cmd, SourceDef s)
    {
        cmd.Parameters.AddWithValue("@c", s.Code);
        cmd.Parameters.AddWithValue("@n", s.Name);
        cmd.Parameters.AddWithValue("@z", s.Zone);
        cmd.Parameters.AddWithValue("@k", s.Kind);
        cmd.Parameters.AddWithValue("@e", s.Enabled ? 1 : 0);
        cmd.Parameters.AddWithValue("@rk", s.RequiresKey ? 1 : 0);
        cmd.Parameters.AddWithValue("@ak", s.ApiKey);
        cmd.Parameters.AddWithValue("@b", s.BaseUrl);
        cmd.Parameters.AddWithValue("@d", s.DocUrl);
        cmd.Parameters.AddWithValue("@o", s.Notes);
        cmd.Parameters.AddWithValue("@i", s.Implemented ? 1 : 0);
        cmd.Parameters.AddWithValue("@sa", s.SupportsActivity ? 1 : 0);
        cmd.Parameters.AddWithValue("@ic", s.IsCustom ? 1 : 0);
        cmd.Parameters.AddWithValue("@ah", s.AuthHeader);
        cmd.Parameters.AddWithValue("@rp", s.ResultsPath);
        cmd.Parameters.AddWithValue("@np", s.NamePath);
        cmd.Parameters.AddWithValue("@ap", s.ActivityPath);
        cmd.Parameters.AddWithValue("@cp", s.CityPath);
        cmd.Parameters.AddWithValue("@ip", s.IdPath);
        cmd.Parameters.AddWithValue("@wp", s.WebsitePath);
    }

    /// <summary>Supprime une source saisie à la main (les sources intégrées ne se suppriment pas).</summary>
    public static void DeleteSource(int id, string name)
    {
        using var db = Db.Open();
        // The is_custom = 1 condition makes this a no-op for built-in sources. The affected-row
        // count then stays 0 and nothing is logged.
        using var cmd = new SqliteCommand("DELETE FROM sources WHERE id = @i AND is_custom = 1;", db);
        cmd.Parameters.AddWithValue("@i", id);
        if (cmd.ExecuteNonQuery() > 0) Log(db, "source", id, "suppression", name);
    }


    // ---------- abonnements ----------

    public static List<Subscription> Subscriptions(int? clientId = null)
    {
        var list = new List<Subscription>();
        using var db = Db.Open();
        string sql = SubSelect;
        // Optional client filter appended to SubSelect. Without it, every subscription whose
        // client row exists is returned.
        if (clientId.HasValue) sql += " WHERE s.client_id = @c";
        // Sorted by end date, so the subscriptions ending soonest come first.
        sql += " ORDER BY s.end_date;";
        using var cmd = new SqliteCommand(sql, db);
        if (clientId.HasValue) cmd.Parameters.AddWithValue("@c", clientId.Value);
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add(ReadSub(r));
        return list;
    }

    /// <summary>
    /// Maps the subscription columns plus the client_name and product_name aliases from SubSelect.
    /// ExpiringSubscriptions builds the same aliases so it can use this too.
    /// </summary>
    private static Subscription ReadSub(System.Data.IDataRecord r) => new()
    {
        Id = I(r, "id"), ClientId = I(r, "client_id"), ProductId = In(r, "product_id"),
        StartDate = D(r, "start_date"), EndDate = D(r, "end_date"), Amount = M(r, "amount"),
        AutoRenew = B(r, "auto_renew"), Status = S(r, "status"), Info = S(r, "info"),
        ClientName = S(r, "client_name"), ProductName = S(r, "product_name")
    };

    /// <summary>
    /// Insert or update by Id. The log detail is ClientName and ProductName joined by a space,
    /// taken from the object, which may be empty if the caller did not fill them.
    /// </summary>
    public static void SaveSubscription(Subscription s)
    {
        using var db = Db.Open();
        if (s.Id == 0)
        {
            using var cmd = new SqliteCommand("""
                INSERT INTO subscriptions
                    (client_id, product_id, start_date, end_date, amount, auto_renew, status, info)
                    VALUES (@c, @p, @sd, @ed, @a, @r, @st, @in);
                """, db);
            FillSub(cmd, s);
            cmd.ExecuteNonQuery();
            s.Id = LastId(db);
            // Id assigned from last_insert_rowid on this connection before the history INSERT.
            Log(db, "abonnement", s.Id, "création", s.ClientName + " " + s.ProductName);
        }
        else
        {
            using var cmd = new SqliteCommand("""
                UPDATE subscriptions SET client_id=@c, product_id=@p,
                    start_date=@sd, end_date=@ed, amount=@a, auto_renew=@r, status=@st, info=@in WHERE id=@i;
                """, db);
            FillSub(cmd, s);
            cmd.Parameters.AddWithValue("@i", s.Id);
            cmd.ExecuteNonQuery();
            Log(db, "abonnement", s.Id, "modification", s.ClientName + " " + s.ProductName);
        }
    }

    /// <summary>
    /// Binds the eight subscription columns shared by the INSERT and UPDATE. The product is
    /// optional and goes through V.
    /// </summary>
    private static void FillSub(SqliteCommand cmd, Subscription s)
    {
        cmd.Parameters.AddWithValue("@c", s.ClientId);
        cmd.Parameters.AddWithValue("@p", V(s.ProductId));
        cmd.Parameters.AddWithValue("@sd", s.StartDate);
        cmd.Parameters.AddWithValue("@ed", s.EndDate);
        // The amount is stored as REAL and read back through M.
        cmd.Parameters.AddWithValue("@a", (double)s.Amount);
        // The bool is bound directly, which the Sqlite provider stores as an integer that B reads
        // as non-zero.
        cmd.Parameters.AddWithValue("@r", s.AutoRenew);
        cmd.Parameters.AddWithValue("@st", s.Status);
        cmd.Parameters.AddWithValue("@in", s.Info);
    }

    /// <summary>
    /// Logs with an empty detail because no name is passed in, and logs even when no row matched.
    /// </summary>
    public static void DeleteSubscription(int id)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("DELETE FROM subscriptions WHERE id = @i;", db);
        cmd.Parameters.AddWithValue("@i", id);
        cmd.ExecuteNonQuery();
        Log(db, "abonnement", id, "suppression", "");
    }

    // ---------- agenda / tâches ----------

    public static List<TaskItem> Tasks(bool includeDone = false, int? clientId = null)
    {
        var list = new List<TaskItem>();
        using var db = Db.Open();
        // LEFT JOIN so that tasks without a client, or whose client is gone, still appear with an
        // empty client_name.
        string sql = """
            SELECT t.*, COALESCE(c.name, '') AS client_name
                        FROM tasks t LEFT JOIN clients c ON c.id = t.client_id
            """;
        var filters = new List<string>();
        // By default finished tasks are hidden. Passing includeDone = true lists everything, and
        // the ORDER BY then places the finished ones last.
        if (!includeDone) filters.Add("t.done = 0");
        if (clientId.HasValue) filters.Add("t.client_id = @c");
        if (filters.Count > 0) sql += " WHERE " + string.Join(" AND ", filters);
        // Unfinished tasks first. Within each group, tasks with a due date come before undated
        // ones (due_date IS NULL sorts 0 before 1), and dated tasks are ordered by date ascending.
        sql += " ORDER BY t.done, t.due_date IS NULL, t.due_date;";
        using var cmd = new SqliteCommand(sql, db);
        if (clientId.HasValue) cmd.Parameters.AddWithValue("@c", clientId.Value);
        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            list.Add(new TaskItem
            {
                Id = I(r, "id"), ClientId = In(r, "client_id"), OpportunityId = In(r, "opportunity_id"),
                Title = S(r, "title"), DueDate = Dn(r, "due_date"), Priority = S(r, "priority"),
                Done = B(r, "done"), Info = S(r, "info"), ClientName = S(r, "client_name")
            });
        }
        return list;
    }

    /// <summary>
    /// Insert or update by Id, with the new id written back before the creation is logged.
    /// </summary>
    public static void SaveTask(TaskItem t)
    {
        using var db = Db.Open();
        if (t.Id == 0)
        {
            using var cmd = new SqliteCommand("""
                INSERT INTO tasks (client_id, opportunity_id, title, due_date, priority, done, info)
                    VALUES (@c, @o, @t, @d, @p, @dn, @in);
                """, db);
            FillTask(cmd, t);
            cmd.ExecuteNonQuery();
            t.Id = LastId(db);
            Log(db, "tâche", t.Id, "création", t.Title);
        }
        else
        {
            using var cmd = new SqliteCommand("""
                UPDATE tasks SET client_id=@c, opportunity_id=@o, title=@t,
                    due_date=@d, priority=@p, done=@dn, info=@in WHERE id=@i;
                """, db);
            FillTask(cmd, t);
            cmd.Parameters.AddWithValue("@i", t.Id);
            cmd.ExecuteNonQuery();
            Log(db, "tâche", t.Id, "modification", t.Title);
        }
    }

    /// <summary>
    /// Client, opportunity and due date are optional and go through V. done is bound as a bool.
    /// </summary>
    private static void FillTask(SqliteCommand cmd, TaskItem t)
    {
        cmd.Parameters.AddWithValue("@c", V(t.ClientId));
        cmd.Parameters.AddWithValue("@o", V(t.OpportunityId));
        cmd.Parameters.AddWithValue("@t", t.Title);
        cmd.Parameters.AddWithValue("@d", V(t.DueDate));
        cmd.Parameters.AddWithValue("@p", t.Priority);
        cmd.Parameters.AddWithValue("@dn", t.Done);
        cmd.Parameters.AddWithValue("@in", t.Info);
    }

    /// <summary>
    /// Changes only the done flag and logs "terminée" or "rouverte" with the supplied title. The
    /// other columns of the task are not touched.
    /// </summary>
    public static void SetTaskDone(int id, bool done, string title)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("UPDATE tasks SET done = @d WHERE id = @i;", db);
        cmd.Parameters.AddWithValue("@d", done);
        cmd.Parameters.AddWithValue("@i", id);
        cmd.ExecuteNonQuery();
        Log(db, "tâche", id, done ? "terminée" : "rouverte", title);
    }

    /// <summary>
    /// Deletes the task row and logs the supplied title, even when no row matched.
    /// </summary>
    public static void DeleteTask(int id, string title)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand("DELETE FROM tasks WHERE id = @i;", db);
        cmd.Parameters.AddWithValue("@i", id);
        cmd.ExecuteNonQuery();
        Log(db, "tâche", id, "suppression", title);
    }
}
