namespace POS.Persistence.Models;

public class Product
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// A double, so SQLite stores it as REAL and the migration's "MaxStock > 0" compares numbers.
    /// A decimal would be stored as TEXT, and '0.0' compares greater than 0 there.
    /// </summary>
    public double MaxStock { get; set; }

    /// <summary>
    /// Set for existing products by the AddInitialWarehouseIdToProduct migration.
    /// </summary>
    public int? InitialWarehouseId { get; set; }
}
