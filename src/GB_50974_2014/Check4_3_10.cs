/*
 * Checks clause 4.3.10 for the vent and overflow pipes of fire water pools. For each pool it
 * gathers the pipes whose plan location lies inside or above the room. It reports a pool with no
 * vent pipe. It also reports every vent or overflow pipe of the room when no pipe of that kind
 * carries the AntiBug flag. GetLocation turns a pipe's location string into one plan point for the
 * room test.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    /// <summary>
    /// GB50974-2014-4.3.10	消防水池的通气管、
    /// 溢流水管应采取防止虫鼠等进入消防水池的技术措施。
    /// </summary>
    [ClauseIndex(Number = "GB 50974-2014-4.3.10")]
    public class Check4_3_10 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issues = new IssueDic();
            //消防水池
            List<Space> fireWaterRooms = new List<Space>();
            fireWaterRooms.AddRange(_data.GetSpaces(SpaceCategory.室内消防水池, SpaceCategory.室外消防水池));

            if (!(fireWaterRooms.Any())) return null;
            List<WaterPipe> waterPipes = _data.Get<WaterPipe>();
            // Deferred queries, evaluated again for each pool in the loop below.
            var ventPipes = waterPipes.Where(x => x.MepSystemType == MEPSystemType.通气管);
            var overflowPipes = waterPipes.Where(x => x.MepSystemType == MEPSystemType.溢流管);


            foreach (Space room in fireWaterRooms)
            {
                Storey roomStorey = room.GetStorey();
                // Placement uses the pipe's own storey together with the point from GetLocation.
                var ventPipesInRoom = ventPipes.Where(x => SpaceUtils.IsInsideOrAboveRoom(room, x.GetStorey(), GetLocation(x.StrLocation).Value)).ToList();
                if (!ventPipesInRoom.Any())
                {
                    Description des = new Description("消防水池未设置通气管");
                    Description detail = new Description("位于" + roomStorey.StoreyName + "层的" + room.Name + "未设置通气管");
                    Component component = IssueModelUtils.GetComponent(room, detail);
                    issues.AddComponent(new IssueCaseInfo("2", des), component);
                }

                // A single AntiBug pipe clears the whole room, so its other untreated vent pipes
                // go unreported; with no vent pipes the loop adds nothing beyond the issue above.
                if (!ventPipesInRoom.Any(x => x.AntiBug))
                {
                    Description des = new Description("消防水池通气管未采取防止虫鼠等进入消防水池的技术措施");
                    foreach (var pipe in ventPipesInRoom)
                    {
                        Description detail = new Description("位于" + roomStorey.StoreyName + "层的" + room.Name + "通气管未采取防止虫鼠等进入消防水池的技术措施");
                        Component component = IssueModelUtils.GetComponent(pipe, detail, new List<GraphicElement> { room });
                        issues.AddComponent(new IssueCaseInfo("2", des), component);
                    }
                }
                // Keeps pipes whose highest point is more than half a storey above the floor of
                // the room's storey, e.g. elevation 0 and height 4 keep a pipe reaching 2.5 but
                // drop one reaching 2; no issue is raised for a pool without overflow pipes.
                var overflowPipesInRoom = overflowPipes.Where(x => SpaceUtils.IsInsideOrAboveRoom(room, x.GetStorey(), GetLocation(x.StrLocation).Value)).ToList()
                    .FindAll(x => JsonConverter.ToPoint3ds(x.StrLocation).Max(p => p.Z) - roomStorey.Elevation > roomStorey.Height / 2);//高于本层一半的管道

                if (!overflowPipesInRoom.Any(x => x.AntiBug))
                {
                    Description des = new Description("消防水池溢流水管未采取防止虫鼠等进入消防水池的技术措施");
                    foreach (var pipe in overflowPipesInRoom)
                    {
                        Description detail = new Description("位于" + roomStorey.StoreyName + "层的" + room.Name + "溢流水管未采取防止虫鼠等进入消防水池的技术措施");
                        Component component = IssueModelUtils.GetComponent(pipe, detail, new List<GraphicElement> { room });
                        issues.AddComponent(new IssueCaseInfo("2", des), component);
                    }
                }
            }
            return new IssueModel(issues);
        }

        /// <summary>
        /// A single point is used as it is and a two-point line gives its midpoint; any other count
        /// returns null.
        /// </summary>
        private Point2d? GetLocation(string s)
        {
            Point2d[] pts = JsonConverter.ToPoint2ds(s);
            if (pts.Length == 1)
                return pts[0];
            else if (pts.Length == 2)
                return pts[0].Mid(pts[1]);

            return null;
        }
    }

}
