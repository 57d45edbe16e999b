/*
 * Builds the local SQLite database through registration, turns it back into the shape it had
 * before InitialWarehouseId, and checks what Migrate fills in. The reset and the delete come
 * first, so registration starts from a fresh file in SQLite mode.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using POS.Persistence.Context;
using POS.Persistence.Services;
using Xunit;

namespace POS.Persistence.Tests;

public class MigrationTests
{
    [Fact]
    public void Migrate_adds_initial_warehouse_to_older_database_for_products_with_max_stock()
    {
        DatabaseConfigService.ResetToSqlite();
        TestEnvironment.DeleteSqliteDatabase();
        var services = new ServiceCollection();
        services.AddPersistenceDependencies();
        using var provider = services.BuildServiceProvider();
        using var scope = provider.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<AppDbContext>();

        // A database from before InitialWarehouseId existed.
        context.Database.ExecuteSqlRaw("ALTER TABLE Products DROP COLUMN InitialWarehouseId");
        // The expected warehouse, 3, is the lower of the two Ids, although it is inserted second.
        context.Database.ExecuteSqlRaw("INSERT INTO Warehouses (Id, Name) VALUES (7, 'Back'), (3, 'Front')");
        // Product 2 has MaxStock 0, so it must keep no initial warehouse.
        context.Database.ExecuteSqlRaw("INSERT INTO Products (Id, Name, MaxStock) VALUES (1, 'Stocked', 5), (2, 'Unstocked', 0)");

        context.Database.Migrate();

        // AsNoTracking reads the rows as the migration left them.
        var products = context.Products.AsNoTracking().OrderBy(p => p.Id).ToList();
        Assert.Equal(3, products[0].InitialWarehouseId);
        Assert.Null(products[1].InitialWarehouseId);
    }
}
