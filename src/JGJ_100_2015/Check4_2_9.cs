/*
 * Flags each flat entrance whose vertical extent, taken from its surface geometry along the Z
 * axis, rounds to below 150 mm. GetRangeZ supplies the highest and lowest start-point Z of the
 * collected segments, and Inspect reports the rounded gap on the entrance component under case
 * "0". Entrances with invalid geometry or no segments are skipped without a report.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;

namespace FENBEVO.IDBAlgorithm.JGJ_100_2015
{
    [ClauseIndex(Number = "JGJ 100-2015-4.2.9")]
    public class Check4_2_9 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();

            //获取平入式出入口集合
            List<FlatEntrance> flatEntrances = _data.Get<FlatEntrance>();

            foreach (FlatEntrance flatEntrance in flatEntrances)
            {
                List<Segment3d> topSegments3dList = new List<Segment3d>();

                Description desc = new Description("平入式出入口室内外地坪高差不符合规范要求");
                Description subdesc = new Description("平入式出入口室内外地坪高差", true);

                IDBGeometry flatEntranceGeom = new IDBGeometry(flatEntrance);

                if (flatEntranceGeom.IsVaild)
                {
                    //获取创建构件面的顶点坐标集，判断高度差是否小于150
                    List<List<Segment3d>> segmentList = IDBGeometryUtils.GetSurfaceVertices3dList(flatEntranceGeom, Vector3d.BasisZ);

                    // Flattens the segments of all surfaces into one list, so the range spans
                    // every surface together.
                    segmentList.ForEach(o => { topSegments3dList.AddRange(o); });
                    double[] rangeZ;
                    if (!GetRangeZ(topSegments3dList, out rangeZ))
                    {
                        continue;
                    }

                    // Example: a rangeZ of 3200 and 3080 gives a gap of 120, which is below 150,
                    // so the computed value is appended; 3250 and 3080 give 170, and nothing is
                    // added.
                    double zGap = UnitUtils.RoundAwayFromZero((rangeZ[0] - rangeZ[1]), 0);
                    if (zGap < 150)
                    {
                        subdesc.Append(string.Format("计算值为{0}mm，小于规范规定的限值150mm", zGap));
                    }

                    // Only subdesc's IsValid decides whether a report is made; within this method,
                    // the Append above is the only text added to it.
                    if (subdesc.IsValid())
                    {
                        Component c = IssueModelUtils.GetComponent(flatEntrance, subdesc);
                        issueDic.AddComponent(new IssueCaseInfo("0", desc), c);
                    }
                }
            }

            return new IssueModel(issueDic);

        }

        /// <summary>
        /// 获取坐标系中坐标点集的Z轴上的最大最小值
        /// </summary>
        /// <param name="segments3dList">坐标点集合</param>
        /// <param name="rangeZ">坐标点集的Z轴上的最大最小值</param>
        private bool GetRangeZ(List<Segment3d> segments3dList, out double[] rangeZ)
        {
            double? maxZValue = null; //定义最大点
            double? minZValue = null; // 定义数据集合中的最小点
            rangeZ = new double[2];
            // Only start points are read, so a Z value that occurs only at some segment's end
            // point does not enter the range.
            foreach (Segment3d s in segments3dList)
            {
                if (maxZValue == null || s.StartPoint.Z > maxZValue)
                {
                    maxZValue = s.StartPoint.Z;
                }

                if (minZValue == null || s.StartPoint.Z < minZValue)
                {
                    minZValue = s.StartPoint.Z;
                }
            }
            // Both values are set together, so they stay null only for an empty list; rangeZ then
            // stays {0, 0} and false is returned.
            if (maxZValue.HasValue && minZValue.HasValue)
            {
                rangeZ[0] = maxZValue.Value;
                rangeZ[1] = minZValue.Value;
                return true;
            }
            return false;
        }
    }
}
