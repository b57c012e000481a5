/*
 * Flags cable trays that are joined where they pass through a slab or wall. A tray whose location
 * segment has different top and bottom Z is tested against slabs: the slab's bounding box must
 * overlap the tray's Z range and the tray's start point, in plan, must lie inside the slab's
 * horizontal outline. A tray with equal Z ends is tested against walls on the same storey: the
 * wall's height span must overlap the tray and the two location segments must intersect in plan.
 * The matched slabs or walls are attached to the tray's issue. Returns null when there are no
 * cable trays.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace FENBEVO.IDBAlgorithm.GB_51348_2019
{

    /// <summary>
    /// 附录 B 8.5.12 爆炸火灾危险场所电缆敷设：  
    /// 电缆桥架不得在穿过楼板或墙体等处进行连接。
    /// </summary>
    [ClauseIndex(Number = "GB 51348-2019-8.5.12")]
    public class Check8_5_12 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var cableTrayList = _data.Get<CableTray>();
            if (!cableTrayList.Any())
            {
                return null;
            }
            var slabs = _data.Get<Slab>();
            var walls = _data.Get<Wall>();

            IssueDic issueDic = new IssueDic();
            Description clauseParagraph = new Description("电缆桥架不得在穿过楼板或墙体等处进行连接");
            foreach (var ct in cableTrayList)
            {
                // Trays whose location cannot be parsed into a segment are skipped without any
                // issue.
                var curve = JsonConverter.ToSegment3d(ct.StrLocation);
                if (curve == null)
                {
                    continue;
                }
                double topZ = LineUtils.GetTopZ(curve);
                double botZ = LineUtils.GetBottomZ(curve);
                Description insertionParagraph = new Description(ct.Name + "在穿过", true);
                List<GraphicElement> objs = new List<GraphicElement>();
                // Any tray whose end heights differ, sloped as well as vertical, takes the slab
                // branch; only trays with equal heights are tested against walls.
                if (topZ.IsNotEqual(botZ))
                {
                    // 楼板
                    var result = slabs.FindAll(o =>
                    {
                        var ebox = IDBGeometryUtils.GetBoundingBox(o);
                        if (ebox == null)
                        {
                            return false;
                        }
                        // Touching does not count as overlap: for a tray spanning 3000 to 6000, a
                        // slab box from 2800 to 3000 has Max.Z not greater than 3000 and is
                        // rejected.
                        if (ebox.Min.Z.IsNotLess(topZ) || ebox.Max.Z.IsNotGreater(botZ))
                        {
                            return false;
                        }
                        BoundarySurface2d sfGraEle = new BoundarySurface2d();
                        List<Segment3d> horiSurfOutline;
                        // Slabs with no horizontal outline cannot be tested and are treated as not
                        // crossed.
                        if (!CheckUtils.GetGraphicElementHorizontalSurfaceOutline(o, out horiSurfOutline))
                        {
                            return false;
                        }
                        horiSurfOutline.ForEach(x =>
                        {
                            sfGraEle.AppendBoundary(x.To2d());
                        });
                        // Only the tray's start point is tested against the outline, not the whole
                        // segment.
                        return sfGraEle.Contains(curve.StartPoint.To2d());
                    });
                    if (result.Any())
                    {
                        insertionParagraph.Append("楼板", "");
                        objs.AddRange(result);
                    }
                }
                else
                {
                    //墙体
                    var result = walls.FindAll(o =>
                    {
                        return StoreyUtils.IsSameStorey(o, ct);
                    }).FindAll(o =>
                    {
                        Segment3d wallSeg = JsonConverter.ToSegment3d(o.StrLocation);
                        if (wallSeg == null)
                        {
                            return false;
                        }
                        // A wall's vertical span is taken as its location Z up to Z plus Height,
                        // with the same rule that touching ends do not count.
                        if (wallSeg.StartPoint.Z.IsNotLess(topZ) || (wallSeg.StartPoint.Z + o.Height).IsNotGreater(botZ))
                        {
                            return false;
                        }
                        // 墙与线是否相交
                        List<Point2d> ptCrosses;
                        // Any plan intersection is enough; the returned points are not used.
                        if (CurveUtils.GetInsertPoints(curve.To2d(), wallSeg.To2d(), out ptCrosses))
                        {
                            return true;
                        }
                        return false;
                    });
                    if (result.Any())
                    {
                        insertionParagraph.Append("墙体", "");
                        objs.AddRange(result);
                    }
                }
                // IsValid stands for whether "楼板" or "墙体" was appended, and only then is the
                // closing text added and an issue raised.
                if (insertionParagraph.IsValid())
                {
                    insertionParagraph.Append("处进行了连接", "");
                    var component = IssueModelUtils.GetComponent(ct, insertionParagraph, objs);
                    issueDic.AddComponent(new IssueCaseInfo("2", clauseParagraph), component);
                }
            }
            return new IssueModel(issueDic);
        }   
    }
}
