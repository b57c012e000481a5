/*
 * Checks that each transformer in a civil building is dry-type, gas-insulated or insulated with a
 * non-flammable liquid. Inspect returns null when the default building is not civil or the model
 * has no transformers. Otherwise it adds one pass or fail component per transformer, all under a
 * single case built from the same rule text, and wraps the dictionary in an IssueModel.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_51348_2019
{
    /// <summary>
    /// GB 51348-2019-4.3.5 设置在民用建筑内的变压器，应选择干式变压器、气体绝缘变压器或非可燃性液体绝缘变压器。
    /// </summary>
    [ClauseIndex(Number = "GB 51348-2019-4.3.5")]
    public class Check4_3_5 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            if (!BuildingInfoUtils.IsCivil(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
            {
                return null;
            }
            List<Transformer> transformers = _data.Get<Transformer>();
            if (!transformers.Any())
            {
                return null;
            }
            IssueDic issueDic = new IssueDic();
            Description rule = new Description("设置在民用建筑内的变压器，应选择干式变压器、气体绝缘变压器或非可燃性液体绝缘变压器");
            List<TransformerType> transformerTypes = new List<TransformerType>
            {
                TransformerType.DryType,
                TransformerType.GasInsulated,
                TransformerType.NonFlammable,
            };
            foreach (var tf in transformers)
            {
                bool isSatisfy = transformerTypes.Any(o => o == tf.TransformerType);
                Description descriptor = new Description($"设置在民用建筑内的变压器为{tf.TypeName}，");
                // A passing transformer gets an empty string here, so the sentence reads as set
                // per the code. A failing one gets the negation inserted before the requirement
                // phrase.
                descriptor.Append(isSatisfy ? "" : "未", "");
                descriptor.Append("按照规范要求设置", "");
                var component = IssueModelUtils.GetComponent(isSatisfy ? ComponentResult.Satisfy : ComponentResult.NotSatisfy, tf, descriptor);
                issueDic.AddComponent(new IssueCaseInfo("0", rule, LegendId.Transform), component);
            }
            return new IssueModel(issueDic);
        }
    }
}
