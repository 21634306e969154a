using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace SalesGUARD.Services
{
    /// <summary>Maintenance de la base SQLite : espace, intégrité, sauvegarde.</summary>
    public static class DbMaintenance
    {
        /// <summary>Taille du fichier base, en Mo.</summary>
        public static double DatabaseSizeMb()
        {
            // A missing file reports 0 instead of throwing, so the size can be shown before the
            // database exists.
            if (!System.IO.File.Exists(Db.DbPath)) return 0;
            var info = new System.IO.FileInfo(Db.DbPath);
            // Converts bytes to megabytes, rounded to two decimals. For example, 1,500,000 bytes
            // gives 1.43 and 5,242,880 bytes gives 5.
            return Math.Round(info.Length / 1024d / 1024d, 2);
        }

        /// <summary>Liste des tables applicatives.</summary>
        public static List<string> Tables()
        {
            var result = new List<string>();
            using var conn = Db.Open();
            // The sqlite_ prefix filters out SQLite's internal tables, such as sqlite_sequence, so
            // only application tables are listed.
            using var cmd = new SqliteCommand(
                "SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%' ORDER BY name;", conn);
            using var r = cmd.ExecuteReader();
            while (r.Read()) result.Add(r.GetString(0));
            return result;
        }

        /// <summary>Vérifie l'intégrité. Retourne une liste vide si la base est saine, sinon les problèmes.</summary>
        public static List<string> IntegrityCheck()
        {
            var problems = new List<string>();
            using var conn = Db.Open();
            using var cmd = new SqliteCommand("PRAGMA integrity_check;", conn);
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                var row = r.GetString(0);
                // A healthy database returns a single row reading "ok", which is skipped, so the
                // result is empty. Every other row describes one problem.
                if (!string.Equals(row, "ok", StringComparison.OrdinalIgnoreCase))
                    problems.Add(row);
            }
            return problems;
        }

        /// <summary>optimize + VACUUM : compacte la base. Retourne (avant, après) en Mo.</summary>
        public static (double before, double after) Compress()
        {
            // Measured before the connection opens, so the pair compares the file before and after
            // compaction.
            double before = DatabaseSizeMb();
            using (var conn = Db.Open())
            {
                using var pragma = new SqliteCommand("PRAGMA optimize;", conn);
                pragma.ExecuteNonQuery();
                // VACUUM rewrites the whole file to release free pages, so it can take a while on
                // a large base.
                using var vacuum = new SqliteCommand("VACUUM;", conn);
                vacuum.ExecuteNonQuery();
            }
            return (before, DatabaseSizeMb());
        }

        /// <summary>Purge l'historique plus ancien que <paramref name="keepDays"/> jours.</summary>
        public static int PurgeHistory(int keepDays)
        {
            using var conn = Db.Open();
            using var cmd = new SqliteCommand("DELETE FROM history WHERE at < @cutoff;", conn);
            // The cutoff uses local time, so rows stamped in another zone shift by the offset.
            // keepDays 30 keeps the last 30 days, and 0 removes everything older than now.
            cmd.Parameters.AddWithValue("@cutoff", DateTime.Now.AddDays(-keepDays));
            return cmd.ExecuteNonQuery();
        }

        /// <summary>Sauvegarde la base vers un fichier.</summary>
        public static void Backup(string destPath)
        {
            using var source = Db.Open();
            // The backup always goes into a fresh file rather than on top of an earlier one.
            if (System.IO.File.Exists(destPath)) System.IO.File.Delete(destPath);
            // Pooling is off, so disposing the connection releases the file handle as soon as the
            // method returns.
            using var dest = new SqliteConnection($"Data Source={destPath};Pooling=False");
            dest.Open();
            source.BackupDatabase(dest);
        }

        /// <summary>Restaure la base depuis un fichier de sauvegarde.</summary>
        public static void Restore(string backupPath)
        {
            // The backup is opened read-only and unpooled, so it is left unchanged and is not held
            // open afterwards.
            using var source = new SqliteConnection($"Data Source={backupPath};Mode=ReadOnly;Pooling=False");
            source.Open();
            using var dest = Db.Open();
            // Copies the backup's pages over the live database through the application's
            // connection, replacing all of its content.
            source.BackupDatabase(dest);
        }
    }
}
