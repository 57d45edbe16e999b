/*
 * Registers the database context and the permission-based authorization services, and creates the
 * database during registration, before the host's own service provider exists.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using POS.Persistence.Context;
using POS.Persistence.Helpers.Filters;

namespace POS.Persistence;

public static class PersistenceDependencies
{
    public static IServiceCollection AddPersistenceDependencies(this IServiceCollection services)
    {
        services.AddDbContext<AppDbContext>();

        // A throwaway provider resolves the context registered above so the database exists at
        // startup; both are disposed here, so the host never reuses this context.
        using (var serviceProvider = services.BuildServiceProvider())
        {
            using var dbContext = serviceProvider.GetRequiredService<AppDbContext>();
            dbContext.Database.EnsureCreated();
        }

        // Registrar políticas de autorización dinámicas
        services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
        services.AddScoped<IAuthorizationHandler, PermissionAuthorizationHandler>();

        return services;
    }
}
