/*
 * Applies only to residential buildings, and anything else returns null. Buildings with fewer than
 * seven overground storeys, or with no first storey that can be found, are recorded in Errors as
 * skipped and also return null. Otherwise it raises one issue on the first storey when no Ramp
 * lies on that storey, and wraps the collected cases in an IssueModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 6.6.1 所有住宅建筑均应遵循《无障碍设计规范》
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-6.6.1")]
    public class Check6_6_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var building = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            if (BuildingInfoUtils.IsResidence(building) == false)
            {
                return null;
            }

            ///输出结果
            IssueDic issueDic = new IssueDic();
            int number = StoreyUtils.GetOvergroundStoreyCount();
            // The threshold is inclusive at seven: a count of 6 is skipped, while 7 goes on to the
            // ramp check.
            if (number < 7)
            {
                string key = @"GB 50096_2011-6.6.1-1";
                Errors.Add(new ExceptionMsg()
                {
                    Index = key,
                    ElementId = -1,
                    Message = $"[{key}]审查忽略，详见：七层以下住宅."
                });
                return null;
            }

            Storey firstStorey = StoreyUtils.GetFirstStorey();
            if(firstStorey == null)
            {
                string key = @"GB 50096_2011-6.6.1-2";
                Errors.Add(new ExceptionMsg()
                {
                    Index = key,
                    ElementId = -1,
                    Message = $"[{key}]审查忽略，详见：未找到该住宅首层."
                });
                return null;
            }
            long firstStoreyId = firstStorey.Id;
            // Only ramps whose StoreyId equals the first storey's Id count, so a ramp on any other
            // storey does not satisfy the check.
            List<Ramp> rampList = _data.Get<Ramp>().FindAll(r => r.StoreyId == firstStoreyId);
            if (!rampList.Any())
            {
                Description description = new Description("七层及七层以上的住宅的建筑入口、入口平台、候梯厅、公共走道未进行无障碍设计");
                issueDic.AddComponent(
                    new IssueCaseInfo("0", description),
                    IssueModelUtils.GetComponent(
                        firstStorey,
                        $"{firstStorey.StoreyName}: {description}"));
            }

            // When a ramp exists the IssueDic stays empty, so a model with no cases means the
            // check passed, unlike the null returns above, which mean it was not checked.
            return new IssueModel(issueDic);
        }
    }
}
