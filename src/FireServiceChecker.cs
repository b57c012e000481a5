/*
 * Checks that every building storey has at least one hydrant. It applies only to a building
 * element whose sub-entity contains "消防给水设施". The check runs only for operator "设置" with a bool
 * value. Storeys without hydrants become the related objects, and the verdict compares full
 * coverage with the expected answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    public class FireServiceChecker : EOSOpAVChecker
    {
        public override EOSRelation EntityRelation => null;       

        protected override bool Match(object element, EOS eos, AttributeValue av)
        {
            bool typeNode = element is BuildingInformation;
            return typeNode && eos.SubEntity.GetMainEntity().Contains("消防给水设施");
        }

        protected override CheckResult Check(object element, EOS eos, AttributeValue av, Op op, CheckOptions options)
        {
            CheckResult result = new CheckResult();
            bool attrValue = av.Type == "bool";
            string lorOp = eos.Op.Name; //设置 含有
            string mainEntity = eos.Entity.GetMainEntity();
            string subEntity = eos.SubEntity.GetMainEntity();
            bool designResult = RuleUtils.IsEqualString(op.Name) == (av.Name == "true");

            if (element is BuildingInformation && lorOp == "设置" && attrValue)
            {
                var hydrants = GlobalDataFilter._data.Get<Hydrant>();
                // Groups hydrants by StoreyId. A storey whose Id has no group has no hydrant.
                ILookup<long?, Hydrant> storeyHydrants = hydrants.ToLookup(x => x.StoreyId);
                var notHydrantStoreys = StoreyUtils.GetBuildingStoreys().Where(s => !storeyHydrants.Contains(s.Id));
                bool hasAll = !notHydrantStoreys.Any();
                string an = hasAll ? "每个楼层都有" : "存在楼层未";
                result.Description = $"{mainEntity}{an}{lorOp}{subEntity}";
                // Empty when every storey is covered. Otherwise it lists exactly the uncovered
                // storeys.
                result.RelatedObjects.AddRange(notHydrantStoreys);
                // For example, one uncovered storey makes hasAll false, which passes only when
                // designResult is false.
                result.Result = hasAll == designResult;
            }

            return result;
        }
    }
}
