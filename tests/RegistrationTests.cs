/*
 * Builds a provider with a registered role-based policy alongside the persistence registration. It
 * then checks that the local SQLite file exists right after the build, before any service is
 * resolved, and that it holds the Products and Warehouses tables. Finally it checks that unknown
 * policy names are decided by "Permission" claims, while registered ones keep their own rule.
 * Reset and delete run first, so the file checked here is the one this registration creates.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using POS.Persistence.Services;
using Xunit;

namespace POS.Persistence.Tests;

public class RegistrationTests
{
    [Fact]
    public async Task Registration_creates_local_database_and_authorizes_by_permission_claim()
    {
        DatabaseConfigService.ResetToSqlite();
        TestEnvironment.DeleteSqliteDatabase();
        var services = new ServiceCollection();
        services.AddLogging();
        // "Admins" is a policy known to the default provider, so it is not turned into a
        // permission requirement.
        services.AddAuthorizationCore(options =>
            options.AddPolicy("Admins", policy => policy.RequireRole("Administrator")));
        services.AddPersistenceDependencies();
        using var provider = services.BuildServiceProvider();

        var path = DatabaseConfigService.GetSqlitePath();
        Assert.True(File.Exists(path));
        using (var connection = new SqliteConnection($"Data Source={path}"))
        {
            connection.Open();
            var command = connection.CreateCommand();
            // sqlite_master lists the tables in the file.
            command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name";
            var tables = new List<string>();
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                tables.Add(reader.GetString(0));
            }
            Assert.Contains("Products", tables);
            Assert.Contains("Warehouses", tables);
        }

        var authorization = provider.GetRequiredService<IAuthorizationService>();
        var clerk = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("Permission", "Products.View") }, "test"));
        var other = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("Permission", "Products.Edit") }, "test"));
        var admin = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Role, "Administrator") }, "test"));
        // Holds a Permission claim whose value matches the registered policy's name but lacks the
        // role.
        var notAdmin = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("Permission", "Admins") }, "test"));

        Assert.True((await authorization.AuthorizeAsync(clerk, "Products.View")).Succeeded);
        // A different permission value does not satisfy the requirement.
        Assert.False((await authorization.AuthorizeAsync(other, "Products.View")).Succeeded);
        // A registered policy keeps its own rule: the role grants it, a claim named after it does not.
        Assert.True((await authorization.AuthorizeAsync(admin, "Admins")).Succeeded);
        Assert.False((await authorization.AuthorizeAsync(notAdmin, "Admins")).Succeeded);
    }
}
