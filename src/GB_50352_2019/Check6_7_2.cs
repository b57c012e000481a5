/*
 * Checks every ramp in the data and records only failures. A ramp fails if its slope is steeper
 * than 1:10 for shell ramps or 1:8 for others. A non-shell ramp also fails if its horizontal
 * length is over 15 m while its top surface is empty. A ramp taller than 0.7 m fails if it has
 * fewer hosted railings than long sides left without a wall. Length and height come from an
 * inclined rectangle fitted to the vertices that GetRampSurfaceVertices picks from the ramp mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using Newtonsoft.Json;


namespace FENBEVO.IDBAlgorithm.GB_50352_2019
{
    [ClauseIndex(Number = "GB 50352-2019-6.7.2")]
    public class Check6_7_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic result = new IssueDic();

            #region 坡度检测

            var ramps = _data.Get<Ramp>();

            // When the model has no ramps, the method returns null rather than an empty
            // IssueModel.
            if (!ramps.Any())
                return null;

            var railings = _data.Get<Railing>();
            var walls = _data.Get<Wall>();

            foreach (var ramp in ramps)
            {
                // Slope is rise over run; shell ramps allow 0.1 (1:10) and others 0.125 (1:8), and
                // a slope exactly at the limit passes.
                var errorRate = ramp.IsShell ? 0.1 : 0.125;
                var type = ramp.IsShell ? "室外坡道" : "室内坡道";
                if (ramp.Slope > errorRate)
                {
                    // The slope is shown as 1:n with n = 1/slope at two decimals; e.g. an indoor
                    // slope of 0.15 is reported as 1:6.67, greater than 8.
                    var roundOutValue = UnitUtils.RoundAwayFromZero((1 / ramp.Slope), 2);
                    Description desc = new Description($"{type}坡度大于1：{1 / errorRate}");
                    Description descInner = new Description($"{type}坡度为1：{roundOutValue}，大于{1 / errorRate}");
                    var compInner = IssueModelUtils.GetComponent(ramp, descInner);
                    result.AddComponent(new IssueCaseInfo(IssueCaseInfo.NORMAL_CASE_ID, desc), compInner);
                }


                //室内坡道长度检测
                var geo = new IDBGeometry(ramp);

                // Invalid geometry skips the length and height checks, but any slope failure is
                // already recorded.
                if (!geo.IsVaild)
                    continue;

                var surface = geo.GetTopSurface();

                var inclined = IDBGeometryUtils.GetInclinedRectangle3d(GetRampSurfaceVertices(geo));
   
                if (!ramp.IsShell)
                {
                    // Horizontal length is the 2D length of the rectangle's left edge in metres;
                    // e.g. an edge projecting to 16000 mm gives 16 and, with an empty top surface,
                    // is reported.
                    var horLength = UnitUtils.Mm2MRound(inclined.Left.To2d().GetLength(), 2);
                  

                    if (horLength > 15  && !surface.Any())
                    {
                        Description desc = new Description("当室内坡道水平投影长度超过15.0m时未设置休息平台");
                        Description descInner = new Description($"室内坡道水平投影长度为{horLength}m，大于15.0m且未设置休息平台");
                        var compInner = IssueModelUtils.GetComponent(ramp, descInner);
                        result.AddComponent(new IssueCaseInfo(IssueCaseInfo.NORMAL_CASE_ID, desc), compInner);
                    }
                }

                // Total rise is the Z difference between the left edge's top and bottom points, in
                // metres at three decimals; exactly 0.7 does not trigger the guard check.
                var height = UnitUtils.Mm2MRound(inclined.LTpt.Z - inclined.LBpt.Z, 3);
                if (height > 0.7)
                {
                    // A railing counts as a guard only if it is hosted on this ramp; its position
                    // is not checked.
                    var relatedRailings = railings.FindAll(r => r.HostId!=null && r.HostId == ramp.Id);

                    // A ramp without a storey has no walls to look up, so its guard check is
                    // skipped.
                    if (!ramp.StoreyId.HasValue)
                        continue;
                    // Each long side with no wall found on the ramp's storey needs one railing,
                    // and Convert.ToInt32 turns each null test into 0 or 1 for that count; e.g.
                    // with no wall on either side two railings are needed, so a single hosted
                    // railing is still reported.
                    var leftWall = CheckUtils.GetWallAtLine(inclined.Left, ramp.StoreyId.Value,walls);
                    var rightWall = CheckUtils.GetWallAtLine(inclined.Right, ramp.StoreyId.Value, walls);
                    //如果排除了墙作为临空面防护之后，剩下的临空面如果没有防护
                    if (relatedRailings.Count<  Convert.ToInt32(leftWall==null) + Convert.ToInt32(rightWall==null) )
                    {
                        Description desc = new Description("当坡道总高度超过0.7m时未在临空面采取防护措施");
                        Description descInner = new Description($"坡道总高度为{height}m，超过0.7m且未在临空面采取防护措施");
                        var compInner = IssueModelUtils.GetComponent(ramp, descInner);
                        result.AddComponent(new IssueCaseInfo(IssueCaseInfo.NORMAL_CASE_ID, desc), compInner);
                    }
                }
            }



            #endregion


            return new IssueModel(result);
        }
        /// <summary>
        /// Walks the mesh corner by corner, reading NormalIndices and VertexIndices as parallel
        /// lists. A vertex is kept only when its normal's dot with Z lies between 1e-6 and 1 -
        /// 1e-6, so downward, sideways and perfectly flat faces are dropped and only sloped upward
        /// faces remain. A vertex shared by several kept corners is added once per corner. With
        /// unit normals, a 1:8 slope has a Z component near 0.992 and is kept.
        /// </summary>
        private List<Point3d> GetRampSurfaceVertices(IDBGeometry rampGeo)
        {
            var result = new List<Point3d>();

            var normalIndices = rampGeo.NormalIndices;
            var normals = rampGeo.Normals;
            var vertexIndices = rampGeo.VertexIndices;
            var vertices = rampGeo.Vertices;

            for (int i = 0; i < normalIndices.Count; i++)
            {
                Vector3d normal = normals[normalIndices[i]];
                if (normal.Dot(Vector3d.BasisZ) < 1e-6 || (1 - normal.Dot(Vector3d.BasisZ)) < 1e-6)
                    continue;
                int vertexIndex = vertexIndices[i];
                Point3d veter = vertices[vertexIndex];
                result.Add(veter);
            }


            return result;
        }
  

    }
}
