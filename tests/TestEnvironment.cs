using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using POS.Persistence.Services;
using Xunit;

// DatabaseConfigService keeps its mode in static fields, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace POS.Persistence.Tests;

internal static class TestEnvironment
{
    /// <summary>
    /// The local-data folder the tests use instead of the user's own.
    /// </summary>
    public static readonly string LocalData = Path.Combine(Path.GetTempPath(), "pos-persistence-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Runs before any test touches DatabaseConfigService, whose settings path is fixed on first use.
    /// </summary>
    [ModuleInitializer]
    internal static void PointLocalDataAtTempFolder()
    {
        Directory.CreateDirectory(LocalData);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", LocalData);
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            SqliteConnection.ClearAllPools();
            Directory.Delete(LocalData, recursive: true);
        };
    }

    public static string ConfigPath => Path.Combine(LocalData, "POSSystem", "dbconfig.json");

    /// <summary>
    /// Removes the local database, so the next registration creates it anew.
    /// </summary>
    public static void DeleteSqliteDatabase()
    {
        SqliteConnection.ClearAllPools();
        File.Delete(DatabaseConfigService.GetSqlitePath());
    }
}
