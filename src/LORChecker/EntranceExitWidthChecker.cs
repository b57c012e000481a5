/*
 * Measures the width of an entrance platform room (入口平台) along its door's facing direction and
 * compares it with a required length. Check finds a door connected to the room and casts a line
 * from the door's location along its facing orientation. It collects the line's crossings with the
 * straight edges of the room's boundary loops. The distance between the first and last crossing is
 * the width, reduced by the door's opening width when the door opens into the room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;

using FENBEVO.DesignRule;

namespace FENBEVO.IDBAlgorithm.LORChecker
{
    public class EntranceExitWidthChecker : EAOpAVChecker
    {
        public override Type ParentType => null;

        #region IDesignRuleChecker成员
        protected override bool Match(object element, EntityAttribute ea, AttributeValue av)
        {
            return ea.Entity == "入口平台" && ea.Attribute == "宽度";
        }
        protected override CheckResult Check(object element, EntityAttribute ea, AttributeValue av, Op op, CheckOptions options)
        {
            CheckResult checkResult = new CheckResult();
            // Result starts false, so every early return below, including a room with no connected
            // door, reports failure.
            checkResult.Result = false;
            var sMeasureValue = av.Name + av.Unit;
            if (!TextValueParser.Instance.TryParse(sMeasureValue, MeasureType.Length, out MeasureValue measureValue))
            {
                checkResult.Result = false;
                return checkResult;
            }

            if (!measureValue.ConvertToIDBDefault(out double idbMeasureValue))
            {
                checkResult.Result = false;
                return checkResult;
            }

            // Only elements that resolve to a Space are measured; any other element returns the
            // initial false result.
            if (element.IsRoom(out Space entrance))
            {
                //获取入口门
                var entranceExit = GlobalDataFilter._data.Get<FENBEVO.IDBModel.DataDefinition.Door>().Find(d => d.ConnectToSpace(entrance));
                if (entranceExit == null)
                {
                    return checkResult;
                }
                var location = JsonConverter.ToPoint2d(entranceExit.StrLocation).Value;
                var orient = JsonConverter.ToVector2d(entranceExit.FacingOrientation).Value;
                var line = new Line2d(location, orient);                //门射线
                var curvesLoops = entrance.BoundaryLoops.ConvertJsonToBoundaryLoops2d();
                var crossPoints = new List<Point2d>();                  //获取射线与房间轮廓交点
                foreach (var loop in curvesLoops)
                {
                    foreach (var curve in loop)
                    {
                        // Only Segment2d edges are intersected; arcs and other curve kinds
                        // contribute no crossings.
                        if (curve is Segment2d segment)
                        {
                            var p = line.Cross(curve as Segment2d);
                            if (p.HasValue)
                            {
                                crossPoints.Add(p.Value);
                            }
                        }
                    }
                }
                // With fewer than two crossings no width can be formed, and the result stays false
                // with no description.
                if (crossPoints.Count >= 2)
                {
                    // First and last are taken in loop and curve order, not sorted along the line;
                    // e.g. crossings found at x=0 and then x=3000 give 3000.
                    var length = crossPoints.First().Distance(crossPoints.Last());
                    if (entranceExit.IsToSpace(entrance))
                    {
                        var openingWidth = entranceExit.OpeningWidth;
                        // E.g. a 3000 crossing distance with a door opening width of 900 leaves
                        // 2100 to compare with the requirement.
                        length -= openingWidth;
                    }
                    var result = DoubleExtend.Compare(length, idbMeasureValue, op.Name, 1e-6);
                    var resultString = result ? "满足" : "不满足";
                    var description = $"{ea.Entity}的{ea.Attribute}为{length}mm，{resultString}{op.Name}{sMeasureValue}的要求";
                    checkResult.Description = string.IsNullOrEmpty(checkResult.Description) ? description : checkResult.Description + "; " + description;                
                    checkResult.Result = result;
                }
            }

            return checkResult;
        }


        public override List<string> Entities { get; } = new List<string>
        {
            "入口平台"
        };

        public override List<string> Attributes { get; } = new List<string>
        {
            "宽度"
        };
        #endregion
    }
}
