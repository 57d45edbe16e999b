/*
 * Checks how DatabaseConfigService switches between PostgreSQL and the local SQLite file: how the
 * schema is set or read from Search Path, the saved settings file, the fallback for an empty
 * string, and that each new AppDbContext follows the current mode. Its members are static, so
 * every test shares one state, and Dispose, which xUnit calls after each test, puts it back to
 * SQLite before the next test starts.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using POS.Persistence.Context;
using POS.Persistence.Services;
using Xunit;

namespace POS.Persistence.Tests;

public class DatabaseConfigServiceTests : IDisposable
{
    /// <summary>
    /// Has no Search Path, so each test controls the schema; no test here opens a connection with
    /// it.
    /// </summary>
    private const string Local = "Host=127.0.0.1;Database=pos";

    public void Dispose() => DatabaseConfigService.ResetToSqlite();

    [Fact]
    public void Schema_argument_sets_search_path_and_is_saved()
    {
        DatabaseConfigService.SetPostgreSqlConnection(Local, "shop");

        // The schema goes first and public after it, so names that are not in the schema still
        // resolve in public.
        Assert.Equal(Local + ";Search Path=shop,public", DatabaseConfigService.ConnectionString);
        Assert.Equal("shop", DatabaseConfigService.DatabaseSchema);
        Assert.True(DatabaseConfigService.IsConnectedMode);
        // Reading the file back shows that the composed string, the schema and the PostgreSQL flag
        // were all written out.
        using var saved = JsonDocument.Parse(File.ReadAllText(TestEnvironment.ConfigPath));
        Assert.Equal("shop", saved.RootElement.GetProperty("DatabaseSchema").GetString());
        Assert.Equal(DatabaseConfigService.ConnectionString, saved.RootElement.GetProperty("ConnectionString").GetString());
        Assert.True(saved.RootElement.GetProperty("IsPostgreSql").GetBoolean());
    }

    [Fact]
    public void Schema_comes_from_search_path_in_the_string_when_not_given()
    {
        // The key is matched without regard to case, the space after the comma and the key after
        // it are tolerated, and the first entry, "store", becomes the schema.
        DatabaseConfigService.SetPostgreSqlConnection(Local + ";search path=store, public;Pooling=false");
        Assert.Equal("store", DatabaseConfigService.DatabaseSchema);

        // With public first the schema is null, so only the first entry counts.
        DatabaseConfigService.SetPostgreSqlConnection(Local + ";Search Path=public,store");
        Assert.Null(DatabaseConfigService.DatabaseSchema);

        DatabaseConfigService.SetPostgreSqlConnection(Local);
        Assert.Null(DatabaseConfigService.DatabaseSchema);
    }

    [Fact]
    public void Existing_search_path_is_not_doubled()
    {
        var withPath = Local + ";Search Path=store,public";

        // The string already has a Search Path, so "shop" is ignored: nothing is appended, and the
        // schema comes from the string.
        DatabaseConfigService.SetPostgreSqlConnection(withPath, "shop");

        Assert.Equal(withPath, DatabaseConfigService.ConnectionString);
        Assert.Equal("store", DatabaseConfigService.DatabaseSchema);
    }

    [Fact]
    public void Empty_connection_string_falls_back_to_built_in_one()
    {
        // The built-in string is read in connected mode and then reset, so the call below starts
        // from SQLite.
        DatabaseConfigService.EnableConnectedMode();
        var builtIn = DatabaseConfigService.ConnectionString;
        DatabaseConfigService.ResetToSqlite();

        DatabaseConfigService.SetPostgreSqlConnection("");

        Assert.False(string.IsNullOrEmpty(builtIn));
        Assert.Equal(builtIn, DatabaseConfigService.ConnectionString);
        Assert.True(DatabaseConfigService.IsConnectedMode);
    }

    [Fact]
    public void Reset_deletes_saved_file_and_context_follows_each_switch()
    {
        // The provider is checked on a new context after each switch, which never opens a
        // connection to the server.
        DatabaseConfigService.SetPostgreSqlConnection(Local, "shop");
        using (var context = new AppDbContext())
        {
            Assert.True(context.Database.IsNpgsql());
        }
        Assert.True(File.Exists(TestEnvironment.ConfigPath));

        DatabaseConfigService.ResetToSqlite();

        Assert.False(File.Exists(TestEnvironment.ConfigPath));
        Assert.False(DatabaseConfigService.IsConnectedMode);
        // Reset clears the string as well as the mode and deletes the saved file.
        Assert.Null(DatabaseConfigService.ConnectionString);
        using (var context = new AppDbContext())
        {
            Assert.True(context.Database.IsSqlite());
        }
    }
}
