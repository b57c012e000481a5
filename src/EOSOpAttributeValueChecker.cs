/*
 * Pairs an EOSRelation descriptor with a base checker for clauses whose left side is an EOS and
 * whose right side is an AttributeValue. An EOSRelation is a relation name plus entity and
 * sub-entity lists, and those lists start empty. The public Match and Check unpack the LOR the
 * same way as the entity-attribute base. They forward the element, EOS, value and operator to
 * subclass methods. A mismatched shape yields false or null.
 */
using System;
using System.Collections.Generic;
using FENBEVO.DesignRule;

namespace FENBEVO.IDBAlgorithm
{
    public class EOSRelation
    {
        /// <summary>
        /// Relation is fixed here, while the two lists stay settable so subclasses can fill them in
        /// an object initialiser.
        /// </summary>
        public EOSRelation(string relation)
        {
            Relation = relation;
        }

        public string Relation { get; }

        public List<string> Entities { get; set; } = new List<string>();

        public List<string> SubEntities { get; set; } = new List<string>();
    }
    //实体 操作符 属性值
    public abstract class EOSOpAVChecker : PredefLORChecker
    {
        public abstract EOSRelation EntityRelation { get; }

        protected abstract bool Match(object element, EOS eos, AttributeValue av);

        protected abstract CheckResult Check(object element, EOS eos, AttributeValue av, Op op, CheckOptions options);

        public override CheckResult Check(object element, LOR lor, CheckOptions options)
        {
            if (options == null)
            {
                // Options are required even when the clause would not match; a null throws instead
                // of returning null.
                throw new ArgumentNullException(nameof(CheckOptions));
            }
            var op = lor.Op;
            if (lor.Left is EOS eos && lor.Right is AttributeValue av)
            {
                return Check(element, eos, av, op, options);
            }
            return null;
        }

        public override bool Match(object element, LOR lor)
        {
            if (lor.Left is EOS eos && lor.Right is AttributeValue av)
            {
                return Match(element, eos, av);
            }
            return false;
        }

    }
}
