/*
 * Brings a PostgreSQL database to the table layout the application expects, by sending a fixed
 * series of raw SQL statements through the EF Core context. CreateTablesAsync opens the connection
 * once and creates each table only when it is missing, with referenced tables created before the
 * tables that point at them. It then seeds two roles and adds columns that later code needs,
 * including a TenantId column on the business tables. Last, it converts column types, defaults and
 * nulls that older databases may still hold. Every statement goes through ExecuteSafeAsync, which
 * swallows server errors, so the run carries on past a failing step and the caller gets no word of
 * what applied. Most statements are guarded by IF NOT EXISTS, ON CONFLICT or an IS NULL filter, so
 * the method can be run again on a database that is already up to date.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using POS.Persistence.Context;

namespace POS.Persistence.Services;

/// <summary>
/// The class is static and has no fields, so it keeps nothing between calls. All state lives in the
/// database and in the context the caller passes in.
/// </summary>
public static class PostgreSqlTableCreator
{
    /// <summary>
    /// The context must reach a PostgreSQL server, because the statements use its own syntax:
    /// SERIAL, BYTEA, ADD COLUMN IF NOT EXISTS and ON CONFLICT. EF Core leaves an explicitly opened
    /// connection open until CloseConnection is called or the context is disposed, so closing it is
    /// up to the caller. The returned task completes normally even when some statements were
    /// rejected.
    /// </summary>
    public static async Task CreateTablesAsync(AppDbContext context)
    {
        // Opened once for all the steps, so a server that can't be reached or refuses the login
        // throws here instead of failing every step unseen.
        await context.Database.OpenConnectionAsync();

        // Roles come before users and the join and claim tables, because AspNetUserRoles and
        // AspNetRoleClaims reference this table. If those ran first, the server would reject their
        // CREATE for naming a missing table and the error would be swallowed, leaving them absent.
        // Id is TEXT, so the fixed string ids seeded further down fit it.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""AspNetRoles"" (
                    ""Id"" TEXT PRIMARY KEY,
                    ""Name"" VARCHAR(256),
                    ""NormalizedName"" VARCHAR(256),
                    ""ConcurrencyStamp"" TEXT
                )");

        // If a table of this name already exists, the whole statement does nothing, even when that
        // table lacks columns listed here. The ADD COLUMN steps right after fill such gaps. Each
        // NOT NULL flag carries a DEFAULT, so an insert that leaves it out still succeeds. For
        // example, a row given only Id gets AccessFailedCount 0 and FALSE in every confirmation
        // and lockout flag.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""AspNetUsers"" (
                    ""Id"" TEXT PRIMARY KEY,
                    ""UserName"" VARCHAR(256),
                    ""NormalizedUserName"" VARCHAR(256),
                    ""Email"" VARCHAR(256),
                    ""NormalizedEmail"" VARCHAR(256),
                    ""EmailConfirmed"" BOOLEAN NOT NULL DEFAULT FALSE,
                    ""PasswordHash"" TEXT,
                    ""SecurityStamp"" TEXT,
                    ""ConcurrencyStamp"" TEXT,
                    ""PhoneNumber"" TEXT,
                    ""PhoneNumberConfirmed"" BOOLEAN NOT NULL DEFAULT FALSE,
                    ""TwoFactorEnabled"" BOOLEAN NOT NULL DEFAULT FALSE,
                    ""LockoutEnd"" TIMESTAMP WITH TIME ZONE,
                    ""LockoutEnabled"" BOOLEAN NOT NULL DEFAULT FALSE,
                    ""AccessFailedCount"" INTEGER NOT NULL DEFAULT 0,
                    ""FirstName"" VARCHAR(200),
                    ""LastName"" VARCHAR(200),
                    ""Code"" VARCHAR(100),
                    ""DefaultRole"" VARCHAR(100),
                    ""TenantId"" UUID,
                    ""ServerCredentialId"" UUID,
                    ""IsSynced"" BOOLEAN NOT NULL DEFAULT FALSE,
                    ""LastSyncedAt"" TIMESTAMP WITH TIME ZONE,
                    ""MustChangePassword"" BOOLEAN NOT NULL DEFAULT FALSE
                )");

        // Each of these repeats a column from the CREATE above. On a freshly created table they
        // change nothing; on an older table they add what it lacks. A column added this way can
        // differ from the fresh shape: IsSynced and MustChangePassword get DEFAULT FALSE but no
        // NOT NULL here, so on an upgraded table they accept null.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""AspNetUsers"" ADD COLUMN IF NOT EXISTS ""FirstName"" VARCHAR(200)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""AspNetUsers"" ADD COLUMN IF NOT EXISTS ""LastName"" VARCHAR(200)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""AspNetUsers"" ADD COLUMN IF NOT EXISTS ""Code"" VARCHAR(100)");
        // When a column is added with a DEFAULT, PostgreSQL fills that default into every existing
        // row, so older user rows read FALSE here rather than null.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""AspNetUsers"" ADD COLUMN IF NOT EXISTS ""IsSynced"" BOOLEAN DEFAULT FALSE");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""AspNetUsers"" ADD COLUMN IF NOT EXISTS ""LastSyncedAt"" TIMESTAMP WITH TIME ZONE");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""AspNetUsers"" ADD COLUMN IF NOT EXISTS ""MustChangePassword"" BOOLEAN DEFAULT FALSE");
        // TenantId and ServerCredentialId are plain UUID columns with no foreign key. The database
        // does not check their values against any table.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""AspNetUsers"" ADD COLUMN IF NOT EXISTS ""TenantId"" UUID");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""AspNetUsers"" ADD COLUMN IF NOT EXISTS ""ServerCredentialId"" UUID");

        // The composite primary key lets a user hold a given role only once, so inserting the same
        // pair twice fails. Both foreign keys cascade: deleting a user or a role also deletes its
        // rows here. AspNetUsers and AspNetRoles must both exist before this statement runs.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""AspNetUserRoles"" (
                    ""UserId"" TEXT NOT NULL,
                    ""RoleId"" TEXT NOT NULL,
                    PRIMARY KEY (""UserId"", ""RoleId""),
                    FOREIGN KEY (""UserId"") REFERENCES ""AspNetUsers""(""Id"") ON DELETE CASCADE,
                    FOREIGN KEY (""RoleId"") REFERENCES ""AspNetRoles""(""Id"") ON DELETE CASCADE
                )");

        // SERIAL fills Id from a sequence, so inserts leave it out. Sequence values used by an
        // insert that later fails are not handed out again, so ids can have gaps.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""AspNetUserClaims"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""UserId"" TEXT NOT NULL,
                    ""ClaimType"" TEXT,
                    ""ClaimValue"" TEXT,
                    FOREIGN KEY (""UserId"") REFERENCES ""AspNetUsers""(""Id"") ON DELETE CASCADE
                )");

        // The key on provider plus provider key ties one external login to one user row. The same
        // user can still own several logins that have different keys.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""AspNetUserLogins"" (
                    ""LoginProvider"" TEXT NOT NULL,
                    ""ProviderKey"" TEXT NOT NULL,
                    ""ProviderDisplayName"" TEXT,
                    ""UserId"" TEXT NOT NULL,
                    PRIMARY KEY (""LoginProvider"", ""ProviderKey""),
                    FOREIGN KEY (""UserId"") REFERENCES ""AspNetUsers""(""Id"") ON DELETE CASCADE
                )");

        // The three-part key allows one stored value per user, provider and name. Saving a second
        // token with the same three values fails instead of adding a row.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""AspNetUserTokens"" (
                    ""UserId"" TEXT NOT NULL,
                    ""LoginProvider"" TEXT NOT NULL,
                    ""Name"" TEXT NOT NULL,
                    ""Value"" TEXT,
                    PRIMARY KEY (""UserId"", ""LoginProvider"", ""Name""),
                    FOREIGN KEY (""UserId"") REFERENCES ""AspNetUsers""(""Id"") ON DELETE CASCADE
                )");

        // Role claims are removed with their role through the cascade, just as user claims are
        // removed with their user.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""AspNetRoleClaims"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""RoleId"" TEXT NOT NULL,
                    ""ClaimType"" TEXT,
                    ""ClaimValue"" TEXT,
                    FOREIGN KEY (""RoleId"") REFERENCES ""AspNetRoles""(""Id"") ON DELETE CASCADE
                )");

        // LogoImage holds raw bytes. A later step adds a separate Image TEXT column, so the table
        // ends up with both, and each is read and written on its own. No constraint limits the
        // table to a single row.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""CompanyInfo"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""Name"" VARCHAR(500) NOT NULL,
                    ""Email"" VARCHAR(200),
                    ""PhoneNumber"" VARCHAR(50),
                    ""Address"" VARCHAR(500),
                    ""LogoImage"" BYTEA,
                    ""TaxRegistrationNumber"" VARCHAR(100),
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Warehouses must exist before Invoices, Purchases, the line tables, quotations and
        // returns, which all reference its Id.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""Warehouses"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""Name"" VARCHAR(200) NOT NULL,
                    ""Address"" VARCHAR(500),
                    ""Description"" TEXT,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Categories is created before Products because Products.CategoryId references it.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""Categories"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""Name"" VARCHAR(200) NOT NULL,
                    ""Description"" TEXT,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // CategoryId has no ON DELETE clause, so PostgreSQL's default rejects deleting a category
        // that a product still uses. A null CategoryId is allowed, and InitialWarehouseId has no
        // foreign key. DECIMAL(18,2) keeps 16 digits before the point and 2 after, rounding half
        // away from zero, so 1.005 is stored as 1.01.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""Products"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""Name"" VARCHAR(500) NOT NULL,
                    ""Description"" TEXT,
                    ""Barcode"" VARCHAR(100),
                    ""SKU"" VARCHAR(100),
                    ""CategoryId"" INTEGER REFERENCES ""Categories""(""Id""),
                    ""CostPrice"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""SalePrice"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""WholesalePrice"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Quantity"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""MinStock"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""MaxStock"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Unit"" VARCHAR(50),
                    ""Image"" BYTEA,
                    ""IsActive"" BOOLEAN NOT NULL DEFAULT TRUE,
                    ""InitialWarehouseId"" INTEGER,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Invoices, PriceQuotations and SalesReturns reference Customers without ON DELETE, so a
        // customer with any such row cannot be deleted. Balance starts at 0 when an insert leaves
        // it out.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""Customers"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""Name"" VARCHAR(200) NOT NULL,
                    ""Email"" VARCHAR(200),
                    ""Phone"" VARCHAR(50),
                    ""Address"" VARCHAR(500),
                    ""TaxNumber"" VARCHAR(100),
                    ""Balance"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Purchases and PurchaseReturns reference Suppliers in the same way, so a supplier with
        // either kind of row cannot be deleted.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""Suppliers"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""Name"" VARCHAR(200) NOT NULL,
                    ""Email"" VARCHAR(200),
                    ""Phone"" VARCHAR(50),
                    ""Address"" VARCHAR(500),
                    ""TaxNumber"" VARCHAR(100),
                    ""Balance"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Areas must come before Shippings, which references it. DeliveryFee is already part of
        // this CREATE, so the later ADD COLUMN for it does nothing on a table made here.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""Areas"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""Name"" VARCHAR(200) NOT NULL,
                    ""Description"" TEXT,
                    ""DeliveryFee"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // AreaId references Areas. Shippings itself must exist before Invoices, whose ShippingId
        // references it.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""Shippings"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""Name"" VARCHAR(200) NOT NULL,
                    ""Phone"" VARCHAR(50),
                    ""Address"" VARCHAR(500),
                    ""DeliveryFee"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""AreaId"" INTEGER REFERENCES ""Areas""(""Id""),
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Needs Customers, Warehouses and Shippings to exist already. Number is NOT NULL but has
        // no unique constraint, so two invoices can share a number. The money columns start as NOT
        // NULL here, and later steps drop that rule on most of them. The SQL gives no meaning to
        // the Status values beyond the default 0.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""Invoices"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""Number"" VARCHAR(100) NOT NULL,
                    ""Date"" TIMESTAMP WITH TIME ZONE NOT NULL,
                    ""CustomerId"" INTEGER REFERENCES ""Customers""(""Id""),
                    ""WarehouseId"" INTEGER REFERENCES ""Warehouses""(""Id""),
                    ""ShippingId"" INTEGER REFERENCES ""Shippings""(""Id""),
                    ""SubTotal"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Discount"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Tax"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""DeliveryFee"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Total"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""PaidAmount"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""RemainingAmount"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Status"" INTEGER NOT NULL DEFAULT 0,
                    ""Notes"" TEXT,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Each row is one product line on an invoice. InvoiceId is nullable and has no ON DELETE,
        // so an invoice that has lines cannot be deleted until its lines are gone. Quantity and
        // the later SalePrice column are converted to DOUBLE PRECISION further down.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""SaleProducts"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""InvoiceId"" INTEGER REFERENCES ""Invoices""(""Id""),
                    ""ProductId"" INTEGER REFERENCES ""Products""(""Id""),
                    ""WarehouseId"" INTEGER REFERENCES ""Warehouses""(""Id""),
                    ""Quantity"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""UnitPrice"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Discount"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Total"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Purchases takes the supplier side of Invoices, without shipping or delivery columns at
        // creation. ShippingId is added later as a plain integer with no foreign key.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""Purchases"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""Number"" VARCHAR(100) NOT NULL,
                    ""Date"" TIMESTAMP WITH TIME ZONE NOT NULL,
                    ""SupplierId"" INTEGER REFERENCES ""Suppliers""(""Id""),
                    ""WarehouseId"" INTEGER REFERENCES ""Warehouses""(""Id""),
                    ""SubTotal"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Discount"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Tax"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Total"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""PaidAmount"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""RemainingAmount"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Status"" INTEGER NOT NULL DEFAULT 0,
                    ""Notes"" TEXT,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Purchase lines reference Purchases, Products and Warehouses, so all three must be
        // created first. The PurchasePrice column added later is converted to DOUBLE PRECISION,
        // while UnitPrice and Total here stay DECIMAL.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""PurchaseProducts"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""PurchaseId"" INTEGER REFERENCES ""Purchases""(""Id""),
                    ""ProductId"" INTEGER REFERENCES ""Products""(""Id""),
                    ""WarehouseId"" INTEGER REFERENCES ""Warehouses""(""Id""),
                    ""Quantity"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""UnitPrice"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Total"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Cashes and Banks must exist before InvoicePayments, PurchasePayments and Expenses, which
        // all reference both.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""Cashes"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""CashName"" VARCHAR(200) NOT NULL,
                    ""Balance"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Banks is also referenced by Cheques. The foreign keys have no ON DELETE clause, so a
        // bank in use anywhere cannot be deleted.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""Banks"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""BankName"" VARCHAR(200) NOT NULL,
                    ""AccountNumber"" VARCHAR(100),
                    ""Balance"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // PaymentDate is NOT NULL at creation; a later step drops that rule and sets its default
        // to the current time. Nothing makes exactly one of CashId or BankId be set: both may be
        // null, or both may be filled.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""InvoicePayments"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""InvoiceId"" INTEGER REFERENCES ""Invoices""(""Id""),
                    ""Amount"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""PaymentMethod"" INTEGER NOT NULL DEFAULT 0,
                    ""PaymentDate"" TIMESTAMP WITH TIME ZONE NOT NULL,
                    ""CashId"" INTEGER REFERENCES ""Cashes""(""Id""),
                    ""BankId"" INTEGER REFERENCES ""Banks""(""Id""),
                    ""Notes"" TEXT,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // This table matches InvoicePayments, but for purchases. Its CashId and BankId foreign
        // keys come from this CREATE, so the later ADD COLUMN steps for them change nothing on a
        // table made here.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""PurchasePayments"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""PurchaseId"" INTEGER REFERENCES ""Purchases""(""Id""),
                    ""Amount"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""PaymentMethod"" INTEGER NOT NULL DEFAULT 0,
                    ""PaymentDate"" TIMESTAMP WITH TIME ZONE NOT NULL,
                    ""CashId"" INTEGER REFERENCES ""Cashes""(""Id""),
                    ""BankId"" INTEGER REFERENCES ""Banks""(""Id""),
                    ""Notes"" TEXT,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Description is NOT NULL, so every expense needs one. The Name, Type and payment link
        // columns are added later, without foreign keys except the CashId and BankId declared
        // here.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""Expenses"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""Description"" TEXT NOT NULL,
                    ""Amount"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Date"" TIMESTAMP WITH TIME ZONE NOT NULL,
                    ""Category"" VARCHAR(200),
                    ""CashId"" INTEGER REFERENCES ""Cashes""(""Id""),
                    ""BankId"" INTEGER REFERENCES ""Banks""(""Id""),
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // No foreign keys are declared. UserId is not checked against AspNetUsers, and log rows
        // stay when their user is deleted. Unlike the other business tables, this one has no
        // Created or Modified columns.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""AuditLogs"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""UserId"" TEXT,
                    ""Type"" VARCHAR(50),
                    ""TableName"" VARCHAR(200),
                    ""DateTime"" TIMESTAMP WITH TIME ZONE,
                    ""OldValues"" TEXT,
                    ""NewValues"" TEXT,
                    ""AffectedColumns"" TEXT,
                    ""PrimaryKey"" TEXT
                )");

        // CustomerId and WarehouseId are declared here with foreign keys. The later ADD COLUMN
        // steps for them change nothing on this table.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""PriceQuotations"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""Number"" VARCHAR(100) NOT NULL,
                    ""Date"" TIMESTAMP WITH TIME ZONE NOT NULL,
                    ""CustomerId"" INTEGER REFERENCES ""Customers""(""Id""),
                    ""WarehouseId"" INTEGER REFERENCES ""Warehouses""(""Id""),
                    ""Total"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Notes"" TEXT,
                    ""Status"" INTEGER NOT NULL DEFAULT 0,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // QuotedProducts references PriceQuotations and Products, so both must be created first.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""QuotedProducts"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""PriceQuotationId"" INTEGER REFERENCES ""PriceQuotations""(""Id""),
                    ""ProductId"" INTEGER REFERENCES ""Products""(""Id""),
                    ""Quantity"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""UnitPrice"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Total"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // InvoiceId is nullable, so a return can be stored without an invoice. A return that names
        // an invoice blocks deleting that invoice.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""SalesReturns"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""Number"" VARCHAR(100) NOT NULL,
                    ""Date"" TIMESTAMP WITH TIME ZONE NOT NULL,
                    ""InvoiceId"" INTEGER REFERENCES ""Invoices""(""Id""),
                    ""CustomerId"" INTEGER REFERENCES ""Customers""(""Id""),
                    ""WarehouseId"" INTEGER REFERENCES ""Warehouses""(""Id""),
                    ""TotalAmount"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Reason"" TEXT,
                    ""Notes"" TEXT,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Return lines name their amount TotalPrice, not Total as the sale lines do. Code that
        // reads both kinds of line has to use each name.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""ReturnedProducts"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""SalesReturnId"" INTEGER REFERENCES ""SalesReturns""(""Id""),
                    ""ProductId"" INTEGER REFERENCES ""Products""(""Id""),
                    ""WarehouseId"" INTEGER REFERENCES ""Warehouses""(""Id""),
                    ""Quantity"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""UnitPrice"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""TotalPrice"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Reason"" TEXT,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // PurchaseReturns takes the supplier side of SalesReturns, referencing Purchases,
        // Suppliers and Warehouses.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""PurchaseReturns"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""Number"" VARCHAR(100) NOT NULL,
                    ""Date"" TIMESTAMP WITH TIME ZONE NOT NULL,
                    ""PurchaseId"" INTEGER REFERENCES ""Purchases""(""Id""),
                    ""SupplierId"" INTEGER REFERENCES ""Suppliers""(""Id""),
                    ""WarehouseId"" INTEGER REFERENCES ""Warehouses""(""Id""),
                    ""TotalAmount"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Reason"" TEXT,
                    ""Notes"" TEXT,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Purchase return lines follow the same column layout as the sales return lines, with
        // PurchaseReturnId in place of SalesReturnId.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""ReturnedPurchaseProducts"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""PurchaseReturnId"" INTEGER REFERENCES ""PurchaseReturns""(""Id""),
                    ""ProductId"" INTEGER REFERENCES ""Products""(""Id""),
                    ""WarehouseId"" INTEGER REFERENCES ""Warehouses""(""Id""),
                    ""Quantity"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""UnitPrice"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""TotalPrice"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""Reason"" TEXT,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Description is already declared here, so the ADD COLUMN for it near the end of the
        // column steps does nothing on this table.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""ReadyProducts"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""Name"" VARCHAR(500) NOT NULL,
                    ""Description"" TEXT,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Each row pairs a ReadyProducts row with a Products row and a quantity. It needs both
        // tables created first.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""ReadyProductItems"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""ReadyProductId"" INTEGER REFERENCES ""ReadyProducts""(""Id""),
                    ""ProductId"" INTEGER REFERENCES ""Products""(""Id""),
                    ""Quantity"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // CreditCards and Cheques are created last. The ChequeId and CreditCardId columns added
        // later to the payment and expense tables are plain integers with no foreign key, so this
        // order does not affect them.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""CreditCards"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""CardName"" VARCHAR(200) NOT NULL,
                    ""CardNumber"" VARCHAR(50),
                    ""Balance"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // ChequeNumber is NOT NULL but not unique. BankId references Banks, and Status defaults to
        // 0.
        await ExecuteSafeAsync(context, @"
                CREATE TABLE IF NOT EXISTS ""Cheques"" (
                    ""Id"" SERIAL PRIMARY KEY,
                    ""ChequeNumber"" VARCHAR(100) NOT NULL,
                    ""Amount"" DECIMAL(18,2) NOT NULL DEFAULT 0,
                    ""DueDate"" TIMESTAMP WITH TIME ZONE,
                    ""Status"" INTEGER NOT NULL DEFAULT 0,
                    ""BankId"" INTEGER REFERENCES ""Banks""(""Id""),
                    ""CreatedDate"" TIMESTAMP WITH TIME ZONE,
                    ""CreatedBy"" TEXT,
                    ""ModifiedDate"" TIMESTAMP WITH TIME ZONE,
                    ""ModifiedBy"" TEXT
                )");

        // Seeds two roles with fixed ids. ON CONFLICT DO NOTHING with no target skips any row that
        // would break a unique constraint, here the Id key, so a rerun inserts nothing and raises
        // no error. A role already stored under the same Id is left exactly as it is, even if its
        // name differs. In each row the ConcurrencyStamp repeats the Id.
        await ExecuteSafeAsync(context, @"
                INSERT INTO ""AspNetRoles"" (""Id"", ""Name"", ""NormalizedName"", ""ConcurrencyStamp"")
                VALUES
                    ('cbc43a8e-f7bb-4445-baaf-1add431ffbbf', 'Administrator', 'ADMINISTRATOR', 'cbc43a8e-f7bb-4445-baaf-1add431ffbbf'),
                    ('cac43a6e-f7bb-4448-baaf-1add431ccbbf', 'Employee', 'EMPLOYEE', 'cac43a6e-f7bb-4448-baaf-1add431ccbbf')
                ON CONFLICT DO NOTHING");

        // From here on, ADD COLUMN IF NOT EXISTS adds columns missing from the CREATE statements,
        // so new and older databases end up with the same set. Each step does nothing once its
        // column exists. A column is nullable unless NOT NULL is written.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Warehouses"" ADD COLUMN IF NOT EXISTS ""Location"" VARCHAR(500)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Warehouses"" ADD COLUMN IF NOT EXISTS ""Image"" TEXT");

        await ExecuteSafeAsync(context, @"ALTER TABLE ""Categories"" ADD COLUMN IF NOT EXISTS ""Type"" VARCHAR(200)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Categories"" ADD COLUMN IF NOT EXISTS ""Image"" TEXT");

        // CompanyInfo gains Phone next to the existing PhoneNumber, and Image next to LogoImage.
        // These are separate columns, and nothing keeps their values in step.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""CompanyInfo"" ADD COLUMN IF NOT EXISTS ""ContactName"" VARCHAR(200)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""CompanyInfo"" ADD COLUMN IF NOT EXISTS ""Phone"" VARCHAR(50)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""CompanyInfo"" ADD COLUMN IF NOT EXISTS ""City"" VARCHAR(200)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""CompanyInfo"" ADD COLUMN IF NOT EXISTS ""Country"" VARCHAR(200)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""CompanyInfo"" ADD COLUMN IF NOT EXISTS ""PostalCode"" VARCHAR(20)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""CompanyInfo"" ADD COLUMN IF NOT EXISTS ""Website"" VARCHAR(500)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""CompanyInfo"" ADD COLUMN IF NOT EXISTS ""Notes"" TEXT");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""CompanyInfo"" ADD COLUMN IF NOT EXISTS ""CommercialRegister"" VARCHAR(100)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""CompanyInfo"" ADD COLUMN IF NOT EXISTS ""TaxCard"" VARCHAR(100)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""CompanyInfo"" ADD COLUMN IF NOT EXISTS ""Image"" TEXT");
        // CreatedAt is TIMESTAMP without time zone, which is a different column from CreatedDate,
        // which has time zone. Values in CreatedAt are read back exactly as written, with no
        // offset stored.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""CompanyInfo"" ADD COLUMN IF NOT EXISTS ""CreatedAt"" TIMESTAMP");

        // Customers and Suppliers get the same extra columns as each other. PreviousBalance
        // defaults to 0, which also fills existing rows when the column is added.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Customers"" ADD COLUMN IF NOT EXISTS ""ContactName"" VARCHAR(200)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Customers"" ADD COLUMN IF NOT EXISTS ""City"" VARCHAR(200)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Customers"" ADD COLUMN IF NOT EXISTS ""Country"" VARCHAR(200)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Customers"" ADD COLUMN IF NOT EXISTS ""PostalCode"" VARCHAR(20)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Customers"" ADD COLUMN IF NOT EXISTS ""Website"" VARCHAR(500)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Customers"" ADD COLUMN IF NOT EXISTS ""Notes"" TEXT");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Customers"" ADD COLUMN IF NOT EXISTS ""CommercialRegister"" VARCHAR(100)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Customers"" ADD COLUMN IF NOT EXISTS ""TaxCard"" VARCHAR(100)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Customers"" ADD COLUMN IF NOT EXISTS ""Image"" TEXT");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Customers"" ADD COLUMN IF NOT EXISTS ""PreviousBalance"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Customers"" ADD COLUMN IF NOT EXISTS ""CreatedAt"" TIMESTAMP");

        await ExecuteSafeAsync(context, @"ALTER TABLE ""Suppliers"" ADD COLUMN IF NOT EXISTS ""ContactName"" VARCHAR(200)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Suppliers"" ADD COLUMN IF NOT EXISTS ""City"" VARCHAR(200)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Suppliers"" ADD COLUMN IF NOT EXISTS ""Country"" VARCHAR(200)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Suppliers"" ADD COLUMN IF NOT EXISTS ""PostalCode"" VARCHAR(20)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Suppliers"" ADD COLUMN IF NOT EXISTS ""Website"" VARCHAR(500)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Suppliers"" ADD COLUMN IF NOT EXISTS ""Notes"" TEXT");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Suppliers"" ADD COLUMN IF NOT EXISTS ""CommercialRegister"" VARCHAR(100)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Suppliers"" ADD COLUMN IF NOT EXISTS ""TaxCard"" VARCHAR(100)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Suppliers"" ADD COLUMN IF NOT EXISTS ""Image"" TEXT");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Suppliers"" ADD COLUMN IF NOT EXISTS ""PreviousBalance"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Suppliers"" ADD COLUMN IF NOT EXISTS ""CreatedAt"" TIMESTAMP");

        // Datex and Datee are stored as VARCHAR(50), not as date types, so the database does no
        // date checking on them. Width, Height, Length and Weight keep four decimals, so 0.12345
        // is stored as 0.1235.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Products"" ADD COLUMN IF NOT EXISTS ""Type"" VARCHAR(50)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Products"" ADD COLUMN IF NOT EXISTS ""Datex"" VARCHAR(50)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Products"" ADD COLUMN IF NOT EXISTS ""Datee"" VARCHAR(50)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Products"" ADD COLUMN IF NOT EXISTS ""Details"" TEXT");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Products"" ADD COLUMN IF NOT EXISTS ""ImagePath"" TEXT");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Products"" ADD COLUMN IF NOT EXISTS ""Color"" VARCHAR(100)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Products"" ADD COLUMN IF NOT EXISTS ""Width"" DECIMAL(18,4)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Products"" ADD COLUMN IF NOT EXISTS ""Height"" DECIMAL(18,4)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Products"" ADD COLUMN IF NOT EXISTS ""Length"" DECIMAL(18,4)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Products"" ADD COLUMN IF NOT EXISTS ""Weight"" DECIMAL(18,4)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Products"" ADD COLUMN IF NOT EXISTS ""MinSalePrice"" DECIMAL(18,2)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Products"" ADD COLUMN IF NOT EXISTS ""ProfitMargin"" DECIMAL(18,2)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Products"" ADD COLUMN IF NOT EXISTS ""InitialStock"" DECIMAL(18,2) DEFAULT 0");
        // A NOT NULL column can be added to a table that already has rows only because the DEFAULT
        // fills those rows first. Without the DEFAULT, this step would fail on a non-empty table,
        // the error would be swallowed, and the column would not exist.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Products"" ADD COLUMN IF NOT EXISTS ""ProductType"" INTEGER NOT NULL DEFAULT 0");

        // DeliveryFee already exists on an Areas table made above, so only Capacity and
        // IsAvailable are new there. Existing rows get 0 and TRUE.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Areas"" ADD COLUMN IF NOT EXISTS ""Capacity"" INTEGER DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Areas"" ADD COLUMN IF NOT EXISTS ""IsAvailable"" BOOLEAN DEFAULT TRUE");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Areas"" ADD COLUMN IF NOT EXISTS ""DeliveryFee"" DECIMAL(18,2) DEFAULT 0");

        // DueDate here is TIMESTAMP without time zone, unlike Date. AreaId is a plain integer with
        // no foreign key, so the database does not check it against Areas.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ADD COLUMN IF NOT EXISTS ""DueDate"" TIMESTAMP");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ADD COLUMN IF NOT EXISTS ""AreaId"" INTEGER");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ADD COLUMN IF NOT EXISTS ""Type"" INTEGER DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ADD COLUMN IF NOT EXISTS ""ShippingCost"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ADD COLUMN IF NOT EXISTS ""TotalPrice"" DECIMAL(18,2) DEFAULT 0");
        // Quoted names are case-sensitive in PostgreSQL, so "Subtotal" is a new column beside the
        // "SubTotal" from the CREATE. The table ends with both. PaidAmount, RemainingAmount, Notes
        // and DeliveryFee already exist there, so those steps do nothing.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ADD COLUMN IF NOT EXISTS ""Subtotal"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ADD COLUMN IF NOT EXISTS ""PaidAmount"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ADD COLUMN IF NOT EXISTS ""RemainingAmount"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ADD COLUMN IF NOT EXISTS ""Notes"" TEXT");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ADD COLUMN IF NOT EXISTS ""DeliveryFee"" DECIMAL(18,2) DEFAULT 0");

        // ShippingId is added without a foreign key, unlike Invoices.ShippingId. PaidAmount,
        // RemainingAmount, Notes and Status already exist on a table made above.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Purchases"" ADD COLUMN IF NOT EXISTS ""DueDate"" TIMESTAMP");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Purchases"" ADD COLUMN IF NOT EXISTS ""ShippingCost"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Purchases"" ADD COLUMN IF NOT EXISTS ""ShippingId"" INTEGER");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Purchases"" ADD COLUMN IF NOT EXISTS ""TotalPrice"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Purchases"" ADD COLUMN IF NOT EXISTS ""Subtotal"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Purchases"" ADD COLUMN IF NOT EXISTS ""PaidAmount"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Purchases"" ADD COLUMN IF NOT EXISTS ""RemainingAmount"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Purchases"" ADD COLUMN IF NOT EXISTS ""Notes"" TEXT");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Purchases"" ADD COLUMN IF NOT EXISTS ""Status"" INTEGER DEFAULT 0");

        // Name, Phone, Address, DeliveryFee and AreaId come from the CREATE, so on such a table
        // only Type and DriverDetails are new. On an older table lacking them, Name arrives
        // nullable and AreaId without a foreign key.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Shippings"" ADD COLUMN IF NOT EXISTS ""Type"" INTEGER DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Shippings"" ADD COLUMN IF NOT EXISTS ""DriverDetails"" TEXT");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Shippings"" ADD COLUMN IF NOT EXISTS ""Name"" VARCHAR(200)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Shippings"" ADD COLUMN IF NOT EXISTS ""Phone"" VARCHAR(50)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Shippings"" ADD COLUMN IF NOT EXISTS ""Address"" VARCHAR(500)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Shippings"" ADD COLUMN IF NOT EXISTS ""DeliveryFee"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Shippings"" ADD COLUMN IF NOT EXISTS ""AreaId"" INTEGER");

        // Adding Date with DEFAULT NOW() stamps existing rows with the time this statement runs.
        // If Date already existed without a default, the SET DEFAULT step below supplies one, and
        // the UPDATE fills rows that are still null.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""SaleProducts"" ADD COLUMN IF NOT EXISTS ""Date"" TIMESTAMP WITH TIME ZONE DEFAULT NOW()");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""SaleProducts"" ADD COLUMN IF NOT EXISTS ""Details"" TEXT");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""SaleProducts"" ADD COLUMN IF NOT EXISTS ""ReadyProductId"" INTEGER");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""SaleProducts"" ADD COLUMN IF NOT EXISTS ""SalePrice"" DECIMAL(18,2) DEFAULT 0");
        // Needed for a Date column that existed before and had no default, since the ADD COLUMN
        // above skips an existing column and leaves its default untouched.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""SaleProducts"" ALTER COLUMN ""Date"" SET DEFAULT NOW()");
        await ExecuteSafeAsync(context, @"UPDATE ""SaleProducts"" SET ""Date"" = NOW() WHERE ""Date"" IS NULL");

        // Same Date handling as for SaleProducts: add with a default, make sure the default is
        // set, then fill nulls with the current time.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchaseProducts"" ADD COLUMN IF NOT EXISTS ""Date"" TIMESTAMP WITH TIME ZONE DEFAULT NOW()");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchaseProducts"" ADD COLUMN IF NOT EXISTS ""Details"" TEXT");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchaseProducts"" ADD COLUMN IF NOT EXISTS ""PurchasePrice"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchaseProducts"" ALTER COLUMN ""Date"" SET DEFAULT NOW()");
        await ExecuteSafeAsync(context, @"UPDATE ""PurchaseProducts"" SET ""Date"" = NOW() WHERE ""Date"" IS NULL");

        // ChequeId and CreditCardId are plain integers with no foreign key, so nothing checks them
        // against Cheques or CreditCards.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""InvoicePayments"" ADD COLUMN IF NOT EXISTS ""Date"" TIMESTAMP WITH TIME ZONE DEFAULT NOW()");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""InvoicePayments"" ADD COLUMN IF NOT EXISTS ""PaymentType"" INTEGER DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""InvoicePayments"" ADD COLUMN IF NOT EXISTS ""ChequeId"" INTEGER");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""InvoicePayments"" ADD COLUMN IF NOT EXISTS ""CreditCardId"" INTEGER");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""InvoicePayments"" ALTER COLUMN ""Date"" SET DEFAULT NOW()");
        await ExecuteSafeAsync(context, @"UPDATE ""InvoicePayments"" SET ""Date"" = NOW() WHERE ""Date"" IS NULL");

        // Unlike the other three Date columns, this one is TIMESTAMP without time zone and gets no
        // default here. Its default is set at the end. The later steps that convert Date to time
        // zone do not list this table, so it keeps this type.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchasePayments"" ADD COLUMN IF NOT EXISTS ""Date"" TIMESTAMP");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchasePayments"" ADD COLUMN IF NOT EXISTS ""PaymentType"" INTEGER DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchasePayments"" ADD COLUMN IF NOT EXISTS ""ChequeId"" INTEGER");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchasePayments"" ADD COLUMN IF NOT EXISTS ""CreditCardId"" INTEGER");
        // CashId and BankId already exist with foreign keys on a table made above, so these steps
        // only add plain integer columns to an older table that lacks them.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchasePayments"" ADD COLUMN IF NOT EXISTS ""CashId"" INTEGER");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchasePayments"" ADD COLUMN IF NOT EXISTS ""BankId"" INTEGER");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchasePayments"" ADD COLUMN IF NOT EXISTS ""Notes"" TEXT");

        // WarehouseId and CustomerId already exist on a table made above. Tax, Discount,
        // TotalPrice and Subtotal are added beside the existing Total and default to 0.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PriceQuotations"" ADD COLUMN IF NOT EXISTS ""DueDate"" TIMESTAMP");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PriceQuotations"" ADD COLUMN IF NOT EXISTS ""Tax"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PriceQuotations"" ADD COLUMN IF NOT EXISTS ""Discount"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PriceQuotations"" ADD COLUMN IF NOT EXISTS ""TotalPrice"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PriceQuotations"" ADD COLUMN IF NOT EXISTS ""Subtotal"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PriceQuotations"" ADD COLUMN IF NOT EXISTS ""WarehouseId"" INTEGER");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PriceQuotations"" ADD COLUMN IF NOT EXISTS ""CustomerId"" INTEGER");

        // WarehouseId and ReadyProductId have no foreign key, so nothing checks them against
        // Warehouses or ReadyProducts. Date is TIMESTAMP without time zone and has no default.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""QuotedProducts"" ADD COLUMN IF NOT EXISTS ""ReadyProductId"" INTEGER");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""QuotedProducts"" ADD COLUMN IF NOT EXISTS ""Details"" TEXT");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""QuotedProducts"" ADD COLUMN IF NOT EXISTS ""SalePrice"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""QuotedProducts"" ADD COLUMN IF NOT EXISTS ""Date"" TIMESTAMP");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""QuotedProducts"" ADD COLUMN IF NOT EXISTS ""WarehouseId"" INTEGER");

        // Total is added beside the TotalAmount from the CREATE. They are separate columns, and
        // nothing keeps them equal.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""SalesReturns"" ADD COLUMN IF NOT EXISTS ""Tax"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""SalesReturns"" ADD COLUMN IF NOT EXISTS ""Discount"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""SalesReturns"" ADD COLUMN IF NOT EXISTS ""Total"" DECIMAL(18,2) DEFAULT 0");

        // Same Tax, Discount and Total additions as for sales returns, on the purchase side.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchaseReturns"" ADD COLUMN IF NOT EXISTS ""Tax"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchaseReturns"" ADD COLUMN IF NOT EXISTS ""Discount"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchaseReturns"" ADD COLUMN IF NOT EXISTS ""Total"" DECIMAL(18,2) DEFAULT 0");

        // Image is TEXT here, as in the other tables that got Image later, not BYTEA like
        // Products.Image.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""ReadyProducts"" ADD COLUMN IF NOT EXISTS ""SalePrice"" DECIMAL(18,2) DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""ReadyProducts"" ADD COLUMN IF NOT EXISTS ""Image"" TEXT");

        // Price defaults to 0 for existing item rows and for inserts that leave it out.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""ReadyProductItems"" ADD COLUMN IF NOT EXISTS ""Price"" DECIMAL(18,2) DEFAULT 0");

        // EmployeeId is TEXT, the same type as AspNetUsers.Id, but it has no foreign key. CashId
        // and BankId already exist with foreign keys on a table made above.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Expenses"" ADD COLUMN IF NOT EXISTS ""Name"" VARCHAR(200)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Expenses"" ADD COLUMN IF NOT EXISTS ""Notes"" TEXT");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Expenses"" ADD COLUMN IF NOT EXISTS ""PaymentType"" INTEGER DEFAULT 0");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Expenses"" ADD COLUMN IF NOT EXISTS ""ChequeId"" INTEGER");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Expenses"" ADD COLUMN IF NOT EXISTS ""CreditCardId"" INTEGER");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Expenses"" ADD COLUMN IF NOT EXISTS ""CashId"" INTEGER");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Expenses"" ADD COLUMN IF NOT EXISTS ""BankId"" INTEGER");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Expenses"" ADD COLUMN IF NOT EXISTS ""EmployeeId"" TEXT");
        // Same rule as ProductType: the DEFAULT is what lets NOT NULL be added to a table that
        // already has rows.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Expenses"" ADD COLUMN IF NOT EXISTS ""Type"" INTEGER NOT NULL DEFAULT 0");
        // Description is already declared in the ReadyProducts CREATE, so this only matters for an
        // older table that lacks it.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""ReadyProducts"" ADD COLUMN IF NOT EXISTS ""Description"" TEXT");

        // The 28 names match every table created above except the AspNet ones. AspNetUsers gets
        // TenantId from its own CREATE and ALTER, and the other AspNet tables get none. A new
        // business table that needs TenantId has to be created above and also listed here.
        string[] tenantIdTables = new[] {
            "CompanyInfo",
            "Warehouses",
            "Categories",
            "Products",
            "Customers",
            "Suppliers",
            "Areas",
            "Shippings",
            "Invoices",
            "SaleProducts",
            "Purchases",
            "PurchaseProducts",
            "Cashes",
            "Banks",
            "CreditCards",
            "Cheques",
            "InvoicePayments",
            "PurchasePayments",
            "Expenses",
            "AuditLogs",
            "PriceQuotations",
            "QuotedProducts",
            "SalesReturns",
            "ReturnedProducts",
            "PurchaseReturns",
            "ReturnedPurchaseProducts",
            "ReadyProducts",
            "ReadyProductItems"
        };
        // Each pass is its own statement, so a failure on one table, such as a name with no
        // matching table, is swallowed and does not stop the rest.
        foreach (var tableName in tenantIdTables)
        {
            // The table name is spliced into the SQL text because PostgreSQL does not accept
            // identifiers as bind parameters. The double quotes keep the exact case, so an entry
            // must match the table name as created: "Invoices" works, while "invoices" names a
            // different, missing table, and that error is swallowed.
            await ExecuteSafeAsync(context, $@"ALTER TABLE ""{tableName}"" ADD COLUMN IF NOT EXISTS ""TenantId"" UUID");
        }

        // Converting a TIMESTAMP column to TIMESTAMP WITH TIME ZONE reads the stored values as
        // local time in the session's TimeZone setting. If the column already has that type, the
        // data is unchanged. A type change can rewrite the table under an exclusive lock.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""SaleProducts"" ALTER COLUMN ""Date"" TYPE TIMESTAMP WITH TIME ZONE USING ""Date""::TIMESTAMP WITH TIME ZONE");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""SaleProducts"" ALTER COLUMN ""Date"" SET DEFAULT NOW()");
        // With no WHERE clause, every row is written, though a row that has a Date keeps it. A row
        // with a null Date and a set CreatedDate takes CreatedDate; a row where both are null
        // takes the current time.
        await ExecuteSafeAsync(context, @"UPDATE ""SaleProducts"" SET ""Date"" = COALESCE(""Date"", ""CreatedDate"", NOW())");

        // Same convert, default and fill steps for the PurchaseProducts Date.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchaseProducts"" ALTER COLUMN ""Date"" TYPE TIMESTAMP WITH TIME ZONE USING ""Date""::TIMESTAMP WITH TIME ZONE");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchaseProducts"" ALTER COLUMN ""Date"" SET DEFAULT NOW()");
        await ExecuteSafeAsync(context, @"UPDATE ""PurchaseProducts"" SET ""Date"" = COALESCE(""Date"", ""CreatedDate"", NOW())");

        // Same steps for the InvoicePayments Date, whose default was already set when the column
        // was added.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""InvoicePayments"" ALTER COLUMN ""Date"" TYPE TIMESTAMP WITH TIME ZONE USING ""Date""::TIMESTAMP WITH TIME ZONE");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""InvoicePayments"" ALTER COLUMN ""Date"" SET DEFAULT NOW()");
        await ExecuteSafeAsync(context, @"UPDATE ""InvoicePayments"" SET ""Date"" = COALESCE(""Date"", ""CreatedDate"", NOW())");

        // Here the update only touches null Dates. Date was NOT NULL in the Invoices and Purchases
        // CREATE, so these updates only find rows on a table where the column accepts null.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""Date"" TYPE TIMESTAMP WITH TIME ZONE USING ""Date""::TIMESTAMP WITH TIME ZONE");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""Date"" SET DEFAULT NOW()");
        await ExecuteSafeAsync(context, @"UPDATE ""Invoices"" SET ""Date"" = COALESCE(""Date"", ""CreatedDate"", NOW()) WHERE ""Date"" IS NULL");

        await ExecuteSafeAsync(context, @"ALTER TABLE ""Purchases"" ALTER COLUMN ""Date"" TYPE TIMESTAMP WITH TIME ZONE USING ""Date""::TIMESTAMP WITH TIME ZONE");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Purchases"" ALTER COLUMN ""Date"" SET DEFAULT NOW()");
        await ExecuteSafeAsync(context, @"UPDATE ""Purchases"" SET ""Date"" = COALESCE(""Date"", ""CreatedDate"", NOW()) WHERE ""Date"" IS NULL");

        // Converting to DOUBLE PRECISION trades exact decimals for binary floating point. A price
        // of 19.99 is stored as the nearest double, so sums can differ from decimal arithmetic in
        // the last places. The UPDATE comes after SET DEFAULT and turns any nulls into 0.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""SaleProducts"" ALTER COLUMN ""SalePrice"" TYPE DOUBLE PRECISION USING ""SalePrice""::DOUBLE PRECISION");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""SaleProducts"" ALTER COLUMN ""SalePrice"" SET DEFAULT 0");
        await ExecuteSafeAsync(context, @"UPDATE ""SaleProducts"" SET ""SalePrice"" = 0 WHERE ""SalePrice"" IS NULL");

        // Quantity was NOT NULL in the CREATE, so on such a table the UPDATE finds nothing. The
        // NOT NULL rule is dropped further down.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""SaleProducts"" ALTER COLUMN ""Quantity"" TYPE DOUBLE PRECISION USING ""Quantity""::DOUBLE PRECISION");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""SaleProducts"" ALTER COLUMN ""Quantity"" SET DEFAULT 0");
        await ExecuteSafeAsync(context, @"UPDATE ""SaleProducts"" SET ""Quantity"" = 0 WHERE ""Quantity"" IS NULL");

        // Only PurchasePrice changes type here. UnitPrice and Total on the same table stay
        // DECIMAL(18,2), so code comparing them mixes the two kinds of number.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchaseProducts"" ALTER COLUMN ""PurchasePrice"" TYPE DOUBLE PRECISION USING ""PurchasePrice""::DOUBLE PRECISION");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchaseProducts"" ALTER COLUMN ""PurchasePrice"" SET DEFAULT 0");
        await ExecuteSafeAsync(context, @"UPDATE ""PurchaseProducts"" SET ""PurchasePrice"" = 0 WHERE ""PurchasePrice"" IS NULL");

        // If Amount is already DECIMAL(18,2), nothing changes. From another numeric type, values
        // round to two places, so 12.345 becomes 12.35. A value with more than 16 digits before
        // the point overflows, the statement fails, and the column keeps its old type.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""InvoicePayments"" ALTER COLUMN ""Amount"" TYPE DECIMAL(18,2) USING ""Amount""::DECIMAL(18,2)");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""InvoicePayments"" ALTER COLUMN ""Amount"" SET DEFAULT 0");
        await ExecuteSafeAsync(context, @"UPDATE ""InvoicePayments"" SET ""Amount"" = 0 WHERE ""Amount"" IS NULL");

        // Runs on every call. Any payment stored without an InvoiceId since the last run is
        // removed for good. It runs after the Amount conversion, so those rows were converted
        // before being deleted.
        await ExecuteSafeAsync(context, @"DELETE FROM ""InvoicePayments"" WHERE ""InvoiceId"" IS NULL");

        // Each Invoices money column gets the same three steps: allow null, default to 0, then
        // turn existing nulls into 0. Afterwards, an insert that leaves the column out stores 0,
        // while an insert that passes null explicitly stores null.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""DeliveryFee"" DROP NOT NULL");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""DeliveryFee"" SET DEFAULT 0");
        await ExecuteSafeAsync(context, @"UPDATE ""Invoices"" SET ""DeliveryFee"" = 0 WHERE ""DeliveryFee"" IS NULL");

        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""ShippingCost"" DROP NOT NULL");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""ShippingCost"" SET DEFAULT 0");
        await ExecuteSafeAsync(context, @"UPDATE ""Invoices"" SET ""ShippingCost"" = 0 WHERE ""ShippingCost"" IS NULL");

        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""Tax"" DROP NOT NULL");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""Tax"" SET DEFAULT 0");
        await ExecuteSafeAsync(context, @"UPDATE ""Invoices"" SET ""Tax"" = 0 WHERE ""Tax"" IS NULL");

        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""Discount"" DROP NOT NULL");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""Discount"" SET DEFAULT 0");
        await ExecuteSafeAsync(context, @"UPDATE ""Invoices"" SET ""Discount"" = 0 WHERE ""Discount"" IS NULL");

        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""SubTotal"" DROP NOT NULL");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""SubTotal"" SET DEFAULT 0");
        await ExecuteSafeAsync(context, @"UPDATE ""Invoices"" SET ""SubTotal"" = 0 WHERE ""SubTotal"" IS NULL");

        // Subtotal is handled apart from SubTotal because, being quoted names, they are two
        // different columns in the same table.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""Subtotal"" DROP NOT NULL");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""Subtotal"" SET DEFAULT 0");
        await ExecuteSafeAsync(context, @"UPDATE ""Invoices"" SET ""Subtotal"" = 0 WHERE ""Subtotal"" IS NULL");

        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""Total"" DROP NOT NULL");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""Total"" SET DEFAULT 0");
        await ExecuteSafeAsync(context, @"UPDATE ""Invoices"" SET ""Total"" = 0 WHERE ""Total"" IS NULL");

        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""TotalPrice"" DROP NOT NULL");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""TotalPrice"" SET DEFAULT 0");
        await ExecuteSafeAsync(context, @"UPDATE ""Invoices"" SET ""TotalPrice"" = 0 WHERE ""TotalPrice"" IS NULL");

        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""PaidAmount"" DROP NOT NULL");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""PaidAmount"" SET DEFAULT 0");
        await ExecuteSafeAsync(context, @"UPDATE ""Invoices"" SET ""PaidAmount"" = 0 WHERE ""PaidAmount"" IS NULL");

        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""RemainingAmount"" DROP NOT NULL");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""Invoices"" ALTER COLUMN ""RemainingAmount"" SET DEFAULT 0");
        await ExecuteSafeAsync(context, @"UPDATE ""Invoices"" SET ""RemainingAmount"" = 0 WHERE ""RemainingAmount"" IS NULL");

        // Quantity and SalePrice now accept null. The default of 0 set earlier still applies when
        // an insert leaves them out.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""SaleProducts"" ALTER COLUMN ""Quantity"" DROP NOT NULL");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""SaleProducts"" ALTER COLUMN ""SalePrice"" DROP NOT NULL");

        // With NOT NULL dropped and a NOW() default, a payment insert that leaves PaymentDate out
        // gets the current time instead of failing.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""InvoicePayments"" ALTER COLUMN ""PaymentDate"" DROP NOT NULL");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""InvoicePayments"" ALTER COLUMN ""PaymentDate"" SET DEFAULT NOW()");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""InvoicePayments"" ALTER COLUMN ""Date"" DROP NOT NULL");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""InvoicePayments"" ALTER COLUMN ""Date"" SET DEFAULT NOW()");

        // This is where PurchasePayments.Date first gets a default. The column stays TIMESTAMP
        // without time zone, so NOW() is stored in the session's local time with no offset.
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchasePayments"" ALTER COLUMN ""PaymentDate"" DROP NOT NULL");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchasePayments"" ALTER COLUMN ""PaymentDate"" SET DEFAULT NOW()");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchasePayments"" ALTER COLUMN ""Date"" DROP NOT NULL");
        await ExecuteSafeAsync(context, @"ALTER TABLE ""PurchasePayments"" ALTER COLUMN ""Date"" SET DEFAULT NOW()");
    }

    /// <summary>
    /// Runs one SQL statement and discards any error the server reports for it, so a failed step
    /// never stops the ones after it. Nothing reports which steps took effect: a wrong column name
    /// and a failed cast look like success to the caller. Not reaching the server, such as a lost
    /// connection, throws to the caller.
    /// </summary>
    private static async Task ExecuteSafeAsync(AppDbContext context, string sql)
    {
        // The method opens no transaction, so with none open on the context each statement commits
        // or rolls back on its own. A failed ALTER leaves earlier steps in place, and the
        // connection keeps taking statements. Inside an open transaction, PostgreSQL would reject
        // every statement after the first error until a rollback, so all later steps would also
        // fail.
        try
        {
            // The affected-row count is discarded. A command timeout raises a different Npgsql
            // exception, not PostgresException, so a slow type change on a large table that runs
            // past the timeout ends the whole run at that step.
            await context.Database.ExecuteSqlRawAsync(sql);
        }
        catch (PostgresException)
        {
        }
    }
}
