/*
 * Detects pipes and ducts passing through electrical shafts that have nothing to do with them.
 * Water pipes, pipe fittings, air ducts and duct fittings are loaded once. For each shaft, they go
 * with the shaft to CheckUtils.CheckAllRoomsForbiddenCrossingPipes, which writes its findings into
 * the one shared issueDic passed by ref. Returns null when there are no shafts.
 */
using Newtonsoft.Json;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_51348_2019
{
    /// <summary>
    /// 附录 B 8.11.13 竖井内不应有与其无关的管道通过。
    /// </summary>
    [ClauseIndex(Number = "GB 51348-2019-8.11.13")]
    public class Check8_11_13 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var shaftRooms = _data.GetSpaces(SpaceCategory.电管井).ToList();
            if (!shaftRooms.Any())
            {
                return null;
            }
            // Pipes and ducts are cast up to DistributionFlowElement and fittings to
            // FlowFittingElement, the base-type lists the shared helper takes.
            var pipes = _data.Get<WaterPipe>().ToList<DistributionFlowElement>();
            var pipeFittings = _data.Get<PipeFitting>().ToList<FlowFittingElement>();
            var ducts = _data.Get<AirDuct>().ToList<DistributionFlowElement>();
            var ductFittings = _data.Get<DuctFitting>().ToList<FlowFittingElement>();
            IssueDic issueDic = new IssueDic();
            Description clauseParagraph = new Description("竖井内不应有与其无关的管道通过");
            foreach (var shaft in shaftRooms)
            {
                // The per-shaft text starts with the shaft's name plus "内"; the has and not-has
                // strings below let the helper phrase either outcome.
                Description currParagraph = new Description(shaft.Name + "内");
                string hasStr = "有";
                string notStr = "没有";
                string forbiddenCrossingPipesStr = "与其无关的管道通过";
                CheckUtils.CheckAllRoomsForbiddenCrossingPipes(shaft, pipes, pipeFittings, ducts, ductFittings, "2",
                    hasStr,
                    notStr,
                    forbiddenCrossingPipesStr,
                    clauseParagraph,
                    currParagraph,
                ref issueDic);
            }
            return new IssueModel(issueDic);
        }
    }
}
