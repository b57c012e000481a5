/*
 * Runs only for primary or middle school projects, and checks that every non-empty storey has both
 * water-supply and drainage piping. Pipes and slabs are filtered storey by storey. A storey with
 * no cold pipe, or with no drain pipe, yields an issue anchored on the storey with that storey's
 * slabs attached. Each issue is grouped under one of two shared main descriptions, and all of them
 * go into a single IssueModel.
 */
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBAlgorithm.Tools;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    [ClauseIndex(Number = "GB 50099-2011-10.2.1")]
    public class Check10_2_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();

            /// 是否为中小学校
            var result = SchoolUtils.IsPrimaryOrMiddleSchool();
            // Non-school projects return null rather than an empty IssueModel, so this clause
            // produces no result for them at all.
            if (!result)
            {
                return null;
            }

            var roomList = _data.Get<Slab>();
            var waterPipeList = _data.Get<WaterPipe>();

            var mainColdDescription = new Description("中小学校未设置给水系统", false);
            var mainWasDescription = new Description("中小学校未设置排水系统", false);

            foreach (var storey in StoreyUtils.GetStoreys())
            {
                if (StoreyUtils.IsEmpty(storey))
                {
                    continue;
                }
                var targetPipeList = waterPipeList.FindAll(t => StoreyUtils.IsOnStorey(t, storey));
                var targetRoomList = roomList.FindAll(t => StoreyUtils.IsOnStorey(t, storey)).ToList<GraphicElement>();

                // The supply and drainage tests run independently, so a storey with no piping at
                // all gets two issues, one under each main description.
                if (!targetPipeList.Any(WaterPipeUtils.IsColdPipe))
                {
                    var description = new Description(storey.StoreyName + "未设置给水系统", false);
                    var component = IssueModelUtils.GetComponent(storey, description, targetRoomList, null);
                    issueDic.AddComponent(new IssueCaseInfo("0", mainColdDescription), component);
                }

                if (!targetPipeList.Any(WaterPipeUtils.IsDrainPipe))
                {
                    var description = new Description(storey.StoreyName + "未设置排水系统", false);
                    var component = IssueModelUtils.GetComponent(storey, description, targetRoomList, null);
                    issueDic.AddComponent(new IssueCaseInfo("0", mainWasDescription), component);
                }
            }

            return new IssueModel(issueDic);
        }
    }
}
