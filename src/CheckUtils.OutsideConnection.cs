/*
 * Checks whether each given space on the first storey can reach the outside, and records one
 * component per space under a single issue case in the shared issueDic. Spaces on other storeys
 * are ignored. A space with a door that is also an outside door passes at once. Otherwise a path
 * finder searches for a route to an outside door. Staircases use a staircase-specific finder, and
 * other spaces use a minimum-distance search from their own doors. The route length is then
 * compared with the allowed distance, and GetCalculationExpression supplies the text drawn beside
 * the route.
 */
using Newtonsoft.Json;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 设计规则校核通用方法
    /// </summary>
    public partial class CheckUtils : GlobalDataFilter
    {
        /// <summary>
        /// 首层的房间直通室外
        /// </summary>
        /// <param name="ckSpaces"></param>
        /// <param name="distance"></param>
        /// <param name="desStr"></param>
        /// <param name="spaceName"></param>
        /// <param name="issueDic"></param>
        /// <remarks>条件如下：
        /// 1.房间位于首层
        /// 2.首层门布置在外墙
        /// 3.首层门连接房间
        /// </remarks>
        public static void IsSpaceConnectToOutside(List<Space> ckSpaces, double distance, string desStr, string spaceName, ref IssueDic issueDic)
        {
            var firstStorey = StoreyUtils.GetFirstStorey();
            var firstSpaces = ckSpaces.FindAll(sp => sp.IsOnStorey(firstStorey));
            // When no checked space is on the first storey, nothing is added to issueDic, not even
            // the issue case.
            if (!firstSpaces.Any()) return;

            var storeyGraph = ModelGraph.GetStoreyGraph(firstStorey);
            // This list is computed once per call and reused for every space: by the direct-door
            // intersection and by both path finders.
            var outsideDoors = storeyGraph.Doors.FindAll(d => IsOutside(d));

            var issueDes = new Description(desStr, false);
            // Every component produced in this call is grouped under this one case, whose
            // description comes from desStr.
            var issueInfo = new IssueCaseInfo("0", issueDes, LegendId.Comprehensive);

            foreach (var space in firstSpaces)
            {
                var doors = storeyGraph.Doors.FindAll(x => x.ConnectToSpace(space));
                // A door counts as direct only if it both connects to this space and is in the
                // outside set. Any such door makes the space compliant without measuring a
                // distance.
                var doorsOutside = doors.Intersect(outsideDoors);
                if (doorsOutside.Any())
                {
                    var des = new Description($"{spaceName}在首层直通室外", false);
                    var component = IssueModelUtils.GetComponent(ComponentResult.Compliant, space, des, doorsOutside);
                    issueDic.AddComponent(issueInfo, component);
                }
                else
                {
                    var des = new Description();
                    var calculationExpression = string.Empty;
                    EvacuationPath? refUsableEvacuationPath = default;
                    // Staircases are searched from the space itself toward the outside doors.
                    // Every other space is searched from its own doors, widened to GraphicElement,
                    // toward the outside doors.
                    if (space.IsOneOf(SpaceCategory.Staircase))
                    {
                        var staircaseEvacuation = new FirstFloorStaircaseEvacuation(storeyGraph, space, outsideDoors);
                        refUsableEvacuationPath = staircaseEvacuation.GetEvacuationPath(DoorLocation.VertexPoint);
                        if (refUsableEvacuationPath != null)
                            calculationExpression = staircaseEvacuation.GetCalculationExpression(refUsableEvacuationPath.Value).ToString();
                    }
                    else
                    {
                        var calMinDis = new CalculateMinDistance(storeyGraph,
                            doors.ConvertAll<GraphicElement>(x => x), outsideDoors.ConvertAll<GraphicElement>(x => x),
                            false);
                        refUsableEvacuationPath = calMinDis.GetEvacuationPath(DoorLocation.VertexPoint);
                        if (refUsableEvacuationPath != null)
                            calculationExpression = GetCalculationExpression(refUsableEvacuationPath.Value, spaceName).ToString();
                    }

                    if (refUsableEvacuationPath != null)
                    {
                        double DoorSpaceDist = refUsableEvacuationPath.Value.GetDistance();
                        des.Append($"直通室外的门设置在离首层{spaceName}{UnitUtils.ToMString(DoorSpaceDist)}处", Separator.Sentence);
                        ComponentResult result;
                        // The limit is inclusive. With distance 30, a route of exactly 30 is
                        // compliant, while 30.5 is non-compliant.
                        if (DoorSpaceDist > distance)
                        {
                            result = ComponentResult.NonCompliant;
                            des.Append("大于" + UnitUtils.ToMString(distance), Separator.Sentence);
                        }
                        else
                        {
                            result = ComponentResult.Compliant;
                            des.Append("不大于" + UnitUtils.ToMString(distance), Separator.Sentence);
                        }

                        // The route is lifted to the first storey's elevation and drawn as a
                        // dashed polyline that carries the calculation text.
                        var issuePolyline = IssueModelUtils.GetIssuePolyline(
                            refUsableEvacuationPath.Value.GetPath3d(firstStorey.Elevation), calculationExpression,
                            PolylineType.DashedLine, AnnotationColor.BlueVioletColor, 5);

                        IssueAnnotation annotation = new IssueAnnotation();
                        annotation.AddIssuePolyline(issuePolyline);
                        // Only the route's end element is attached to the component as the related
                        // element.
                        var refUseableDoors = new List<GraphicElement>() { refUsableEvacuationPath.Value.EndGraphicElement };
                        var component = IssueModelUtils.GetComponent(result, space, des, refUseableDoors, annotation);
                        issueDic.AddComponent(issueInfo, component);
                    }
                    else
                    {
                        des.Append("无法直通室外", Separator.Sentence);
                        // When no route is found, this overload is called without a
                        // ComponentResult, and the description says the space cannot reach the
                        // outside.
                        var component = IssueModelUtils.GetComponent(space, des);
                        issueDic.AddComponent(issueInfo, component);
                    }
                }
            }
        }

        /// <summary>
        /// 计算过程
        /// </summary>
        /// <param name="unfavorablePointEvacuationPath"></param>
        /// <param name="spaceName"></param>
        /// <returns></returns>
        private static Description GetCalculationExpression(EvacuationPath unfavorablePointEvacuationPath,string spaceName)
        {
            // Builds three pieces of text: a heading, a line naming the door-to-space distance,
            // and a line "D = " followed by the route length formatted by UnitUtils.ToMString.
            Description description = new Description();
            description.Append("计算规则", "");
            description.AppendStartLine($"直通室外的门离{spaceName}距离", Separator.Colon);
            description.AppendStartLine($"D = {UnitUtils.ToMString(unfavorablePointEvacuationPath.GetDistance())}", "");

            return description;
        }
    }
}
