/*
 * Collects the stair spaces and passes them, with a 15 m distance, the first-floor exit message
 * and a stair label, to CheckUtils.IsSpaceConnectToOutside. That call fills the issue dictionary
 * by ref, and the dictionary is then wrapped in an IssueModel.
 */
using System.Collections.Generic;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50368_2005
{
    [ClauseIndex(Number = "GB 50368-2005-9.5.3")]
    public class Check9_5_3 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issue = new IssueDic();

            // Despite the variable name, this list holds the stair spaces.
            List<Space> fireLifts = _data.GetSpaces(SpaceCategory.Stair);

            double preLength = 15;
            string firstFloorInfo = "在楼梯间的首层应设置直接对外的出口，或将对外出口设置在距离楼梯间不超过15m处。";

            CheckUtils.IsSpaceConnectToOutside(fireLifts, preLength, firstFloorInfo, "楼梯间", ref issue);

            return new IssueModel(issue);
        }
    }
}
