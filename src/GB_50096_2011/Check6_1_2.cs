/*
 * Checks the entrance steps of residential buildings: steps taller than 700 need a guard on each
 * side edge that is not backed by a wall. The first pass takes each entrance stair, takes the side
 * edges of its inclined rectangle, and records in errorDic every edge with no wall. The second
 * pass compares the stair's hosted railings with those open edges. It reports a stair that has too
 * few railings, or one whose first railing under 1050 clearance is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 公共出入口的门斗、平台、门廊、大门雨罩中临空处和台阶侧面临空处应设置防护设施
    /// 当相邻墙面外表面的水平净距不大于300mm时，该处可不受此限
    /// 侧边布置防护设施的高度不应小于1．05m
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-6.1.2")]
    public class Check6_1_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            BuildingInformation buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            if (!BuildingInfoUtils.IsResidence(buildingInfo))
            {
                return null;
            }
            List<Stair> stairList = _data.Get<Stair>();
            var stairDict = _data.GetDict<Stair>();
            // Entrance stairs are picked out only by this substring in their Name. With none
            // found, the method returns null.
            List<Stair> entranceStairs = stairList.FindAll(x => x.Name.Contains("建筑入口台阶"));
            if (!entranceStairs.Any())
            {
                return null;
            }
            List<Wall> wallList = _data.Get<Wall>();
            List<Railing> railingList = _data.Get<Railing>();
            List<Handrail> handrailList = _data.Get<Handrail>();
            List<GraphicElement> extremities = CheckUtils.GetRailingReference();
            Dictionary<long, List<Segment3d>> errorDic = new Dictionary<long, List<Segment3d>>();
            // Stairs without a storey or geometry are skipped, since GetWallAtLine needs the
            // storey Id.
            foreach (var stair in entranceStairs.Where(x => x.StoreyId != null && x.GeometryId != null))
            {
                // A height of exactly 700 is exempt. Only heights above 700 are checked.
                if (stair.StairHeight <= 700)
                {
                    continue;
                }
                List<Point3d> vertices = IDBGeometryUtils.GetVertices(stair);
                if (!vertices.Any())
                {
                    continue;
                }
                // Only the Left and Right edges of the rectangle are tested. Each edge with no
                // wall found on it is stored as one open side for that stair.
                InclinedRectangle3d inclined = IDBGeometryUtils.GetInclinedRectangle3d(vertices);
                Segment3d leftLine = inclined.Left;
                Segment3d rightLine = inclined.Right;
                Wall leftWall = CheckUtils.GetWallAtLine(leftLine, stair.StoreyId.Value, wallList);
                Wall rightWall = CheckUtils.GetWallAtLine(rightLine, stair.StoreyId.Value, wallList);
                if (leftWall == null)
                {
                    DictUtils.AddToDict(errorDic, stair.Id, leftLine);
                }
                if (rightWall == null)
                {
                    DictUtils.AddToDict(errorDic, stair.Id, rightLine);
                }
            }
            Description des1 = new Description("台阶高度超过0.7m并且侧面临空的台阶未设置防护设施", false);
            Description des2 = new Description("台阶高度超过0.7m并且侧面临空的台阶设置的防护设施净高低于1.05m", false);
            IssueDic issueDic = new IssueDic();
            foreach (var item in errorDic.Keys)
            {
                // A railing belongs to the stair only through its HostId matching the stair's Id.
                List<Railing> curRailings = railingList.FindAll(x => x.HostId.HasValue && x.HostId.Value == item);
                // Example: both sides open gives two segments, so a single hosted railing (1 < 2)
                // reports the stair as unguarded without measuring anything.
                if (curRailings.Count < errorDic[item].Count)
                {
                    Stair curStair = stairDict[item];
                    Component com = IssueModelUtils.GetComponent(curStair, $"{curStair.Name}的{des1}");
                    issueDic.AddComponent(new IssueCaseInfo("0", des1), com);
                    continue;
                }
                foreach (var railing in curRailings)
                {
                    Handrail handrail = CheckUtils.GetHandrail(railing, handrailList);
                    double clearance = CheckUtils.GetRailingClearance(railing, extremities, handrail);
                    // Railings are measured only when there are at least as many as open sides.
                    if (clearance < 1050)
                    {
                        Stair curStair = stairDict[item];
                        // The clearance is converted to metres by multiplying by 0.001, without
                        // rounding. Example: 980 prints as 0.98m.
                        Description railingDes = new Description($"{curStair.Name}高于0.70m的公共出入口平台侧边临空处的防护设施高度为{clearance * 0.001}m，低于1.05m", false);
                        Component com = IssueModelUtils.GetComponent(curStair, $"{curStair.Name}:{railingDes}", curRailings.Select(x => x as GraphicElement).ToList());
                        issueDic.AddComponent(new IssueCaseInfo("0", des2), com);
                        // Stops at the first short railing, so each stair yields at most one
                        // height issue.
                        break;
                    }
                }
            }
            return new IssueModel(issueDic);
        }
    }
}
