using System.Linq;
using FENBEVO.DesignRule;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// The entity a rule or a LOR is about: the models a rule checks are those of the entity of its
    /// first Then LOR.
    /// </summary>
    public static class EntityPair
    {
        public static bool GetMainEntity(Rule rule, ref string mainEntity)
        {
            var lor = rule?.Then?.Values?.FirstOrDefault();
            var entity = lor == null ? null : GetMainEntity(lor);
            if (string.IsNullOrEmpty(entity))
            {
                return false;
            }
            mainEntity = entity;
            return true;
        }

        /// <summary>The entity of the LOR's left side (for an EOS, its entity); null for any other left side.</summary>
        public static string GetMainEntity(LOR lor)
        {
            switch (lor.Left)
            {
                case EOS eos:
                    return eos.Entity?.GetMainEntity();
                case EntityRelation entity:
                    return entity.GetMainEntity();
                default:
                    return null;
            }
        }
    }
}
