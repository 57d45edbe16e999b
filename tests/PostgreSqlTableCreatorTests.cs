/*
 * Each test gets a fresh schema with a random name, points DatabaseConfigService at it, runs
 * PostgreSqlTableCreator through a new AppDbContext, and then inspects the result over plain
 * Npgsql connections to the server string. Dispose resets to SQLite, releases pooled connections
 * and drops the schema with all its tables. The tests cover the full table set with its seeded
 * roles, a second run on the same schema, and an older Products table.
 */
using Npgsql;
using POS.Persistence.Context;
using POS.Persistence.Services;
using Xunit;

namespace POS.Persistence.Tests;

/// <summary>
/// Runs against the PostgreSQL server named by POS_TEST_POSTGRES, which .ci/run starts. Each test
/// works in a schema of its own.
/// </summary>
public class PostgreSqlTableCreatorTests : IDisposable
{
    /// <summary>
    /// The exact table set expected in the schema: both sides are sorted before comparing, so a
    /// missing table or an extra one fails the test.
    /// </summary>
    private static readonly string[] AllTables =
    {
        "AspNetRoles", "AspNetUsers", "AspNetUserRoles", "AspNetUserClaims", "AspNetUserLogins",
        "AspNetUserTokens", "AspNetRoleClaims", "CompanyInfo", "Warehouses", "Categories", "Products",
        "Customers", "Suppliers", "Areas", "Shippings", "Invoices", "SaleProducts", "Purchases",
        "PurchaseProducts", "Cashes", "Banks", "CreditCards", "Cheques", "InvoicePayments",
        "PurchasePayments", "Expenses", "AuditLogs", "PriceQuotations", "QuotedProducts", "SalesReturns",
        "ReturnedProducts", "PurchaseReturns", "ReturnedPurchaseProducts", "ReadyProducts", "ReadyProductItems"
    };

    /// <summary>
    /// Construction throws when the variable is unset, so each test fails with this message.
    /// </summary>
    private readonly string _server = Environment.GetEnvironmentVariable("POS_TEST_POSTGRES")
        ?? throw new InvalidOperationException(
            "POS_TEST_POSTGRES is not set: run bash .ci/run, which starts a local PostgreSQL, or set it to a connection string of your own server.");
    /// <summary>
    /// The "N" format gives 32 lowercase hex digits without dashes; the name is quoted everywhere,
    /// and quoting keeps it case-sensitive.
    /// </summary>
    private readonly string _schema = "pos_test_" + Guid.NewGuid().ToString("N");

    public PostgreSqlTableCreatorTests()
    {
        Execute($"CREATE SCHEMA \"{_schema}\"");
    }

    public void Dispose()
    {
        DatabaseConfigService.ResetToSqlite();
        // Releases pooled connections that were opened with this schema on their search path
        // before the schema is dropped.
        NpgsqlConnection.ClearAllPools();
        Execute($"DROP SCHEMA \"{_schema}\" CASCADE");
    }

    [Fact]
    public async Task Creates_all_tables_and_seeds_roles_in_the_configured_schema()
    {
        await RunTableCreator();

        // information_schema spans every schema, so the @schema filter bound in Query limits the
        // list to this test's tables.
        var tables = Query("SELECT table_name FROM information_schema.tables WHERE table_schema = @schema");
        Assert.Equal(AllTables.Order(StringComparer.Ordinal), tables.Order(StringComparer.Ordinal));
        Assert.Equal(new[] { "Administrator", "Employee" }, Query($"SELECT \"Name\" FROM \"{_schema}\".\"AspNetRoles\" ORDER BY \"Name\""));
    }

    [Fact]
    public async Task Second_run_leaves_the_two_roles()
    {
        await RunTableCreator();
        // A second run on the same schema must still leave just these two roles.
        await RunTableCreator();

        Assert.Equal(new[] { "Administrator", "Employee" }, Query($"SELECT \"Name\" FROM \"{_schema}\".\"AspNetRoles\" ORDER BY \"Name\""));
    }

    [Fact]
    public async Task Older_products_table_gains_later_columns()
    {
        // Only Id and Name exist, and a row is inserted, so the creator has to add the later
        // columns to a table that is not empty.
        Execute($"CREATE TABLE \"{_schema}\".\"Products\" (\"Id\" SERIAL PRIMARY KEY, \"Name\" VARCHAR(500) NOT NULL)");
        Execute($"INSERT INTO \"{_schema}\".\"Products\" (\"Name\") VALUES ('Old product')");

        await RunTableCreator();

        var columns = Query("SELECT column_name FROM information_schema.columns WHERE table_schema = @schema AND table_name = 'Products'");
        Assert.Contains("ProductType", columns);
        Assert.Contains("TenantId", columns);
    }

    private async Task RunTableCreator()
    {
        // Set on every run, because the schema argument puts this test's schema first on the
        // search path that the new context uses.
        DatabaseConfigService.SetPostgreSqlConnection(_server, _schema);
        using var context = new AppDbContext();
        await PostgreSqlTableCreator.CreateTablesAsync(context);
    }

    /// <summary>
    /// Uses the bare server string, so the SQL must name the schema itself.
    /// </summary>
    private void Execute(string sql)
    {
        using var connection = new NpgsqlConnection(_server);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        command.ExecuteNonQuery();
    }

    private List<string> Query(string sql)
    {
        using var connection = new NpgsqlConnection(_server);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        command.Parameters.AddWithValue("schema", _schema);
        using var reader = command.ExecuteReader();
        var values = new List<string>();
        while (reader.Read())
        {
            values.Add(reader.GetString(0));
        }
        return values;
    }
}
