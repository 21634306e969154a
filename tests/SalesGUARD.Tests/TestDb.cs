using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using SalesGUARD.Models;
using SalesGUARD.Services;
using Xunit;

// Db est un magasin statique unique : les tests passent un par un.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SalesGUARD.Tests;

/// <summary>
/// Isole les tests : dossiers de réglages dans un dossier temporaire (jamais ceux de l'utilisateur),
/// et une base SQLite neuve et migrée pour chaque test.
/// </summary>
public static class TestDb
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "salesguard-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Isoler()
    {
        // Le dossier doit exister : sinon GetFolderPath rend "" et les réglages partent dans le dossier courant.
        Directory.CreateDirectory(Path.Combine(Root, "config"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        Environment.SetEnvironmentVariable("HOME", Root);
    }

    /// <summary>Dossier des réglages (lang.txt, backup.txt, location.txt…), comme le programme le calcule.</summary>
    public static string SettingsDir => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SalesGUARD");

    /// <summary>Fait pointer Db sur un nouveau fichier dans son propre dossier, puis le migre.</summary>
    public static string Fresh()
    {
        // Windows ignore XDG_CONFIG_HOME : on s'arrête plutôt que d'effacer les réglages de l'utilisateur.
        if (!SettingsDir.StartsWith(Root))
            throw new InvalidOperationException("Dossier de réglages hors du dossier de test : " + SettingsDir);
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(SettingsDir)) Directory.Delete(SettingsDir, true);
        var dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, "salesguard.db");
        typeof(Db).GetField("_dbPath", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, path);
        Db.Migrate();
        return path;
    }

    public static Client Client(string name, string status = "Prospect", string country = "France")
    {
        var c = new Client { Name = name, Status = status, Country = country };
        Repo.SaveClient(c);
        return c;
    }

    /// <summary>Exécute une requête de préparation (dates passées, état ancien) sur la base du test.</summary>
    public static void Sql(string sql, params (string Name, object Value)[] args)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand(sql, db);
        foreach (var (n, v) in args) cmd.Parameters.AddWithValue(n, v);
        cmd.ExecuteNonQuery();
    }

    public static long Scalar(string sql)
    {
        using var db = Db.Open();
        using var cmd = new SqliteCommand(sql, db);
        return Convert.ToInt64(cmd.ExecuteScalar());
    }
}

/// <summary>Chaque test part d'une base neuve.</summary>
public abstract class DbTest
{
    protected DbTest() => TestDb.Fresh();
}
