/*
 * Base for checkers whose rule clause has an entity attribute on the left and an attribute value
 * on the right. The public Match and Check unpack an LOR into those two parts. They pass the
 * parts, plus the operator for Check, to the subclass overloads. Any other clause shape gives
 * false from Match and null from Check. Callers therefore filter with Match before calling Check.
 */
using FENBEVO.DesignRule;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;

namespace FENBEVO.IDBAlgorithm
{
    //实体属性 操作符 属性值
    public abstract class EAOpAVChecker : PredefLORChecker
    {
        public abstract Type ParentType { get; }

        public abstract List<string> Entities { get; }

        public abstract List<string> Attributes { get; }

        protected abstract bool Match(object element, EntityAttribute ea, AttributeValue av);

        protected abstract CheckResult Check(object element, EntityAttribute ea, AttributeValue av, Op op, CheckOptions options);

        public override CheckResult Check(object element, LOR lor, CheckOptions options)
        {
            // Null options throw before the clause shape is tested, so even a clause that would
            // return null fails here.
            if (options == null)
            {
                throw new ArgumentNullException(nameof(CheckOptions));
            }
            var op = lor.Op;
            if (lor.Left is EntityAttribute ea && lor.Right is AttributeValue av)
            {
                return Check(element, ea, av, op, options);
            }
            return null;
        }

        public override bool Match(object element, LOR lor)
        {
            if (lor.Left is EntityAttribute ea && lor.Right is AttributeValue av)
            {
                return Match(element, ea, av);
            }
            return false;
        }
    }
}
