/*
 * Supplies the built-in rule configuration and rewrites rule values to match the model. RuleOps
 * caches the model definition on first request. It also builds a RuleModelConfig that maps
 * rule-text terms to one or more entity filters and maps the road terms' 净宽度 to 路宽.
 * RuleValueMapping walks a rule's If and Then clauses. For each comparison whose left side is an
 * enum-backed entity attribute, it replaces the textual right-hand value with the enum's integer.
 * The enum table is built once by reflection and keyed by each enum's Description attribute.
 */
using FENBEVO.DesignRule;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace FENBEVO.IDBAlgorithm
{
    public static class RuleOps
    {
        private static ModelDefInfo m_model = null;
        /// <summary>
        /// Filled on the first call and reused for every later call.
        /// </summary>
        public static ModelDefInfo GetModelDef()
        {
            return m_model ?? (m_model = TypeUtility.GetModelDefInfo());
        }

        public static RuleModelConfig GetDefault()
        {
            // Each key is a term that may appear in rule text and carries one or more EntityConfig
            // filters. For example, 住宅 has one filter on the main function and one on a name
            // containing 住宅. The three road terms share the same 地块道路 entity and the same width
            // mapping.
            RuleModelConfig rmc = new RuleModelConfig()
            {
                EntityMaps =
                {
                    { "首层", new List<EntityConfig>{ GetFirstStorey() } },
                    { "建筑", new List<EntityConfig>{ GetBuildingAlias() } },
                    { "住宅", new List<EntityConfig>{ GetBuilding(), GetBuilding2() } },
                    { "一类高层民用建筑", new List<EntityConfig>{ GetHighBuilding1(), GetHighBuilding2() } },
                    { "老年人照料设施", new List<EntityConfig>{ GetElderBuilding() }},
                    { "消防车道", new List<EntityConfig>{ GetLandRoad() } },
                    { "单车道路", new List<EntityConfig>{ GetLandRoad() } },
                    { "道路", new List<EntityConfig>{ GetLandRoad() } },
                },
                PropMaps =
                {
                    { "消防车道", GetLandProps() },
                    { "单车道路", GetLandProps() },
                    { "道路", GetLandProps() },
                }
            };

            return rmc;
        }

        private static EntityConfig GetFirstStorey()
        {
            EntityConfig ec = new EntityConfig()
            {
                Entity = "楼层",
                Props =
                {
                    new PropertyValueConfig{ Prop = "楼层编号", Op = "=", Value = "1" }
                }
            };
            return ec;
        }

        private static EntityConfig GetBuilding()
        {
            EntityConfig ec = new EntityConfig()
            {
                Entity = "建筑单体",
                Props =
                {
                    new PropertyValueConfig{ Prop = "主功能类别", Op = "=", Value = "住宅"}
                }
            };
            return ec;
        }

        private static EntityConfig GetBuilding2()
        {
            EntityConfig ec = new EntityConfig()
            {
                Entity = "建筑单体",
                Props =
                {
                    new PropertyValueConfig{ Prop = "建筑名称", Op = "contains", Value = "住宅"}
                }
            };
            return ec;
        }

        private static EntityConfig GetBuildingAlias()
        {
            EntityConfig ec = new EntityConfig()
            {
                Entity = "建筑单体"
            };
            return ec;
        }

        private static EntityConfig GetHighBuilding1()
        {
            EntityConfig ec = new EntityConfig()
            {
                Entity = "建筑单体",
                Props =
                {
                    new PropertyValueConfig{ Prop = "建筑高度", Op = ">=", Value = "27m"},
                    new PropertyValueConfig{ Prop = "主功能类别", Op = "=", Value = "住宅"}
                }
            };
            return ec;
        }

        private static EntityConfig GetHighBuilding2()
        {
            EntityConfig ec = new EntityConfig()
            {
                Entity = "建筑单体",
                Props =
                {
                    new PropertyValueConfig{ Prop = "建筑高度", Op = ">=", Value = "24m"},
                    new PropertyValueConfig{ Prop = "主功能类别", Op = "!=", Value = "住宅"}
                }
            };
            return ec;
        }

        private static EntityConfig GetElderBuilding()
        {
            EntityConfig ec = new EntityConfig()
            {
                Entity = "建筑单体",
                Props =
                {
                    new PropertyValueConfig{ Prop = "主功能类别", Op = "=", Value = "老年人照料设施"}
                }
            };
            return ec;
        }

        private static EntityConfig GetWoodBuilding()
        {
            EntityConfig ec = new EntityConfig()
            {
                Entity = "建筑单体",
                Props =
                {
                    new PropertyValueConfig{ Prop = "建筑名称", Op = "contains", Value = "木结构"}
                }
            };
            return ec;
        }

        private static EntityConfig GetLandRoad()
        {
            EntityConfig ec = new EntityConfig()
            {
                Entity = "地块道路"
            };
            return ec;
        }

        private static EntityPropertyMapping GetLandProps()
        {
            EntityPropertyMapping epm = new EntityPropertyMapping
            {
                Entity = "地块道路",
                PropMaps = { { "净宽度", "路宽" } }
            };

            return epm;
        }
    }

    public class RuleValueMapping
    {
        readonly ModelDefInfo m_model;
        /// <summary>
        /// Shared by every instance and filled once by GetEnumTypes, while the model passed to the
        /// constructor belongs to each instance.
        /// </summary>
        private static Dictionary<string, Type> m_enumTypes = null;

        public RuleValueMapping(ModelDefInfo model)
        {
            m_model = model;
        }

        /// <summary>
        /// Returns false only for a null rule. Otherwise each present clause is mapped in place and
        /// the result is true, whatever the clause mappers return.
        /// </summary>
        public bool MapValue(Rule rule)
        {
            if (rule == null)
                return false;

            if (rule.If != null)
            {
                MapClause(rule.If);
            }

            if (rule.Then != null)
            {
                MapClause(rule.Then);
            }

            return true;
        }

        bool MapClause(Clause clause)
        {
            // Only EOS and LOR entries are handled; values of any other type in the clause are
            // left untouched.
            foreach(var ot in clause.Values)
            {
                if (ot is EOS eos)
                {
                    MapEOS(eos);
                }
                else if (ot is LOR lor)
                {
                    MapLOR(lor);
                }
            }

            return true;
        }

        bool MapEOS(EOS eos)
        {
            return true;
        }

        bool MapLOR(LOR lor)
        {
            // A comparison whose left side is EOS goes to MapEOS and is not examined further.
            if (lor.Left is EOS leftEos)
                return MapEOS(leftEos);

            if (lor.Left is EntityAttribute entityAttr)
            {
                Type enumType = GetEnumPropType(entityAttr);
                // Returns false when the attribute isn't an enum property of a known entity, and
                // the rule value keeps its text.
                if (enumType == null)
                    return false;

                if (lor.Right is AttributeValue av)
                {
                    // The right-hand text is converted with ToEnumValue on the enum type. On
                    // success it becomes the member's integer as a string and its type is set to
                    // number, so a member whose value is 2 turns into "2". A null conversion
                    // leaves the text unchanged.
                    var enumVal = IDBCommon.DataFilter.ToEnumValue(enumType, av.Name);
                    if (enumVal != null)
                    {
                        av.Name = Convert.ToInt32(enumVal).ToString();
                        av.Type = "number";
                    }
                }
            }

            return true;
        }

        static Dictionary<string, Type> GetEnumTypes()
        {
            if(m_enumTypes == null)
            {
                m_enumTypes = new Dictionary<string, Type>();
                // Scans the exported types of the assembly that holds EnumUtils and registers only
                // enums with a DescriptionAttribute, keyed by that description. Two enums with the
                // same description make Add throw.
                Type[] types = typeof(EnumUtils).Assembly.GetExportedTypes();
                foreach (Type type in types)
                {
                    if (type.IsEnum)
                    {
                        DescriptionAttribute description = type.GetCustomAttributes(false).OfType<DescriptionAttribute>().FirstOrDefault();
                        if (description != null)
                        {
                            m_enumTypes.Add(description.Description, type);
                        }
                    }
                }
            }

            return m_enumTypes;
        }

        Type GetEnumPropType(EntityAttribute ea)
        {
            // Finds the entity by name, then the attribute by name, and requires IsEnum. The
            // property's EnumType string must exactly match a DescriptionAttribute text to be
            // found, and any miss along the way returns null.
            var tm = m_model.Types.FirstOrDefault(c => c.Name == ea.Entity);
            if (tm == null)
                return null;
            var paro = tm.Props.FirstOrDefault(c => c.Name == ea.Attribute);
            if (paro == null)
                return null;
            if (!paro.IsEnum)
                return null;
            var enumTypeDesc = paro.EnumType;
            Dictionary<string, Type> enumMap = GetEnumTypes();
            if(enumMap.TryGetValue(enumTypeDesc, out Type enumType))
            {
                return enumType;
            }

            return null;
        }
    }
}
