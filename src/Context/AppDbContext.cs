using Microsoft.EntityFrameworkCore;
using POS.Persistence.Models;
using POS.Persistence.Services;

namespace POS.Persistence.Context;

/// <summary>
/// Configures itself from DatabaseConfigService, so each new context follows the mode in force
/// when it is made: PostgreSQL in connected mode, otherwise the local SQLite file.
/// </summary>
public class AppDbContext : DbContext
{
    public DbSet<Warehouse> Warehouses => Set<Warehouse>();
    public DbSet<Product> Products => Set<Product>();

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        if (DatabaseConfigService.IsConnectedMode)
        {
            optionsBuilder.UseNpgsql(DatabaseConfigService.ConnectionString);
        }
        else
        {
            optionsBuilder.UseSqlite($"Data Source={DatabaseConfigService.GetSqlitePath()}");
        }
    }
}
