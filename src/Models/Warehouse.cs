/*
 * Entity for a warehouse, exposed as the Warehouses set of AppDbContext.
 */
namespace POS.Persistence.Models;

public class Warehouse
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
