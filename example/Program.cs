// Usage: dotnet run --project example [<PostgreSQL connection string> [<schema>]]
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using POS.Persistence;
using POS.Persistence.Context;
using POS.Persistence.Services;

// The host's part: logging and authorization come from the host, persistence from the library.
var services = new ServiceCollection();
// Logging and authorization are registered before the persistence services, which rely on the host
// for them.
services.AddLogging();
services.AddAuthorizationCore();
services.AddPersistenceDependencies();
using var provider = services.BuildServiceProvider();
// Services resolved below come from this scope and are disposed with it.
using var scope = provider.CreateScope();

Console.WriteLine($"Local database: {DatabaseConfigService.GetSqlitePath()}");

// No policy of this name is added, so the user's "Permission" claims decide it, as
// RegistrationTests checks.
const string policy = "Products.View";
var authorization = scope.ServiceProvider.GetRequiredService<IAuthorizationService>();
// A non-empty authentication type makes the identity authenticated, and the claim value must equal
// the policy name exactly.
var withClaim = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("Permission", policy) }, "example"));
var withoutClaim = new ClaimsPrincipal(new ClaimsIdentity(Array.Empty<Claim>(), "example"));
foreach (var (name, user) in new[] { ("with the claim", withClaim), ("without the claim", withoutClaim) })
{
    var result = await authorization.AuthorizeAsync(user, policy);
    Console.WriteLine($"{policy}, user {name}: {(result.Succeeded ? "allowed" : "refused")}");
}

// Without arguments nothing touches PostgreSQL, and only the local file path is shown.
if (args.Length > 0)
{
    // A null schema leaves it to any Search Path in the string, and the call also writes the
    // settings to a file.
    DatabaseConfigService.SetPostgreSqlConnection(args[0], args.Length > 1 ? args[1] : null);
    // Resolved after the switch, because the context picks its provider when it is made.
    var context = scope.ServiceProvider.GetRequiredService<AppDbContext>();
    await PostgreSqlTableCreator.CreateTablesAsync(context);
    Console.WriteLine($"PostgreSQL tables brought up to date in schema {DatabaseConfigService.DatabaseSchema ?? "public"}");
}
