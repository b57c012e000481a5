// Stand-in for the model-checking platform (FENBEVO.IDBModel.Utils): the definition of the model's
// entity types as the rules name them, read by reflection from FENBEVO.IDBModel.DataDefinition. An
// entity or property is named by its [DisplayName], else by its CLR name; an enum type by its
// [Description], else by its CLR name.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBModel.Utils
{
    /// <summary>The model's entity types.</summary>
    public class ModelDefInfo
    {
        public List<EntityDefInfo> Types { get; set; } = new List<EntityDefInfo>();
    }

    /// <summary>An entity type and its properties.</summary>
    public class EntityDefInfo
    {
        public string Name { get; set; }

        public List<PropertyDefInfo> Props { get; set; } = new List<PropertyDefInfo>();
    }

    /// <summary>A property; for an enum property, EnumType names the enum type.</summary>
    public class PropertyDefInfo
    {
        public string Name { get; set; }

        public bool IsEnum { get; set; }

        public string EnumType { get; set; }
    }

    public static class TypeUtility
    {
        /// <summary>Every public entity class of FENBEVO.IDBModel.DataDefinition (IDBObject and its subclasses).</summary>
        public static ModelDefInfo GetModelDefInfo()
        {
            var info = new ModelDefInfo();
            var baseType = typeof(IDBObject);
            foreach (var type in baseType.Assembly.GetExportedTypes())
            {
                if (!type.IsClass || type.Namespace != baseType.Namespace || !baseType.IsAssignableFrom(type))
                {
                    continue;
                }
                var entity = new EntityDefInfo { Name = GetDisplayName(type, type.Name) };
                foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    var propType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    entity.Props.Add(new PropertyDefInfo
                    {
                        Name = GetDisplayName(prop, prop.Name),
                        IsEnum = propType.IsEnum,
                        EnumType = propType.IsEnum ? propType.GetCustomAttribute<DescriptionAttribute>()?.Description ?? propType.Name : null,
                    });
                }
                info.Types.Add(entity);
            }
            return info;
        }

        private static string GetDisplayName(MemberInfo member, string fallback)
        {
            return member.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? fallback;
        }
    }

    /// <summary>Marks the assembly that holds the model's enums.</summary>
    public static class EnumUtils
    {
    }
}
