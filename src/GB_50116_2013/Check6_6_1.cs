/*
 * Runs three independent checks on fire broadcast speakers of type FireLspeak and collects all
 * results in one IssueDic. The first requires a rated power of at least 3 W per speaker. The
 * second delegates a 25 m reach check for each fire-protection space to CheckUtils. The third
 * measures graph paths on each storey from every corridor's unfavourable vertices to the nearest
 * speaker and compares them with 12.5 m: it takes the shortest reachable speaker per vertex and
 * the highest-ranked of those per corridor. An IssueModel is returned even when there are no
 * speakers.
 */
using System.Collections.Generic;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using System.Linq;
using FENBEVO.IDBModel;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    [ClauseIndex(Number = "GB 50116-2013-6.6.1")]
    public class Check6_6_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            List<Broadcast> broadcastList = _data.Get<Broadcast>().FindAll(o => o.BroadcastType == BroadcastType.FireLspeak);
            IssueDic issueDic = new IssueDic();

            #region xx-每个扬声器的额定功率
            Description contentx = new Description("每个扬声器的额定功率不应小于3W");

            int powerLimit = 3;
            foreach (var o in broadcastList)
            {
                double power = o.Power;
                // The comparison is strict, so 3 W qualifies and 2.9 W does not; every speaker
                // gets a component, qualified or not.
                ComponentResult result = power < powerLimit ? ComponentResult.UnQualified : ComponentResult.Qualified;
                Description message = new Description($"{o.TypeName}的额定功率为{power}W");
                Component component = IssueModelUtils.GetComponent(result, o, message);
                issueDic.AddComponent(new IssueCaseInfo("2", contentx, LegendId.SeparateAreaOfHigher), component);
            };
            #endregion

            #region x-防火分区内任一部位到最近扬声器直线距离
            Description contentx1 = new Description("一个防火分区内的任何部位到最近一个扬声器的直线距离不大于25m");

            double distanceLimit = 25;

            List<Space> fireProtectList = _data.GetSpaces(SpaceCategory.FireProtect);
            List<Space> roomList = _data.GetRooms();
            List<RoomGroup> rgList = _data.Get<RoomGroup>();

            foreach (var fireProtect in fireProtectList)
            {
                string message = "在" + fireProtect.Name + "内的任何部位到最近一个扬声器的直线距离";
                var storey = StoreyUtils.GetStorey(fireProtect);
                // Speakers are chosen by IsInSpace on the fire-protection space itself, not by
                // storey alone.
                var fspeaksOnStorey = broadcastList.FindAll(o => o.IsInSpace(fireProtect, true));

                List<Space> targetSpaces = new List<Space>();
                // A room group on this storey is taken whole when any one of its rooms lies inside
                // the fire-protection space, so targetSpaces can include rooms of that group lying
                // outside it. FindAll only filters, and ForEach gathers the rooms.
                rgList.FindAll(x =>
                {
                    if (StoreyUtils.IsOnStorey(x.StoreyId, storey))
                    {
                        List<Space> rooms = x.GetAllRooms(roomList);
                        return rooms.Any(r => r.IsInSpace(fireProtect, true));
                    }
                    else
                    {
                        return false;
                    } }).ForEach(x =>
                    {
                        targetSpaces.AddRange(x.GetAllRooms(roomList));
                    });
                // Results go straight into issueDic through the ref parameter; no component is
                // built here.
                CheckUtils.CheckAllGraphicElementsDistPathMatInSpaceGraph(fspeaksOnStorey.ConvertAll(o => (GraphicElement)o), storey, targetSpaces, distanceLimit, contentx1, message, ref issueDic);
            }
            #endregion

            #region xx-走道距离最不利点
            Description corridorEndDesc = new Description("走道末端距最近的扬声器距离不应大于12.5m");
            double corridorEndDistanceLimit = 12.5;
            List<Space> spaces = _data.GetSpaces(SpaceCategory.Roadway);
            foreach (var storey in StoreyUtils.GetStoreys())
            {
                StoreyGraph storeyGraph = ModelGraph.GetStoreyGraph(storey);
                List<Broadcast> fspeaks = broadcastList.FindAll(o => o.IsOnStorey(storey));
                // Speaker locations are resolved once per storey and reused for every corridor and
                // vertex on it.
                Dictionary<Broadcast, Point2d> spkLocations = storeyGraph.GetGraphicElementLocationDictionary(fspeaks);
                List<Space> roadways = spaces.FindAll(x => x.IsOnStorey(storey));
                foreach (var roadway in roadways)
                {
                    List<Point2d> roadWayPoints = storeyGraph.GetSpaceGraph(roadway).GetUnfavorableVertices(roadway);
                    EvacuationPath? resultPath = null;
                    foreach (var point in roadWayPoints)
                    {
                        EvacuationPath? tempResult = null;
                        foreach (KeyValuePair<Broadcast, Point2d> spk in spkLocations)
                        {
                            // Evaluate returning false means no path is produced, so that speaker
                            // is ignored. Among reachable speakers the shortest path wins: paths
                            // of 9 m and 6 m keep the 6 m one.
                            if (storeyGraph.Evaluate(point, spk.Value, out List<Point2d> unfava))
                            {
                                double dis = IDBGeometryUtils.CalculateDistance(unfava);
                                if (tempResult is null || dis < tempResult.Value.Dist)
                                {
                                    tempResult = new EvacuationPath(roadway, spk.Key, unfava);
                                }
                            }
                        }
                        // A single vertex with no reachable speaker makes the whole corridor
                        // report "no speaker", and the remaining vertices are not examined.
                        if (tempResult is null)
                        {
                            resultPath = null;
                            break;
                        }
                        // The nearest path for this vertex replaces the running result when the
                        // EvacuationPath > operator ranks it higher.
                        if (resultPath is null || tempResult > resultPath)
                        {
                            resultPath = tempResult;
                        }
                        if (resultPath is null)
                        {
                            break;
                        }

                    }
                    // Null also results from a corridor with no unfavourable vertices or a storey
                    // with no speakers, and these are reported the same way.
                    if (resultPath is null)
                    {
                        Component resultItem = IssueModelUtils.GetComponent(roadway, "走道末端没有设置扬声器");
                        issueDic.AddComponent(new IssueCaseInfo("2", corridorEndDesc, LegendId.SeparateAreaOfHigher), resultItem);
                    }
                    else
                    {
                        double dis = resultPath.Value.GetDistance();
                        // Only more than 12.5 m fails, so exactly 12.5 m is qualified.
                        ComponentResult result = dis > corridorEndDistanceLimit ? ComponentResult.UnQualified : ComponentResult.Qualified;
                        Description message = new Description("走道末端距距离最近的扬声器距离" + dis.ToMString());
                        double z = resultPath.Value.EndGraphicElement.StrLocation.ToPoint3d().Value.Z;
                        // The 2D path is lifted to the storey elevation so the annotation sits at
                        // floor level.
                        IssuePolyline issuePl = IssueModelUtils.GetIssuePolyline(
                            resultPath.Value.GetPath3d(storey.Elevation),
                            "距离最近的扬声器距离 = " + dis.ToMString(),
                            PolylineType.SectionDim,
                            AnnotationColor.Red, 5);
                        IssueAnnotation issueAno = new IssueAnnotation();
                        issueAno.AddIssuePolyline(issuePl);
                        Component resultItem = IssueModelUtils.GetComponent(
                            result,
                            roadway,
                            message,
                            new List<IDBObject>() { resultPath.Value.EndGraphicElement },
                            issueAno);
                        issueDic.AddComponent(new IssueCaseInfo("2", corridorEndDesc, LegendId.SeparateAreaOfHigher), resultItem);
                    }
                }

            }
            #endregion

            return new IssueModel(issueDic);
        }
    }
}
