/*
 * Checks every electrical shaft space for at least one wall-type lighting fixture and at least one
 * three-prong socket, matching fixtures to a shaft only by their RoomId. A shaft missing either
 * item gets one defect component, with a single sentence that names what is missing. Returns null
 * when the model has no shafts. Otherwise it returns an IssueModel, which stays empty when all
 * shafts comply.
 */
using Newtonsoft.Json;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_51348_2019
{
    /// <summary>
    /// 附录 B 8.11.11 竖井内应设电气照明及单相三孔电源插座。
    /// </summary>
    [ClauseIndex(Number = "GB 51348-2019-8.11.11")]
    public class Check8_11_11 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var shaftRooms = _data.GetSpaces(SpaceCategory.电管井).ToList();
            if(!shaftRooms.Any())
            {
                return null;
            }
            // Only lighting of type 壁灯 counts, so other lighting types placed in a shaft do not
            // satisfy the check.
            var allLightings = _data.Get<Lighting>().FindAll(o => o.LightingType == LightingType.壁灯);
            var allSockets = _data.Get<Socket>().FindAll(o => o.ProngType == ProngType.三孔);
            IssueDic issueDic = new IssueDic();
            Description insertionParagraph = new Description("竖井内应设电气照明及单相三孔电源插座");
            foreach (var shaftRoom in shaftRooms)
            {
                Description judegeDescription = new Description("竖井内未设置", true);
                bool hasWall = allLightings.Any(o => o.RoomId == shaftRoom.Id);
                if(!hasWall)
                {
                    judegeDescription.Append("电气照明", "");
                }
                bool hasLighting = allSockets.Any(o => o.RoomId == shaftRoom.Id);
                if (!hasLighting)
                {
                    // A comma goes in only when the lighting text was already appended, so a shaft
                    // missing both reads as one list of two items.
                    judegeDescription.Append("单相三孔电源插座", judegeDescription.IsValid() ? Separator.COMMA : Separator.NONE);
                }
                // IsValid serves here, as on the line above, as the test for whether any missing
                // item was appended; shafts with both items produce no component.
                if (judegeDescription.IsValid())
                {
                    var component = IssueModelUtils.GetComponent(shaftRoom, judegeDescription);
                    issueDic.AddComponent(new IssueCaseInfo("2", insertionParagraph), component);
                }
            }
            return new IssueModel(issueDic);
        }
    }
}
