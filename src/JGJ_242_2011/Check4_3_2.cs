/*
 * Flags transformers in residential buildings whose type is not dry, gas-insulated or
 * non-combustible-liquid insulated. Buildings that are not residences, and models with no
 * transformers, return null rather than an empty issue model. Each transformer that does not
 * conform becomes one component under a single shared case.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.JGJ_242_2011
{
    [ClauseIndexAttribute(Number = "JGJ 242-2011-4.3.2")]
    public class Check4_3_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            if (!BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
            {
                return null;
            }

            if (!BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
            {
                return null;
            }

            var transformers = _data.Get<Transformer>();
            if (!transformers.Any())
                return null;

            IssueDic dic = new IssueDic();
            Description description = new Description("设置在住宅建筑内的变压器，应选择干式、气体绝缘或非可燃性液体绝缘的变压器");
            // Any TransformerType value outside these three is reported.
            List<TransformerType> types = new List<TransformerType>() { TransformerType.DRY, TransformerType.GAS, TransformerType.NONCOMBUSTIBLE_LIQUID };
            foreach (var tf in transformers)
            {
                if (!types.Any(o => o == tf.TransformerType))
                {
                    Description description1 = new Description("设置在住宅建筑内的变压器为" + tf.TypeName + "，未按照规范要求设置");
                    Component component = IssueModelUtils.GetComponent(tf, description1);
                    // All issues share case "0" and the clause-level description. The text for
                    // each transformer, which names tf.TypeName, is carried on its component.
                    dic.AddComponent(new IssueCaseInfo("0", description, LegendId.None, ViewType.None), component);
                }
            }
            return new IssueModel(dic);
        }
    }
}
