/*
 * EF Core migration that adds a nullable integer InitialWarehouseId column to Products, fills it
 * for rows with positive MaxStock, and removes it again on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using POS.Persistence.Context;

namespace POS.Persistence.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20260801000000_AddInitialWarehouseIdToProduct")]
    public class AddInitialWarehouseIdToProduct : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column must exist before the UPDATE below, and it stays nullable because rows
            // with MaxStock of zero or less keep no warehouse. If Warehouses is empty, MIN returns
            // NULL, so these rows stay null too.
            migrationBuilder.AddColumn<int>(
                name: "InitialWarehouseId",
                table: "Products",
                type: "INTEGER",
                nullable: true);

            // Actualizar los productos existentes con stock máximo mayor que cero
            // para asignarles un almacén por defecto
            migrationBuilder.Sql(@"
                UPDATE Products
                SET InitialWarehouseId = (SELECT MIN(Id) FROM Warehouses)
                WHERE MaxStock > 0
            ");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every assigned warehouse value.
            migrationBuilder.DropColumn(
                name: "InitialWarehouseId",
                table: "Products");
        }
    }
}
