// Stand-in for the model-checking platform (FENBEVO.DesignRule): the rule configuration, which tells
// the platform what a rule's entity and property names mean in the model (aliases of entities with
// property filters, renamed properties).
using System.Collections.Generic;

namespace FENBEVO.DesignRule
{
    /// <summary>Rule entity name to the model entities it stands for, and per entity its property names.</summary>
    public class RuleModelConfig
    {
        public Dictionary<string, List<EntityConfig>> EntityMaps { get; set; } = new Dictionary<string, List<EntityConfig>>();

        public Dictionary<string, EntityPropertyMapping> PropMaps { get; set; } = new Dictionary<string, EntityPropertyMapping>();
    }

    /// <summary>A model entity, narrowed by property conditions that all hold.</summary>
    public class EntityConfig
    {
        public string Entity { get; set; }

        public List<PropertyValueConfig> Props { get; set; } = new List<PropertyValueConfig>();
    }

    /// <summary>A property condition, e.g. 建筑高度 >= 27m.</summary>
    public class PropertyValueConfig
    {
        public string Prop { get; set; }

        public string Op { get; set; }

        public string Value { get; set; }
    }

    /// <summary>Rule property name to model property name, for one model entity.</summary>
    public class EntityPropertyMapping
    {
        public string Entity { get; set; }

        public Dictionary<string, string> PropMaps { get; set; } = new Dictionary<string, string>();
    }
}
