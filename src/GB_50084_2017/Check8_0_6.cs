using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;


namespace FENBEVO.IDBAlgorithm.GB_50084_2017
{
    [ClauseIndex(
             Number = "GB 50084-2017-8.0.6")]
        public class Check8_0_6 : ClauseInspector
        {
            public override object Inspect(IDataFilter _data, InspectRule _rule)
            {
                var issueDic = new IssueDic();

                var pipes = _data.Get<WaterPipe>();
                // Only flange and restrained (coupling) fittings count as segmentation points.
                // They are keyed by Id for matching against a pipe's FromId and ToId.
                var cntDic = _data.Get<PipeFitting>().FindAll(x => x.ConnectModel == PipeFittingConnectModel.FLANGE_CONNECTION || x.ConnectModel == PipeFittingConnectModel.RESTRAINED_CONNECTION).ToDictionary(x => x.Id);

                foreach (var pipe in pipes)
                {
                    if (pipe.NorminalDiameter < 100)
                    {
                        continue;
                    }

                    var storey = StoreyUtils.GetStorey(pipe);
                    var seg = pipe.StrLocation.ToSegment3d();
                    // Rounding to 0.01 m happens before the comparison, so 20004 mm gives 20.00
                    // and is not flagged.
                    var pLength = UnitUtils.Mm2MRound(seg.GetLength(), 2, MidpointRounding.AwayFromZero);

                    if (FireProtectionUtils.IsHorizontalPipe(pipe))
                    {
                        if (pLength > 20.0)
                        {
                            // 水平且长度大于20
                            if (!ConnectedToCnt(cntDic, pipe))
                            {
                                var description = new Description("长度大于20m的喷淋水平管道未采用法兰（或卡箍）进行分段");
                                var location = new Description(string.Format("{0}层喷淋管道大于等于100mm，且长度为{1}m,大于20m,未采用法兰（或卡箍）进行分段", storey.StoreyName, pLength));
                                var component = IssueModelUtils.GetComponent(pipe, location);
                                issueDic.AddComponent(new IssueCaseInfo("2", description), component);
                            }
                        }
                    }
                    else if (FireProtectionUtils.IsVerticalPipe(pipe))
                    {
                        var height1 = seg.StartPoint.Z;
                        var height2 = seg.EndPoint.Z;
                        var s1 = GetStorey(height1);
                        var s2 = GetStorey(height2);
                        // The two ends are swapped so that s1 is the lower storey and the
                        // storey-number difference is non-negative.
                        if (height1 > height2)
                        {
                            var ss = s1;
                            s1 = s2;
                            s2 = ss;
                        }

                        // A difference over 1 means the pipe touches at least three storeys, for
                        // example storeys 2 to 4.
                        if (s2.StoreyNo - s1.StoreyNo > 1)
                        {
                            // 检查3层及以上楼层
                            var description = new Description("喷淋立管上法兰（或卡箍）间距跨越3个及以上楼层");
                            var location = new Description("喷淋立管上法兰（或卡箍）间距跨越3个及以上楼层");
                            var component = IssueModelUtils.GetComponent(pipe, location);
                            issueDic.AddComponent(new IssueCaseInfo("2", description), component);
                        }

                        var s = StoreyUtils.GetAboveStorey(storey);
                        // The height is measured from this storey's Elevation to the structural
                        // elevation of the storey above, in mm. The top storey, which has no
                        // storey above, is never checked.
                        if (s != null && s.StructElevation - storey.Elevation > 8000.0)
                        {
                            if (!ConnectedToCnt(cntDic, pipe))
                            {
                                // 净空高度大于8m的场所
                                var description = new Description("净空高度大于8m的场所内，立管上未设置法兰（或卡箍）");
                                var location = new Description("净空高度大于8m的场所内，立管上未设置法兰（或卡箍）");
                                var component = IssueModelUtils.GetComponent(pipe, location);
                                issueDic.AddComponent(new IssueCaseInfo("2", description), component);
                            }
                        }
                    }
                }

                return new IssueModel(issueDic);
            }

            /// <summary>
            /// Picks the storey whose range runs from its StructElevation up to the next storey's
            /// Elevation. Storeys are assumed to be ordered upward, and anything outside every
            /// range falls to the last storey. An empty storey list throws at Last().
            /// </summary>
            public static Storey GetStorey(double z)
            {
                var zs = StoreyUtils.GetStoreys();
                for (int i = 0; i < zs.Count - 1; i++)
                {
                    if (zs[i].StructElevation <= z && zs[i + 1].Elevation > z)
                    {
                        return zs[i];
                    }
                }
                return zs.Last();
            }

            /// <summary>
            /// A pipe counts as segmented if either end connects to a flange or coupling fitting.
            /// Missing end Ids are treated as unconnected.
            /// </summary>
            private bool ConnectedToCnt(Dictionary<long, PipeFitting> cntDic, WaterPipe pipe)
            {
                if (pipe.FromId.HasValue)
                {
                    if (cntDic.ContainsKey(pipe.FromId.Value))
                    {
                        return true;
                    }
                }
                if (pipe.ToId.HasValue)
                {
                    if (cntDic.ContainsKey(pipe.ToId.Value))
                    {
                        return true;
                    }
                }

                return false;
            }
        }
}
