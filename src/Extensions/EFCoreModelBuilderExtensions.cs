/*
 * Adds entity types to an EF Core model by scanning assemblies for public, concrete classes
 * assignable to a given base type. Two variants keep only types in one exact namespace. The delete
 * convention turns cascading foreign keys into restricting ones. It only sees keys already in the
 * model, so call it after the entities are registered.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using System.Reflection;

namespace Valmedex.Corelib.Extensions;

public static class EFCoreModelBuilderExtensions
{
    public static void RegisterAllEntities(
        this ModelBuilder modelBuilder,
        Type EntitiyType,
        params Assembly[] assemblies)
    {
        var types = assemblies
            .SelectMany(a => a.GetExportedTypes())
            .Where(c => c.IsClass && !c.IsAbstract && c.IsPublic && EntitiyType.IsAssignableFrom(c));
        foreach (var type in types)
        {
            modelBuilder.Entity(type);
        }
    }

    public static void RegisterIPMAllEntities(
        this ModelBuilder modelBuilder,
        Type EntitiyType,
        params Assembly[] assemblies)
    {

        var types = assemblies
            .SelectMany(a => a.GetExportedTypes())
            .Where(c =>
            c.IsClass && !c.IsAbstract && c.IsPublic && c.Namespace == "Core.Domain.Entities.IPM" &&
            EntitiyType.IsAssignableFrom(c));
        foreach (var type in types)
        {
            modelBuilder.Entity(type);
        }
    }
    public static void RegisterTradeEntities(
        this ModelBuilder modelBuilder,
        Type EntitiyType,
        params Assembly[] assemblies)
    {

        var types = assemblies
            .SelectMany(a => a.GetExportedTypes())
            .Where(c =>
            c.IsClass && !c.IsAbstract && c.IsPublic && c.Namespace == "Core.Domain.Entities.Trades" &&
            EntitiyType.IsAssignableFrom(c));
        foreach (var type in types)
        {
            modelBuilder.Entity(type);
        }
    }

    public static void AddRestrictDeleteBehaviorConvention(this ModelBuilder modelBuilder)
    {
        // Ownership keys keep cascade, since owned types are deleted together with their owner.
        foreach (var fk in modelBuilder.Model.GetEntityTypes().SelectMany(t => t.GetForeignKeys()).Where(fk => !fk.IsOwnership && fk.DeleteBehavior == DeleteBehavior.Cascade))
            fk.DeleteBehavior = DeleteBehavior.Restrict;
    }
}
