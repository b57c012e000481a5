/*
 * Flags each fire alarm of the speaker or broadcast-speaker type that sits on the same face of its
 * host wall as one or more emergency lights. Alarms and lights are matched to a wall through
 * HostId. The wall's location is parsed into a 2D segment, and the side each point is on comes
 * from the sign of a Crossed value taken from the wall's end point. Each flagged alarm yields one
 * component that lists the offending lights, filed under case "3".
 */
using System.Collections.Generic;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    /// <summary>
    /// 火灾光警报器不宜与安全出口指示标志设置在同一面墙上。
    /// </summary>
    [ClauseIndex(Number = "GB 50116-2013-6.5.1")]
    public class Check6_5_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            List<FireAlarm> faList = _data.Get<FireAlarm>().FindAll(o => o.FireAlarmType == FireAlarmType.FireAlarmSpeakers || o.FireAlarmType == FireAlarmType.BroadcastSpeakers); // 火灾光警报器
            List<Lighting> litList = _data.Get<Lighting>().FindAll(o => o.LightingType == LightingType.Emergency); // 安全出口指示标志灯具
            // With no alarms or no emergency lights there is nothing to pair, so null is returned
            // instead of an empty IssueModel.
            if (!faList.Any() || !litList.Any())
            {
                return null;
            }
            List<Wall> wallList = _data.Get<Wall>();

            IssueDic issueDic = new IssueDic();
            Description content = new Description("火灾光警报器不宜与安全出口指示标志灯具设置在同一面墙上。");
            foreach (var firealarm in faList)
            {
                Wall hostWall = wallList.Find(o => o.Id == firealarm.HostId);
                if (hostWall == null)
                {
                    continue;
                }
                // Only lights hosted by the same wall id are candidates, so lights on other walls
                // are never compared, even if those walls are collinear.
                List<Lighting> litHostWallList = litList.FindAll(o => o.HostId == hostWall.Id);
                if (!litHostWallList.Any())
                {
                    continue;
                }

                Segment2d hostWallSeg2d = JsonConverter.ToSegment2d(hostWall.StrLocation);
                if (hostWallSeg2d == null)
                {
                    continue;
                }

                // The wall vector and both point vectors start at the wall's end point, so one
                // direction convention applies to every value and only the sign of the Crossed
                // results matters.
                Vector2d wallVec = new Vector2d(hostWallSeg2d.EndPoint, hostWallSeg2d.StartPoint);
                var faEP = JsonConverter.ToPoint2d(firealarm.StrLocation);
                if (!faEP.HasValue)
                {
                    continue;
                }
                // 火灾光警报器终点
                Vector2d faEPVec = new Vector2d(hostWallSeg2d.EndPoint, faEP.Value);

                List<Lighting> litOnWallContourList = litHostWallList.FindAll(o =>
                {
                    var olitEP = JsonConverter.ToPoint2d(o.StrLocation);
                    if (!olitEP.HasValue)
                    {
                        return false;
                    }

                    Vector2d olitEPVec = new Vector2d(hostWallSeg2d.EndPoint, olitEP.Value);
                    // The product is positive only when the alarm and the light give Crossed
                    // values of the same sign, which for a 2D cross product means the same side of
                    // the wall line. For values +5 and +3 the product is 15 and the light is
                    // flagged; for +5 and -3 it is -15 and the light, on the opposite face, is
                    // skipped. A point exactly on the line gives 0 and is never flagged.
                    return (wallVec.Crossed(faEPVec) * wallVec.Crossed(olitEPVec)) > 0;
                });
                if (!litOnWallContourList.Any())
                {
                    continue;
                }

                Description message = new Description(firealarm.FireAlarmType.ToDescription() + "与安全出口指示标志灯具设置在了同一面墙上");
                Component component = IssueModelUtils.GetComponent(firealarm,
                    message, litOnWallContourList.ConvertAll(o => (GraphicElement)o));
                issueDic.AddComponent(new IssueCaseInfo("3", content), component);
            }

            return new IssueModel(issueDic);
        }
    }
}
