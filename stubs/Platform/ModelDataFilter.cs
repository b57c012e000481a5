// Stand-in for the model-checking platform: it reads a building model from the model file (one JSON
// object, for each entity type of FENBEVO.IDBModel.DataDefinition an array of its objects) and
// answers the inspectors' queries from it.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using FENBEVO.IDBModel.DataDefinition;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FENBEVO.IDBCommon
{
    /// <summary>The building model loaded from a model file.</summary>
    public class ModelDataFilter : IDataFilter
    {
        private const string EntityNamespace = "FENBEVO.IDBModel.DataDefinition.";

        private readonly List<object> _objects;

        public ModelDataFilter(IEnumerable<object> objects)
        {
            _objects = objects.ToList();
        }

        /// <summary>Every object of the model, in file order.</summary>
        public IReadOnlyList<object> Objects => _objects;

        public static ModelDataFilter Load(string path)
        {
            return Parse(File.ReadAllText(path));
        }

        public static ModelDataFilter Parse(string json)
        {
            var serializer = JsonSerializer.CreateDefault();
            var objects = new List<object>();
            foreach (var property in JObject.Parse(json).Properties())
            {
                var type = typeof(IDBObject).Assembly.GetType(EntityNamespace + property.Name);
                if (type == null)
                {
                    throw new InvalidDataException($"The model file names an unknown entity type '{property.Name}'.");
                }
                if (property.Value is not JArray items)
                {
                    throw new InvalidDataException($"'{property.Name}' must be an array of objects.");
                }
                objects.AddRange(items.Select(item => item.ToObject(type, serializer)));
            }
            return new ModelDataFilter(objects);
        }

        public List<T> Get<T>()
        {
            return _objects.OfType<T>().ToList();
        }

        public Dictionary<long, T> GetDict<T>()
        {
            return _objects.OfType<T>().ToDictionary(o => ((IDBObject)(object)o).Id);
        }

        /// <summary>
        /// The objects whose entity type has the name or the [DisplayName] (e.g. "地块"), or the
        /// spaces that 阳台空间 (balconies) and 屋顶空间 (roofs) name; a name of no entity type throws.
        /// </summary>
        public IEnumerable<object> GetModels(string typeName)
        {
            if (typeName == "阳台空间")
            {
                return this.GetSpaces(SpaceCategory.Balcony, SpaceCategory.BalconyRoom, SpaceCategory.BalconySpace);
            }
            if (typeName == "屋顶空间")
            {
                return this.GetSpaces(SpaceCategory.Roof, SpaceCategory.RoofWalkableArea);
            }
            if (!typeof(IDBObject).Assembly.GetExportedTypes().Any(t => t.IsClass && t.FullName == EntityNamespace + t.Name && typeof(IDBObject).IsAssignableFrom(t)
                && (t.Name == typeName || t.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName == typeName)))
            {
                throw new KeyNotFoundException($"No entity type is named '{typeName}'.");
            }
            return _objects.Where(o => o.GetType().Name == typeName || o.GetType().GetCustomAttribute<DisplayNameAttribute>()?.DisplayName == typeName);
        }

        public BuildingInfo GetDefaultBuildingInfo()
        {
            return _objects.OfType<BuildingInfo>().FirstOrDefault();
        }
    }
}
