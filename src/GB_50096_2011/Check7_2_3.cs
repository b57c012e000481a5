/*
 * Accumulates, for each suite space, a weighted share of element area. Each element on the suite's
 * storey and inside it adds its area times 0.3 divided by the suite area, and is recorded against
 * the suite.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    [ClauseIndex(Number = "GB 50096-2011-7.2.3")]
    public class Check7_2_3 : ClauseInspector
    {
        /// <summary>
        /// Both dictionaries are keyed by suite id and filled in place; an element lying in several
        /// suites counts for each of them.
        /// </summary>
        private void CalculateAreaPercent(Dictionary<long, double> areaPercentDic, Dictionary<long, List<GraphicElement>> relatedObjectDic, List<GraphicElement> elements, List<Space> suiteTypeList)
        {
            foreach (var st in suiteTypeList)
            {
                var es = elements.FindAll(x => StoreyUtils.IsSameStorey(st, x) && x.IsInSpace(st, true));
                foreach (var e in es)
                {
                    var roomArea = 0.0;
                    if (e is Door)
                    {
                        var door = e as Door;
                        roomArea = door.Area;
                    }
                    else if (e is Window)
                    {
                        var window = e as Window;
                        roomArea = window.Area;
                    }
                    else
                    {
                        // Other elements take bounding-box height times the oriented-box length of
                        // their bottom-surface points, divided by 1,000,000, so 3000 by 1500 gives
                        // 4.5. Invalid geometry leaves zero.
                        var eo = new IDBGeometry(e);
                        if (eo.IsVaild)
                        {
                            var box = eo.GetBoundingBox();
                            var height = box.Max.Z - box.Min.Z;
                            var botSegs = eo.GetBottomSurface();
                            var width = (botSegs.Select(x => x.StartPoint.To2d()).Union(botSegs.Select(x => x.EndPoint.To2d())).ToList()).ComputeOMBB().Length();
                            roomArea = height * width / 1000000;
                        }
                    }

                    // Zero-area elements neither add to the share nor appear in relatedObjectDic.
                    if (roomArea == 0)
                        continue;

                    var suiteId = st.Id;
                    if (areaPercentDic.ContainsKey(suiteId))
                    {
                        // For example, an area of 2.0 in a suite of 80 adds 2.0 × 0.3 / 80 =
                        // 0.0075.
                        areaPercentDic[suiteId] += roomArea * 0.3 / st.Area;
                    }
                    else
                    {
                        areaPercentDic[suiteId] = roomArea * 0.3 / st.Area;
                    }

                    DictUtils.AddToDict(relatedObjectDic, suiteId, e);
                }
            }
        }
    }
}
