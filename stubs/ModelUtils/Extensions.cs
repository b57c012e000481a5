// Stand-in for the model-checking platform (FENBEVO.IDBModel.Extensions): extensions of the model's
// entities and properties, which the platform collects from the providers in the assemblies it is
// given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FENBEVO.IDBModel.Extensions
{
    /// <summary>An extension of a model entity.</summary>
    public interface IEntityExtension
    {
    }

    /// <summary>An extension of a model entity's properties.</summary>
    public interface IEntityPropertyExtension
    {
    }

    public interface IEntityExtensionProvider
    {
        IEnumerable<IEntityExtension> GetExtensions();
    }

    public interface IEntityPropertyExtensionProvider
    {
        IEnumerable<IEntityPropertyExtension> GetExtensions();
    }

    /// <summary>The platform's own entity extensions (none in this stand-in).</summary>
    public class DefaultEntityExtensionProvider : IEntityExtensionProvider
    {
        public IEnumerable<IEntityExtension> GetExtensions()
        {
            return new List<IEntityExtension>();
        }
    }

    /// <summary>The model's extensions, from every provider class found in the given assemblies.</summary>
    public class DataModelProvider
    {
        private DataModelProvider(List<IEntityExtension> entityExtensions, List<IEntityPropertyExtension> propertyExtensions)
        {
            EntityExtensions = entityExtensions;
            PropertyExtensions = propertyExtensions;
        }

        public IReadOnlyList<IEntityExtension> EntityExtensions { get; }

        public IReadOnlyList<IEntityPropertyExtension> PropertyExtensions { get; }

        public static DataModelProvider CreateInstanceWithExtensionAssemblies(params Assembly[] assemblies)
        {
            var providerTypes = assemblies.Distinct()
                .SelectMany(a => a.GetTypes())
                .Where(t => t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .ToList();
            var entityExtensions = providerTypes
                .Where(t => typeof(IEntityExtensionProvider).IsAssignableFrom(t))
                .SelectMany(t => ((IEntityExtensionProvider)Activator.CreateInstance(t)).GetExtensions())
                .ToList();
            var propertyExtensions = providerTypes
                .Where(t => typeof(IEntityPropertyExtensionProvider).IsAssignableFrom(t))
                .SelectMany(t => ((IEntityPropertyExtensionProvider)Activator.CreateInstance(t)).GetExtensions())
                .ToList();
            return new DataModelProvider(entityExtensions, propertyExtensions);
        }
    }
}
