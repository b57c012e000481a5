/*
 * Checks that broadcast speakers are spaced so that each one covers at most three storeys. Storeys
 * holding at least one speaker are sorted by number and walked in order. The lowest is compared
 * with the first storey, each one with the next speaker storey above it, and the highest with the
 * top storey. Each storey with a gap yields one issue, which can carry two messages when the
 * lowest speaker storey also has a wide gap above it.
 */
using System;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    [ClauseIndex(Number = "GB 50116-2013-7.6.2")]
    public class Check7_6_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            // Only speaker-type broadcasts count; if there are none, the clause returns null
            // instead of an empty result.
            var broadcastList = _data.Get<Broadcast>().FindAll(o => o.BroadcastType == BroadcastType.Speaker);
            if (!broadcastList.Any()) return null;

            var targetStoreys = StoreyUtils.GetStoreys().FindAll(o => broadcastList.Any(x => StoreyUtils.IsOnStorey(x, o))).OrderBy(y => y.StoreyNo).ToList();

            var issueDic = new IssueDic();
            var mainDescription = new Description("每台扬声器覆盖的楼层不应超过3层", false);

            int maxIndex = targetStoreys.Count();
            int firstStoreyNo = StoreyUtils.GetStoreyNo(StoreyUtils.GetFirstStorey());
            var maxStorey = StoreyUtils.GetMaxNoStorey();

            for (int i = 0; i < maxIndex; i++)
            {
                var description = new Description("位于", true);

                var storey = targetStoreys[i];
                int storeyNo = StoreyUtils.GetStoreyNo(storey);
                if (i == 0)
                {
                    // A difference above 2 means the first storey lies outside three storeys
                    // counted down from this one. For example, a first storey of 1 and a lowest
                    // speaker storey of 4 differ by 3 and are flagged.
                    if (storeyNo - firstStoreyNo > 2)
                    {
                        description.Append($"{storeyNo}F的扬声器未覆盖首层{StoreyUtils.GetFirstStorey().StoreyName}");
                    }
                }
                // With a single speaker storey, i is 0 and also equals maxIndex - 1, so neither
                // branch runs and only the first-storey test above applies.
                if (i > 0 && i == maxIndex - 1)
                {
                    // The highest speaker storey is compared against the top storey; the gap to
                    // the speaker storey below it is checked from that storey.
                    if (maxStorey.StoreyNo - storeyNo > 2)
                    {
                        description.Append($"{storeyNo}F的扬声器未覆盖顶层{maxStorey.StoreyName}");
                    }
                }
                else if (i < maxIndex - 1)
                {
                    // All but the last are compared with the next speaker storey above; e.g. 2F and
                    // 6F differ by 4 > 3, which is flagged.
                    int upStoreyNo = StoreyUtils.GetStoreyNo(targetStoreys[i + 1]);
                    if (upStoreyNo - storeyNo > 3)
                    {
                        description.Append($"{storeyNo}F的扬声器上方最近的扬声器楼层为{upStoreyNo}F，覆盖的楼层数超过了3层");
                    }
                }

                if (description.IsValid())
                {
                    var component = IssueModelUtils.GetComponent(storey, description, null, null);
                    issueDic.AddComponent(new IssueCaseInfo("2", mainDescription), component);
                }
            }

            return new IssueModel(issueDic);
        }
    }
}
