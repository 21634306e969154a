/*
 * Checks database maintenance and the settings files around it: backup and restore, integrity
 * check, compaction, history purge, automatic backup rotation, moving the database file, and
 * migrating an old schema. Backup settings are stored in backup.txt in the settings folder as an
 * enable flag and a number to keep, separated by a semicolon, and are clamped when read. The
 * migration test drops the test base and builds old tables by hand, so Db.Migrate has to add the
 * later columns to existing rows.
 */
using Microsoft.Data.Sqlite;
using SalesGUARD.Services;
using Xunit;

namespace SalesGUARD.Tests;

public class SettingsTests : DbTest
{
    [Fact]
    public void Settings_BackupRestoreCheckCompressAndPurge()
    {
        Assert.Contains("invoices", DbMaintenance.Tables());
        TestDb.Client("Gardé");
        var copie = Path.Combine(TestDb.Root, Guid.NewGuid() + ".db");
        DbMaintenance.Backup(copie);
        TestDb.Client("Sauvegardé ensuite");
        // Une seconde sauvegarde au même chemin remplace la première.
        DbMaintenance.Backup(copie);
        TestDb.Client("Après la sauvegarde");

        // The client added after the last backup is gone after the restore.
        DbMaintenance.Restore(copie);
        Assert.Equal(new[] { "Gardé", "Sauvegardé ensuite" }, Repo.Clients().Select(c => c.Name).Order());

        Assert.Empty(DbMaintenance.IntegrityCheck());
        // Compress returns the size before and after, and the after value must match a fresh size
        // reading.
        var (_, apres) = DbMaintenance.Compress();
        Assert.Equal(apres, DbMaintenance.DatabaseSizeMb());

        // A history entry 91 days old is just past the 90-day limit used below.
        TestDb.Sql("INSERT INTO history (entity, entity_id, action, detail, at) VALUES ('client', 1, 'ancienne', '', @t);",
            ("@t", DateTime.Now.AddDays(-91)));
        // One row is purged while the history written by the earlier saves stays.
        Assert.Equal(1, DbMaintenance.PurgeHistory(90));
        Assert.Equal(0, TestDb.Scalar("SELECT COUNT(*) FROM history WHERE action = 'ancienne'"));
        Assert.True(TestDb.Scalar("SELECT COUNT(*) FROM history") > 0);
    }

    [Theory]
    [InlineData(null, true, 10)]
    [InlineData("1;25", true, 25)]
    [InlineData("0;500", false, 100)]
    [InlineData("1;abc", true, 10)]
    [InlineData("oui;0", false, 1)]
    public void BackupSettings_ParsedAndClamped(string? contenu, bool actif, int garder)
    {
        if (contenu != null)
        {
            Directory.CreateDirectory(TestDb.SettingsDir);
            File.WriteAllText(Path.Combine(TestDb.SettingsDir, "backup.txt"), contenu);
        }
        Assert.Equal((actif, garder), Db.BackupSettings());
    }

    [Fact]
    public void AutomaticBackups_SavedSettingsRotateAndCanBeTurnedOff()
    {
        // Keeping 2 backups with three old files already present forces the rotation to delete
        // some.
        Db.SaveBackupSettings(true, 2);
        Directory.CreateDirectory(Db.BackupFolder);
        for (int i = 1; i <= 3; i++)
        {
            var ancien = Path.Combine(Db.BackupFolder, $"salesguard-2020010{i}-000000.db");
            File.WriteAllText(ancien, "");
            // The file times are set explicitly because rotation orders by write time, and the
            // names alone would not show that.
            File.SetLastWriteTimeUtc(ancien, new DateTime(2020, 1, i, 0, 0, 0, DateTimeKind.Utc));
        }

        var neuve = Db.AutoBackup();

        // After the new backup only the two most recent are kept: the new one and the file dated
        // the third.
        Assert.Equal(new[] { neuve, Path.Combine(Db.BackupFolder, "salesguard-20200103-000000.db") },
            Db.Backups().Select(b => b.path));
        Db.SaveBackupSettings(false, 500);
        Assert.Equal((false, 100), Db.BackupSettings());
        // With backups disabled AutoBackup writes nothing and returns null.
        Assert.Null(Db.AutoBackup());
    }

    [Fact]
    public void MoveTo_SwitchesTheFileAndRemembersIt()
    {
        var ancien = Db.DbPath;
        TestDb.Client("Acme");
        var cible = Path.Combine(TestDb.Root, Guid.NewGuid().ToString("N"), "ailleurs.db");

        // The target's parent folder does not exist yet.
        Db.MoveTo(cible);

        Assert.Equal(cible, Db.DbPath);
        Assert.False(File.Exists(ancien));
        // The new path is remembered in location.txt.
        Assert.Equal(cible, File.ReadAllText(Path.Combine(TestDb.SettingsDir, "location.txt")));
        Assert.Equal("Acme", Repo.Clients().Single().Name);
        // Vers le même fichier : rien ne bouge, rien ne se perd.
        Db.MoveTo(cible);
        Assert.Equal("Acme", Repo.Clients().Single().Name);
    }

    [Fact]
    public void Migrate_AddsLaterColumnsToAnOldDatabase()
    {
        // Pooled connections can keep the file open, so the pools are cleared before the database
        // files are deleted.
        SqliteConnection.ClearAllPools();
        foreach (var f in new[] { "", "-wal", "-shm" }) File.Delete(Db.DbPath + f);
        TestDb.Sql("""
            CREATE TABLE clients (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT NOT NULL,
                sector TEXT NOT NULL DEFAULT '', size TEXT NOT NULL DEFAULT '', country TEXT NOT NULL DEFAULT '',
                vat TEXT NOT NULL DEFAULT '', email TEXT NOT NULL DEFAULT '', phone TEXT NOT NULL DEFAULT '',
                website TEXT NOT NULL DEFAULT '', status TEXT NOT NULL DEFAULT 'Prospect', source TEXT NOT NULL DEFAULT '',
                priority TEXT NOT NULL DEFAULT 'Normale', tags TEXT NOT NULL DEFAULT '',
                created_at TEXT NOT NULL, updated_at TEXT NOT NULL);
            INSERT INTO clients (name, created_at, updated_at) VALUES ('Ancien', '2020-01-01', '2020-01-01');
            CREATE TABLE subscriptions (id INTEGER PRIMARY KEY AUTOINCREMENT, client_id INTEGER NOT NULL,
                product_id INTEGER NULL, start_date TEXT NOT NULL, end_date TEXT NOT NULL,
                amount REAL NOT NULL DEFAULT 0, auto_renew INTEGER NOT NULL DEFAULT 0, status TEXT NOT NULL DEFAULT 'Actif');
            """);

        Db.Migrate();

        var c = Repo.GetClient(1)!;
        // Columns added by the migration give empty text or null on the old row.
        Assert.Equal(("Ancien", "", "", null), (c.Name, c.Info, c.City, c.LastReconAt));
        // The company record gets the quote prefix D and a quote counter starting at 1.
        Assert.Equal(("D", 1), (Repo.GetCompany().QuotePrefix, Repo.GetCompany().NextQuoteNo));
        Assert.Equal(2, TestDb.Scalar("SELECT COUNT(*) FROM pragma_table_info('subscriptions') WHERE name IN ('info', 'last_billed_end')"));
    }
}
