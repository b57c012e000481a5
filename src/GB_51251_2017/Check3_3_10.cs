/*
 * Flags blade windows in rooms served by mechanical smoke-control supply ducts. A room counts as
 * served when some such duct on its storey is not reported as outside the room boundary. Each
 * blade window connected to that room then becomes one issue.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_51251_2017
{
    [ClauseIndex(Number = "GB 51251-2017-3.3.10" )]
    public class Check3_3_10 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issues = new IssueDic();
            var ducts = _data.Get<AirDuct>().FindAll(x => x.MepSystemType == MEPSystemType.MechanicalSupplySmoke);
            // Without such ducts, or without blade windows, nothing can be flagged, so null is
            // returned.
            if (ducts.Any() == false)
            {
                return null;
            }
            var windows = _data.Get<Window>().FindAll(x => x.WindowType == WindowType.BladeWindow);
            if (windows.Any() == false)
            {
                return null;
            }
            // Each duct's segment is computed once and reused for every room; ToDictionary throws
            // if two ducts share an Id.
            var ductInfo = ducts.ToDictionary(x => x.Id, x => x.StrLocation.ToSegment3d());
            var rooms = _data.GetRooms();
            var tmp = new Description("采用机械加压送风的场所不应设置百叶窗");
            foreach (var room in rooms)
            {
                var storey = room.GetStorey();
                if (ducts.Any(x => x.IsSameStorey(room) && !BoundarySurface2dUtils.OutsideBoundary(BoundarySurface2dUtils.GetSpaceBoundary(room), ductInfo[x.Id])))
                {
                    var connectedWindows = windows.FindAll(x => x.ConnectToSpace(room));
                    foreach (var w in connectedWindows)
                    {
                        var tempDescription =
                            new Description($"{storey.StoreyName}层采用机械加压送风的{room.Name}设置了百叶窗");
                        var tempComponent = IssueModelUtils.GetComponent(w, tempDescription, new List<GraphicElement>{room});
                        // Each window is reported on its own with the room as its related element,
                        // all under case "1".
                        issues.AddComponent(new IssueCaseInfo("1", tmp), tempComponent);
                    }
                }
            }
            return new IssueModel(issues);
        }
    }
}
