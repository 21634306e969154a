/*
 * Keeps track of where the SQLite database file lives, opens connections to it, copies it to a new
 * place or into rotated backup files, and creates or upgrades its schema. The current path sits in
 * one static field: it is first read from a location file under the user's application data, and
 * only MoveTo changes it, so later opens, backups and migrations all follow the same file. Every
 * connection to the live database opened here comes from Open, and MoveTo and CreateBackup use
 * that connection as the source of an SQLite online backup. Backup preferences are a small text
 * file of the form enabled;keep. Migrate can run on every start because each table, index, column
 * and seed row is added only when it is absent.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace SalesGUARD.Services;

public static class Db
{
    /// <summary>
    /// Set by a static field initializer, so the location file is read once, on first use of Db,
    /// and the result stays for the life of the process unless MoveTo replaces it.
    /// </summary>
    private static string _dbPath = ResolveInitialPath();

    /// <summary>
    /// Read-only view of the current database path; callers cannot change it except through MoveTo.
    /// </summary>
    public static string DbPath => _dbPath;

    /// <summary>
    /// Holds the full database path written by MoveTo, read back at start-up by ResolveInitialPath.
    /// </summary>
    private static string LocationFile => Path.Combine(
        System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
        "SalesGUARD", "location.txt");

    /// <summary>
    /// Returns the stored path when the location file exists and holds non-blank text after
    /// trimming. A missing file, a blank file or a read error all fall through to the default file
    /// in an application-data folder.
    /// </summary>
    private static string ResolveInitialPath()
    {
        try
        {
            if (File.Exists(LocationFile))
            {
                // Trim removes the trailing newline or spaces that hand editing may leave, so the
                // path is used exactly as written otherwise.
                var stored = File.ReadAllText(LocationFile).Trim();
                if (!string.IsNullOrWhiteSpace(stored)) return stored;
            }
        }
        catch { }

        var dir = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
            "CrmGUARD");
        // Directory creation failures are swallowed here; the path is still returned, and any
        // problem shows up on the first Open.
        try { Directory.CreateDirectory(dir); } catch { }
        return Path.Combine(dir, "salesguard.db");
    }

    public static SqliteConnection Open()
    {
        var conn = new SqliteConnection($"Data Source={_dbPath}");
        conn.Open();
        using var cmd = new SqliteCommand("PRAGMA foreign_keys = ON;", conn);
        cmd.ExecuteNonQuery();
        return conn;
    }

    /// <summary>
    /// Copies the live database to newPath, switches the process to it, removes the old file and
    /// its WAL sidecars, and records the new path for the next start. When both paths resolve to
    /// the same full path, ignoring case, nothing happens, so the file is not deleted out from
    /// under itself.
    /// </summary>
    public static void MoveTo(string newPath)
    {
        var target = Path.GetFullPath(newPath);
        if (string.Equals(target, Path.GetFullPath(_dbPath), System.StringComparison.OrdinalIgnoreCase))
            return;

        // GetDirectoryName is non-null here because GetFullPath returned a rooted file path.
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);

        // Any existing file at the target is removed first, so the backup writes into an empty
        // database instead of merging with old content.
        if (File.Exists(target)) File.Delete(target);

        // BackupDatabase uses SQLite's online backup, which copies every page, including data
        // still held in the WAL file, so the copy is complete even while other connections have
        // the source open.
        using (var src = Open())
        using (var dst = new SqliteConnection($"Data Source={target}"))
        {
            dst.Open();
            src.BackupDatabase(dst);
        }

        // The field is switched before the old files are deleted so that any Open from here on
        // points at the new file.
        var old = _dbPath;
        _dbPath = target;
        // Pooled connections keep the old file's handles open; clearing all pools closes them, and
        // the deletes below would fail on a locked file without this step.
        SqliteConnection.ClearAllPools();
        // The -wal and -shm files belong to WAL journal mode, which Migrate enables. Each delete
        // swallows its own errors, so a file still in use stays behind without stopping the move.
        TryDelete(old);
        TryDelete(old + "-wal");
        TryDelete(old + "-shm");

        // The new location is written last, after the copy and the cleanup, so ResolveInitialPath
        // picks it up on the next start.
        Directory.CreateDirectory(Path.GetDirectoryName(LocationFile)!);
        File.WriteAllText(LocationFile, _dbPath);
    }

    /// <summary>
    /// Best-effort delete: a missing file or any IO or permission error is ignored.
    /// </summary>
    private static void TryDelete(string path)
    {
        try { if (File.Exists(path)) File.Delete(path); } catch { }
    }

    /// <summary>
    /// Backups go into a Backups folder next to the current database, so after MoveTo new backups
    /// go to the new place while earlier ones stay where they were. The application base directory
    /// is used only when the path has no directory part.
    /// </summary>
    public static string BackupFolder => Path.Combine(
        Path.GetDirectoryName(Path.GetFullPath(_dbPath)) ?? System.AppContext.BaseDirectory,
        "Backups");

    /// <summary>
    /// Plain text file holding "1" or "0", a semicolon, and the number of backups to keep.
    /// </summary>
    private static string BackupConfigFile => Path.Combine(
        System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
        "SalesGUARD", "backup.txt");

    /// <summary>
    /// Parses enabled;keep. For example, "1;5" gives (true, 5), "1;500" is clamped to (true, 100),
    /// "0;abc" falls back to a keep of 10 and gives (false, 10), and an empty file splits into one
    /// empty part and gives (false, 10). A missing or unreadable file gives the defaults (true,
    /// 10).
    /// </summary>
    public static (bool enabled, int keep) BackupSettings()
    {
        try
        {
            if (File.Exists(BackupConfigFile))
            {
                var p = File.ReadAllText(BackupConfigFile).Trim().Split(';');
                // Anything other than exactly "1" after trimming counts as disabled.
                bool e = p.Length > 0 && p[0].Trim() == "1";
                int k = p.Length > 1 && int.TryParse(p[1].Trim(), out var kk) ? kk : 10;
                // Keep is always held between 1 and 100, so rotation never deletes every backup.
                return (e, System.Math.Clamp(k, 1, 100));
            }
        }
        catch { }
        return (true, 10);
    }

    /// <summary>
    /// Writes the same format that BackupSettings reads, with keep clamped first; for example
    /// (true, 0) is stored as "1;1" and (false, 250) as "0;100".
    /// </summary>
    public static void SaveBackupSettings(bool enabled, int keep)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(BackupConfigFile)!);
        File.WriteAllText(BackupConfigFile, (enabled ? "1" : "0") + ";" +
                                            System.Math.Clamp(keep, 1, 100));
    }

    /// <summary>
    /// Returns null when backups are disabled, otherwise the path of the new backup file.
    /// Exceptions from CreateBackup are not caught here and reach the caller.
    /// </summary>
    public static string? AutoBackup()
    {
        var (enabled, keep) = BackupSettings();
        if (!enabled) return null;
        return CreateBackup(keep);
    }

    /// <summary>
    /// Copies the live database into a timestamped file in BackupFolder, then trims older backups
    /// down to keep files, and returns the new file's full path.
    /// </summary>
    public static string CreateBackup(int keep)
    {
        Directory.CreateDirectory(BackupFolder);
        // Local time to the second, which makes file names sort in time order. It also means two
        // backups in the same second get the same name.
        var stamp = System.DateTime.Now.ToString("yyyyMMdd-HHmmss");
        var dest = Path.Combine(BackupFolder, $"salesguard-{stamp}.db");

        // Pooling=False makes disposing the destination close its file handle at once, so the
        // finished backup is not held open by a pooled connection.
        using (var src = Open())
        using (var dst = new SqliteConnection($"Data Source={dest};Pooling=False"))
        {
            dst.Open();
            src.BackupDatabase(dst);
        }

        // Runs after the copy, so the new file counts toward keep and is the newest one kept.
        RotateBackups(keep);
        return dest;
    }

    /// <summary>
    /// Keeps the keep newest files matching the backup name pattern and deletes the rest. Other
    /// files in the folder are never touched, and any error, such as a missing folder, is swallowed
    /// so that CreateBackup still returns its path.
    /// </summary>
    private static void RotateBackups(int keep)
    {
        try
        {
            var files = new DirectoryInfo(BackupFolder)
                .GetFiles("salesguard-*.db");
            // Sorts newest first by last write time. For example, with keep = 3 and five files,
            // indexes 3 and 4, the two oldest, are deleted.
            System.Array.Sort(files, (a, b) =>
                b.LastWriteTimeUtc.CompareTo(a.LastWriteTimeUtc));
            for (int i = keep; i < files.Length; i++)
                TryDelete(files[i].FullName);
        }
        catch { }
    }

    /// <summary>
    /// Lists backup files as path, local last-write time and size in bytes, newest first. A missing
    /// or unreadable folder gives an empty list instead of an exception.
    /// </summary>
    public static List<(string path, System.DateTime date, long size)> Backups()
    {
        var list = new List<(string path, System.DateTime date, long size)>();
        try
        {
            foreach (var f in new DirectoryInfo(BackupFolder)
                         .GetFiles("salesguard-*.db"))
                list.Add((f.FullName, f.LastWriteTime, f.Length));
            list.Sort((a, b) => b.date.CompareTo(a.date));
        }
        catch { }
        return list;
    }

    /// <summary>
    /// Brings the current database up to the schema this code expects. Each step only adds what is
    /// missing, so running it again on an up-to-date file changes nothing. Existing rows are never
    /// rewritten, apart from the built-in source descriptions that SeedSources refreshes.
    /// </summary>
    public static void Migrate()
    {
        using var db = Open();
        // WAL journal mode is stored in the database file itself, so once it is set, every later
        // connection uses it; this is where the -wal and -shm sidecar files come from.
        Exec(db, "PRAGMA journal_mode = WAL;");

        // CREATE TABLE IF NOT EXISTS leaves an existing table exactly as it is, so any column
        // added to these statements later must also be added through AddColumnIfMissing for
        // databases that already exist.
        Exec(db, """
            CREATE TABLE IF NOT EXISTS clients (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                name TEXT NOT NULL,
                sector TEXT NOT NULL DEFAULT '',
                size TEXT NOT NULL DEFAULT '',
                country TEXT NOT NULL DEFAULT '',
                vat TEXT NOT NULL DEFAULT '',
                email TEXT NOT NULL DEFAULT '',
                phone TEXT NOT NULL DEFAULT '',
                website TEXT NOT NULL DEFAULT '',
                status TEXT NOT NULL DEFAULT 'Prospect',
                source TEXT NOT NULL DEFAULT '',
                priority TEXT NOT NULL DEFAULT 'Normale',
                tags TEXT NOT NULL DEFAULT '',
                info TEXT NOT NULL DEFAULT '',
                address TEXT NOT NULL DEFAULT '',
                postal_code TEXT NOT NULL DEFAULT '',
                city TEXT NOT NULL DEFAULT '',
                registry_id TEXT NOT NULL DEFAULT '',
                founded TEXT NOT NULL DEFAULT '',
                linkedin TEXT NOT NULL DEFAULT '',
                last_recon_at TEXT NULL,
                created_at TEXT NOT NULL,
                updated_at TEXT NOT NULL
            );
            """);

        Exec(db, """
            CREATE TABLE IF NOT EXISTS contacts (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                client_id INTEGER NOT NULL,
                name TEXT NOT NULL,
                role TEXT NOT NULL DEFAULT '',
                email TEXT NOT NULL DEFAULT '',
                phone TEXT NOT NULL DEFAULT '',
                mobile TEXT NOT NULL DEFAULT '',
                linkedin TEXT NOT NULL DEFAULT '',
                FOREIGN KEY (client_id) REFERENCES clients(id) ON DELETE CASCADE
            );
            """);

        // Product codes are unique, so inserting a second product with the same code fails with a
        // constraint error.
        Exec(db, """
            CREATE TABLE IF NOT EXISTS products (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                code TEXT NOT NULL UNIQUE,
                name TEXT NOT NULL,
                kind TEXT NOT NULL DEFAULT 'Licence',
                price REAL NOT NULL DEFAULT 0,
                info TEXT NOT NULL DEFAULT ''
            );
            """);

        // Deleting a client also deletes its opportunities through the cascade, while deleting a
        // product only clears product_id.
        Exec(db, """
            CREATE TABLE IF NOT EXISTS opportunities (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                client_id INTEGER NOT NULL,
                product_id INTEGER NULL,
                title TEXT NOT NULL,
                stage TEXT NOT NULL DEFAULT 'Lead',
                amount REAL NOT NULL DEFAULT 0,
                probability INTEGER NOT NULL DEFAULT 50,
                close_date TEXT NULL,
                notes TEXT NULL,
                info TEXT NOT NULL DEFAULT '',
                created_at TEXT NOT NULL,
                updated_at TEXT NOT NULL,
                FOREIGN KEY (client_id) REFERENCES clients(id) ON DELETE CASCADE,
                FOREIGN KEY (product_id) REFERENCES products(id) ON DELETE SET NULL
            );
            """);

        Exec(db, """
            CREATE TABLE IF NOT EXISTS subscriptions (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                client_id INTEGER NOT NULL,
                product_id INTEGER NULL,
                start_date TEXT NOT NULL,
                end_date TEXT NOT NULL,
                amount REAL NOT NULL DEFAULT 0,
                auto_renew INTEGER NOT NULL DEFAULT 0,
                status TEXT NOT NULL DEFAULT 'Actif',
                info TEXT NOT NULL DEFAULT '',
                FOREIGN KEY (client_id) REFERENCES clients(id) ON DELETE CASCADE,
                FOREIGN KEY (product_id) REFERENCES products(id) ON DELETE SET NULL
            );
            """);

        // Tasks may hang off a client, an opportunity, both or neither. Deleting either parent
        // deletes the task.
        Exec(db, """
            CREATE TABLE IF NOT EXISTS tasks (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                client_id INTEGER NULL,
                opportunity_id INTEGER NULL,
                title TEXT NOT NULL,
                due_date TEXT NULL,
                priority TEXT NOT NULL DEFAULT 'Normale',
                done INTEGER NOT NULL DEFAULT 0,
                info TEXT NOT NULL DEFAULT '',
                FOREIGN KEY (client_id) REFERENCES clients(id) ON DELETE CASCADE,
                FOREIGN KEY (opportunity_id) REFERENCES opportunities(id) ON DELETE CASCADE
            );
            """);

        Exec(db, """
            CREATE TABLE IF NOT EXISTS notes (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                client_id INTEGER NOT NULL,
                content TEXT NOT NULL,
                created_at TEXT NOT NULL,
                FOREIGN KEY (client_id) REFERENCES clients(id) ON DELETE CASCADE
            );
            """);

        // History rows use a free-form entity name and id rather than foreign keys, so they remain
        // after the entity they describe is deleted. The index below serves lookups by entity and
        // id.
        Exec(db, """
            CREATE TABLE IF NOT EXISTS history (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                entity TEXT NOT NULL,
                entity_id INTEGER NOT NULL,
                action TEXT NOT NULL,
                detail TEXT NOT NULL DEFAULT '',
                at TEXT NOT NULL
            );
            """);
        Exec(db, "CREATE INDEX IF NOT EXISTS ix_history_entity ON history(entity, entity_id);");

        // The sources table holds both the built-in catalogue rows refreshed by SeedSources and
        // custom rows, told apart by is_custom. The path columns are only ever filled by other
        // code.
        Exec(db, """
            CREATE TABLE IF NOT EXISTS sources (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                code TEXT NOT NULL UNIQUE,
                name TEXT NOT NULL,
                zone TEXT NOT NULL DEFAULT '',
                kind TEXT NOT NULL DEFAULT '',
                enabled INTEGER NOT NULL DEFAULT 0,
                requires_key INTEGER NOT NULL DEFAULT 0,
                api_key TEXT NOT NULL DEFAULT '',
                base_url TEXT NOT NULL DEFAULT '',
                doc_url TEXT NOT NULL DEFAULT '',
                notes TEXT NOT NULL DEFAULT '',
                implemented INTEGER NOT NULL DEFAULT 0,
                supports_activity INTEGER NOT NULL DEFAULT 0,
                is_custom INTEGER NOT NULL DEFAULT 0,
                auth_header TEXT NOT NULL DEFAULT '',
                results_path TEXT NOT NULL DEFAULT '',
                name_path TEXT NOT NULL DEFAULT '',
                activity_path TEXT NOT NULL DEFAULT '',
                city_path TEXT NOT NULL DEFAULT '',
                id_path TEXT NOT NULL DEFAULT '',
                website_path TEXT NOT NULL DEFAULT ''
            );
            """);

        // On a new database these columns already exist from the CREATE statements, so each call
        // is a no-op; they matter only for files created before the columns were added.
        AddColumnIfMissing(db, "clients", "info", "TEXT NOT NULL DEFAULT ''");
        AddColumnIfMissing(db, "opportunities", "info", "TEXT NOT NULL DEFAULT ''");
        AddColumnIfMissing(db, "products", "info", "TEXT NOT NULL DEFAULT ''");
        AddColumnIfMissing(db, "subscriptions", "info", "TEXT NOT NULL DEFAULT ''");
        AddColumnIfMissing(db, "tasks", "info", "TEXT NOT NULL DEFAULT ''");

        foreach (var col in new[] { "address", "postal_code", "city", "registry_id", "founded", "linkedin" })
            AddColumnIfMissing(db, "clients", col, "TEXT NOT NULL DEFAULT ''");

        // Both columns allow NULL, so SQLite can add them without a default value.
        AddColumnIfMissing(db, "clients", "last_recon_at", "TEXT NULL");
        // last_billed_end exists only through this call and not in the CREATE statement, so every
        // database, old or new, gets it here.
        AddColumnIfMissing(db, "subscriptions", "last_billed_end", "TEXT NULL");

        // CHECK (id = 1) together with the INSERT OR IGNORE below keeps exactly one settings row,
        // and readers can always select id 1.
        Exec(db, """
            CREATE TABLE IF NOT EXISTS company (
                id INTEGER PRIMARY KEY CHECK (id = 1),
                name TEXT NOT NULL DEFAULT '',
                legal_form TEXT NOT NULL DEFAULT '',
                capital TEXT NOT NULL DEFAULT '',
                address TEXT NOT NULL DEFAULT '',
                postal_code TEXT NOT NULL DEFAULT '',
                city TEXT NOT NULL DEFAULT '',
                country TEXT NOT NULL DEFAULT '',
                vat TEXT NOT NULL DEFAULT '',
                registry_id TEXT NOT NULL DEFAULT '',
                rcs TEXT NOT NULL DEFAULT '',
                email TEXT NOT NULL DEFAULT '',
                phone TEXT NOT NULL DEFAULT '',
                website TEXT NOT NULL DEFAULT '',
                iban TEXT NOT NULL DEFAULT '',
                bic TEXT NOT NULL DEFAULT '',
                bank TEXT NOT NULL DEFAULT '',
                logo_path TEXT NOT NULL DEFAULT '',
                legal_footer TEXT NOT NULL DEFAULT '',
                app_name TEXT NOT NULL DEFAULT '',
                app_slogan TEXT NOT NULL DEFAULT '',
                auto_invoicing INTEGER NOT NULL DEFAULT 0,
                invoice_trigger TEXT NOT NULL DEFAULT 'opportunite',
                template TEXT NOT NULL DEFAULT 'epure',
                invoice_prefix TEXT NOT NULL DEFAULT 'F',
                next_number INTEGER NOT NULL DEFAULT 1,
                currency TEXT NOT NULL DEFAULT 'EUR',
                vat_rate REAL NOT NULL DEFAULT 21,
                payment_days INTEGER NOT NULL DEFAULT 30,
                late_fee TEXT NOT NULL DEFAULT '',
                discount TEXT NOT NULL DEFAULT ''
            );
            """);
        Exec(db, "INSERT OR IGNORE INTO company (id) VALUES (1);");
        AddColumnIfMissing(db, "company", "app_name", "TEXT NOT NULL DEFAULT ''");
        AddColumnIfMissing(db, "company", "app_slogan", "TEXT NOT NULL DEFAULT ''");
        // The quote numbering columns exist only through these calls. SQLite requires a default
        // for NOT NULL columns added by ALTER TABLE, and the existing single row takes these
        // defaults.
        AddColumnIfMissing(db, "company", "quote_prefix", "TEXT NOT NULL DEFAULT 'D'");
        AddColumnIfMissing(db, "company", "next_quote_no", "INTEGER NOT NULL DEFAULT 1");

        // Labels are unique, so re-seeding skips labels that already exist and keeps any labels
        // users have added. A default label that was deleted comes back on the next migration.
        Exec(db, """
            CREATE TABLE IF NOT EXISTS product_kinds (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                label TEXT NOT NULL UNIQUE
            );
            """);
        foreach (var k in Models.ProductKinds.Defaults)
        {
            using var cmd = new SqliteCommand(
                "INSERT OR IGNORE INTO product_kinds (label) VALUES (@l);", db);
            cmd.Parameters.AddWithValue("@l", k);
            cmd.ExecuteNonQuery();
        }

        // Invoices keep their own copy of the client name, address and VAT number and use SET NULL
        // on delete, so an invoice remains readable after its client, opportunity or subscription
        // is removed.
        Exec(db, """
            CREATE TABLE IF NOT EXISTS invoices (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                number TEXT NOT NULL DEFAULT '',
                client_id INTEGER NULL,
                client_name TEXT NOT NULL DEFAULT '',
                client_address TEXT NOT NULL DEFAULT '',
                client_vat TEXT NOT NULL DEFAULT '',
                date TEXT NOT NULL,
                due_date TEXT NOT NULL,
                status TEXT NOT NULL DEFAULT 'Brouillon',
                paid_at TEXT NULL,
                payment_method TEXT NOT NULL DEFAULT '',
                reference TEXT NOT NULL DEFAULT '',
                notes TEXT NOT NULL DEFAULT '',
                currency TEXT NOT NULL DEFAULT 'EUR',
                vat_rate REAL NOT NULL DEFAULT 21,
                archived INTEGER NOT NULL DEFAULT 0,
                opportunity_id INTEGER NULL,
                subscription_id INTEGER NULL,
                created_at TEXT NOT NULL,
                updated_at TEXT NOT NULL,
                FOREIGN KEY (client_id) REFERENCES clients(id) ON DELETE SET NULL,
                FOREIGN KEY (opportunity_id) REFERENCES opportunities(id) ON DELETE SET NULL,
                FOREIGN KEY (subscription_id) REFERENCES subscriptions(id) ON DELETE SET NULL
            );
            """);
        Exec(db, "CREATE INDEX IF NOT EXISTS ix_invoices_client ON invoices(client_id);");

        // Invoice lines are deleted together with their invoice; position is stored for ordering
        // lines within one invoice.
        Exec(db, """
            CREATE TABLE IF NOT EXISTS invoice_lines (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                invoice_id INTEGER NOT NULL,
                label TEXT NOT NULL DEFAULT '',
                quantity REAL NOT NULL DEFAULT 1,
                unit_price REAL NOT NULL DEFAULT 0,
                position INTEGER NOT NULL DEFAULT 0,
                FOREIGN KEY (invoice_id) REFERENCES invoices(id) ON DELETE CASCADE
            );
            """);
        Exec(db, "CREATE INDEX IF NOT EXISTS ix_lines_invoice ON invoice_lines(invoice_id);");

        // Quotes follow the same layout as invoices and can point to the invoice made from them;
        // deleting that invoice only clears invoice_id.
        Exec(db, """
            CREATE TABLE IF NOT EXISTS quotes (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                number TEXT NOT NULL DEFAULT '',
                client_id INTEGER NULL,
                client_name TEXT NOT NULL DEFAULT '',
                client_address TEXT NOT NULL DEFAULT '',
                client_vat TEXT NOT NULL DEFAULT '',
                profile TEXT NOT NULL DEFAULT 'client-final',
                date TEXT NOT NULL,
                valid_until TEXT NOT NULL,
                status TEXT NOT NULL DEFAULT 'Brouillon',
                decided_at TEXT NULL,
                reference TEXT NOT NULL DEFAULT '',
                notes TEXT NOT NULL DEFAULT '',
                currency TEXT NOT NULL DEFAULT 'EUR',
                vat_rate REAL NOT NULL DEFAULT 21,
                archived INTEGER NOT NULL DEFAULT 0,
                opportunity_id INTEGER NULL,
                invoice_id INTEGER NULL,
                created_at TEXT NOT NULL,
                updated_at TEXT NOT NULL,
                FOREIGN KEY (client_id) REFERENCES clients(id) ON DELETE SET NULL,
                FOREIGN KEY (opportunity_id) REFERENCES opportunities(id) ON DELETE SET NULL,
                FOREIGN KEY (invoice_id) REFERENCES invoices(id) ON DELETE SET NULL
            );
            """);
        Exec(db, "CREATE INDEX IF NOT EXISTS ix_quotes_client ON quotes(client_id);");

        Exec(db, """
            CREATE TABLE IF NOT EXISTS quote_lines (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                quote_id INTEGER NOT NULL,
                label TEXT NOT NULL DEFAULT '',
                quantity REAL NOT NULL DEFAULT 1,
                unit_price REAL NOT NULL DEFAULT 0,
                position INTEGER NOT NULL DEFAULT 0,
                FOREIGN KEY (quote_id) REFERENCES quotes(id) ON DELETE CASCADE
            );
            """);
        Exec(db, "CREATE INDEX IF NOT EXISTS ix_qlines_quote ON quote_lines(quote_id);");

        // Another single-row table, held at id 1 by the CHECK and the INSERT OR IGNORE below, so
        // its columns are only ever updated and never added as new rows.
        Exec(db, """
            CREATE TABLE IF NOT EXISTS lic_identity (
                id INTEGER PRIMARY KEY CHECK (id = 1),
                role TEXT NOT NULL DEFAULT '',
                issuer TEXT NOT NULL DEFAULT '',
                root_key TEXT NOT NULL DEFAULT '',
                root_pub TEXT NOT NULL DEFAULT '',
                kit TEXT NOT NULL DEFAULT '',
                created_at TEXT NOT NULL DEFAULT ''
            );
            """);
        Exec(db, "INSERT OR IGNORE INTO lic_identity (id) VALUES (1);");

        // Deleting a client keeps its certificate rows and only clears client_id.
        Exec(db, """
            CREATE TABLE IF NOT EXISTS lic_certs (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                client_id INTEGER NULL,
                cid TEXT NOT NULL,
                issuer TEXT NOT NULL,
                edition TEXT NOT NULL DEFAULT 'partner',
                products TEXT NOT NULL DEFAULT '',
                seat_cap INTEGER NOT NULL DEFAULT 0,
                not_before TEXT NOT NULL DEFAULT '',
                expires TEXT NULL,
                cert_b64 TEXT NOT NULL DEFAULT '',
                cert_sig TEXT NOT NULL DEFAULT '',
                created_at TEXT NOT NULL,
                FOREIGN KEY (client_id) REFERENCES clients(id) ON DELETE SET NULL
            );
            """);
        Exec(db, "CREATE INDEX IF NOT EXISTS ix_certs_client ON lic_certs(client_id);");

        // Licences also keep a copy of the client name, so the row stays readable after its client
        // is deleted.
        Exec(db, """
            CREATE TABLE IF NOT EXISTS licenses (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                client_id INTEGER NULL,
                client_name TEXT NOT NULL DEFAULT '',
                lid TEXT NOT NULL,
                product TEXT NOT NULL DEFAULT '',
                seats INTEGER NOT NULL DEFAULT 1,
                envs INTEGER NOT NULL DEFAULT 3,
                issuer TEXT NOT NULL DEFAULT '',
                not_before TEXT NOT NULL DEFAULT '',
                expires TEXT NOT NULL DEFAULT '',
                status TEXT NOT NULL DEFAULT 'Active',
                file_text TEXT NOT NULL DEFAULT '',
                created_at TEXT NOT NULL,
                FOREIGN KEY (client_id) REFERENCES clients(id) ON DELETE SET NULL
            );
            """);
        Exec(db, "CREATE INDEX IF NOT EXISTS ix_licenses_client ON licenses(client_id);");

        // Runs last, after the sources table has been created.
        SeedSources(db);
    }

    /// <summary>
    /// Synchronises the sources table with the built-in catalogue. Rows that already exist get
    /// their descriptive columns refreshed, new catalogue entries are inserted, and rows missing
    /// from the catalogue, such as custom ones, are left alone.
    /// </summary>
    private static void SeedSources(SqliteConnection db)
    {
        // Existing codes are loaded once and compared case-insensitively. The set is not updated
        // while the loop runs.
        var existing = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        using (var cmd = new SqliteCommand("SELECT code FROM sources;", db))
        using (var r = cmd.ExecuteReader())
            while (r.Read()) existing.Add(r.GetString(0));

        foreach (var def in Models.SourceCatalog.BuiltIn)
        {
            if (existing.Contains(def.Code))
            {
                // Updates only catalogue-owned columns; enabled, api_key, is_custom and the path
                // mapping columns are left alone, so choices saved by users survive every
                // migration.
                using var upd = new SqliteCommand(
                    """
                    UPDATE sources SET
                        name=@n, zone=@z, kind=@k, requires_key=@rk, base_url=@b, doc_url=@d,
                        notes=@o, implemented=@i, supports_activity=@sa WHERE code=@c;
                    """, db);
                upd.Parameters.AddWithValue("@n", def.Name);
                upd.Parameters.AddWithValue("@z", def.Zone);
                upd.Parameters.AddWithValue("@k", def.Kind);
                upd.Parameters.AddWithValue("@rk", def.RequiresKey ? 1 : 0);
                upd.Parameters.AddWithValue("@b", def.BaseUrl);
                upd.Parameters.AddWithValue("@d", def.DocUrl);
                upd.Parameters.AddWithValue("@o", def.Notes);
                upd.Parameters.AddWithValue("@i", def.Implemented ? 1 : 0);
                upd.Parameters.AddWithValue("@sa", def.SupportsActivity ? 1 : 0);
                upd.Parameters.AddWithValue("@c", def.Code);
                upd.ExecuteNonQuery();
            }
            else
            {
                // New built-in rows take their starting enabled flag from the catalogue, an empty
                // api_key and is_custom = 0.
                using var ins = new SqliteCommand(
                    """
                    INSERT INTO sources
                    (code, name, zone, kind, enabled, requires_key, api_key, base_url, doc_url,
                     notes, implemented, supports_activity, is_custom)
                    VALUES (@c, @n, @z, @k, @e, @rk, '', @b, @d, @o, @i, @sa, 0);
                    """, db);
                ins.Parameters.AddWithValue("@c", def.Code);
                ins.Parameters.AddWithValue("@n", def.Name);
                ins.Parameters.AddWithValue("@z", def.Zone);
                ins.Parameters.AddWithValue("@k", def.Kind);
                ins.Parameters.AddWithValue("@e", def.Enabled ? 1 : 0);
                ins.Parameters.AddWithValue("@rk", def.RequiresKey ? 1 : 0);
                ins.Parameters.AddWithValue("@b", def.BaseUrl);
                ins.Parameters.AddWithValue("@d", def.DocUrl);
                ins.Parameters.AddWithValue("@o", def.Notes);
                ins.Parameters.AddWithValue("@i", def.Implemented ? 1 : 0);
                ins.Parameters.AddWithValue("@sa", def.SupportsActivity ? 1 : 0);
                ins.ExecuteNonQuery();
            }
        }
    }

    private static void AddColumnIfMissing(SqliteConnection db, string table, string column, string definition)
    {
        using var pragma = new SqliteCommand($"PRAGMA table_info({table});", db);
        using var reader = pragma.ExecuteReader();
        while (reader.Read())
        {
            // Index 1 of each table_info row is the column name.
            if (string.Equals(reader.GetString(1), column, System.StringComparison.OrdinalIgnoreCase))
                return;
        }
        // For a NOT NULL definition SQLite needs a non-null DEFAULT, which fills the new column on
        // existing rows.
        Exec(db, $"ALTER TABLE {table} ADD COLUMN {column} {definition};");
    }

    /// <summary>
    /// Runs a statement that returns no rows on the given open connection; any SQLite error is
    /// raised to the caller.
    /// </summary>
    private static void Exec(SqliteConnection db, string sql)
    {
        using var cmd = new SqliteCommand(sql, db);
        cmd.ExecuteNonQuery();
    }
}
