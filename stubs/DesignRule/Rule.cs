// Stand-in for the model-checking platform (FENBEVO.DesignRule): the rule language in which the
// platform hands a clause's requirements to an inspector. A rule is "If clause, Then clause"; a
// clause is a list of LORs (left op right, e.g. "疏散走道 净宽度 >= 1.1 m") joined by "and"/"or".
// The types read from a plain JSON file (see RuleJsonConverter).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FENBEVO.DesignRule
{
    /// <summary>One requirement of a clause: its text, its issue level and its rules.</summary>
    public class SubItem
    {
        public string Content { get; set; }

        public string IssueLevel { get; set; }

        public List<Rule> RuleItems { get; set; } = new List<Rule>();
    }

    /// <summary>If the If clause holds for a model object, the Then clause must hold too.</summary>
    public class Rule
    {
        public Clause If { get; set; }

        public Clause Then { get; set; }

        /// <summary>
        /// Brings every clause value into "left op right" form: a bare relation (EOS, "户门 直通 疏散走道")
        /// becomes "EOS = true", and an op compared with a bool value takes that truth as its BoolValue.
        /// </summary>
        public void ConvertClauseValue2LOR()
        {
            foreach (var clause in new[] { If, Then })
            {
                if (clause?.Values == null)
                {
                    continue;
                }
                for (int i = 0; i < clause.Values.Count; i++)
                {
                    var value = clause.Values[i];
                    if (value is EOS eos)
                    {
                        value = new LOR
                        {
                            Left = eos,
                            Op = new Op { Name = "=", Type = "compare_op" },
                            Right = new AttributeValue { Name = "true", Type = "bool" },
                        };
                        clause.Values[i] = value;
                    }
                    if (value.Right is AttributeValue av && av.Type == "bool" && value.Op != null && value.Op.BoolValue == null)
                    {
                        bool isEqualOp = value.Op.Name == "=" || value.Op.Name == "==";
                        value.Op.BoolValue = isEqualOp == (av.Name == "true");
                    }
                }
            }
        }
    }

    /// <summary>The values of an If or Then, joined by Ops ("and"/"or") in order.</summary>
    public class Clause
    {
        public List<LOR> Values { get; set; } = new List<LOR>();

        public List<string> Ops { get; set; } = new List<string>();

        public bool HasValue()
        {
            return Values != null && Values.Count > 0;
        }

        /// <summary>The first joining op; a clause without ops is a conjunction ("and").</summary>
        public string GetFirstOrDefaultOp()
        {
            return Ops?.FirstOrDefault() ?? "and";
        }
    }

    /// <summary>What may stand left of a LOR's op.</summary>
    [JsonConverter(typeof(RuleJsonConverter))]
    public interface ILeftValue
    {
    }

    /// <summary>What may stand right of a LOR's op.</summary>
    [JsonConverter(typeof(RuleJsonConverter))]
    public interface IRightValue
    {
    }

    /// <summary>An operator: a comparison (">=", "=", "contains") or a relation ("属于", "设置", "至..垂直高度").</summary>
    [JsonConverter(typeof(RuleJsonConverter))]
    public class Op
    {
        public string Name { get; set; }

        /// <summary>Kind of the op, e.g. "compare_op", "belongTo", "take".</summary>
        public string Type { get; set; }

        /// <summary>The truth the op asserts; false negates it, null leaves it plain.</summary>
        public bool? BoolValue { get; set; }
    }

    /// <summary>Something with an op between two sides.</summary>
    public abstract class OpTriple
    {
        public Op Op { get; set; }
    }

    /// <summary>Left op right, e.g. "疏散走道 净宽度 >= 1.1 m".</summary>
    [JsonConverter(typeof(RuleJsonConverter))]
    public class LOR : OpTriple
    {
        public ILeftValue Left { get; set; }

        public IRightValue Right { get; set; }
    }

    /// <summary>
    /// Entity op sub-entity, e.g. "户门 直通 疏散走道": a LOR whose left is the entity and whose right
    /// is the sub-entity.
    /// </summary>
    public class EOS : LOR, ILeftValue, IRightValue
    {
        public EntityRelation Entity
        {
            get => Left as EntityRelation;
            set => Left = value;
        }

        public EntityRelation SubEntity
        {
            get => Right as EntityRelation;
            set => Right = value;
        }
    }

    /// <summary>An entity of the rule, maybe with a relation that qualifies it ("台阶 两侧").</summary>
    public class EntityRelation : ILeftValue, IRightValue
    {
        public string Entity { get; set; }

        public string Relation { get; set; }

        public string GetMainEntity()
        {
            return Entity;
        }
    }

    /// <summary>An attribute of an entity, e.g. "疏散走道 净宽度".</summary>
    public class EntityAttribute : EntityRelation
    {
        public string Attribute { get; set; }
    }

    /// <summary>A plain entity, e.g. "疏散走道".</summary>
    public class EntityObject : EntityRelation
    {
    }

    /// <summary>A value: Name is its text ("1.1", "true", "住宅"), Type "number", "string" or "bool".</summary>
    public class AttributeValue : IRightValue
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Unit { get; set; }
    }

    /// <summary>
    /// Reads the rule types from plain JSON, choosing the type by the keys an object has: "Left" a
    /// LOR, "SubEntity" an EOS, "Attribute" an EntityAttribute, "Relation" an EntityRelation,
    /// "Entity" an EntityObject, else an AttributeValue. A string stands for an Op's name or an
    /// entity's name.
    /// </summary>
    public class RuleJsonConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof(ILeftValue).IsAssignableFrom(objectType) || typeof(IRightValue).IsAssignableFrom(objectType) ||
                typeof(LOR).IsAssignableFrom(objectType) || objectType == typeof(Op);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Null)
            {
                return null;
            }
            if (token.Type == JTokenType.String)
            {
                var text = (string)token;
                return objectType == typeof(Op) ? new Op { Name = text } : new EntityObject { Entity = text };
            }

            var json = (JObject)token;
            bool Has(string key) => json.Property(key, StringComparison.OrdinalIgnoreCase) != null;
            object target;
            if (objectType == typeof(Op))
            {
                target = new Op();
            }
            else if (Has("Left"))
            {
                target = new LOR();
            }
            else if (Has("SubEntity"))
            {
                target = new EOS();
            }
            else if (Has("Attribute"))
            {
                target = new EntityAttribute();
            }
            else if (Has("Relation"))
            {
                target = new EntityRelation();
            }
            else if (Has("Entity"))
            {
                target = new EntityObject();
            }
            else
            {
                target = new AttributeValue();
            }
            using (var objectReader = json.CreateReader())
            {
                serializer.Populate(objectReader, target);
            }
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
