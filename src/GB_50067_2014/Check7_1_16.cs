/*
 * Checks each indoor fire pool space's recorded fire durations for hydrant, sprinkler and foam
 * systems against fixed required values. Each mismatch adds a component for that space, with
 * storey-named description text, to one issue collection under case "2". The method returns null
 * when there are no such spaces, and otherwise an IssueModel built from the collected issues.
 */
#region

using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

#endregion

namespace FENBEVO.IDBAlgorithm.GB_50067_2014
{
    [ClauseIndex(Number = "GB 50067-2014-7.1.16")]
    public class Check7_1_16 : ClauseInspector
    {
        /// <summary>
        /// These limits are in hours, matching the "h" in the messages. A recorded value fails when
        /// it differs from its limit in either direction, not only when it falls short.
        /// </summary>
        private readonly double LimitHydrantFireDuration = 2;
        private readonly double LimitSprinklerFireDuration = 1;
        private readonly double LimitFoamFireDuration = 0.5;

        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var _issue = new IssueDic();

            var spaceList = _data.GetSpaces(SpaceCategory.IndoorFirePool);
            // With no indoor fire pool spaces the check returns null rather than an IssueModel.
            if (!spaceList.Any()) return null;

            foreach (var space in spaceList)
            {
                var info = space.GetExtendProperty<IndoorFirePoolInfo>();
                // The storey name is looked up once per space and reused in all three messages.
                var storey = StoreyUtils.GetStorey(space.StoreyId).StoreyName;
                //计算消火栓灭火系统火灾延续时间
                var limit = LimitHydrantFireDuration;
                var value = info.HydrantFireDuration;
                if (value.IsNotEqual(limit))
                {
                    var condition = new Description($"建筑消火栓系统火灾延续时间未按{limit}h计算", false);
                    var description = new Description(

                        $"{storey}层室内消防水池的消火栓系统火灾延续时间为{value} h,未按{limit}h计算", false);
                    var component = IssueModelUtils.GetComponent(space, description);
                    // One space can add up to three components, one for each system whose duration
                    // differs.
                    _issue.AddComponent(new IssueCaseInfo("2", condition), component);
                }

                //计算自动喷水灭火系统火灾延续时间
                limit = LimitSprinklerFireDuration;
                value = info.SprinklerFireDuration;
                if (value.IsNotEqual(limit))
                {
                    var condition = new Description($"建筑自动喷水灭火系统火灾延续时间未按{limit}h计算", false);
                    var description = new Description(

                        $"{storey}层室内消防水池的自动喷水灭火系统统火灾延续时间为{value} h,未按{limit}h计算", false);
                    var component = IssueModelUtils.GetComponent(space, description);
                    _issue.AddComponent(new IssueCaseInfo("2", condition), component);
                }

                //计算泡沫灭火系统火灾延续时间
                limit = LimitFoamFireDuration;
                value = info.FoamFireDuration;
                if (value.IsNotEqual(limit))
                {
                    var condition = new Description($"建筑泡沫灭火系统火灾延续时间未按{limit}h计算", false);
                    var description = new Description(
                        $"{storey}层室内消防水池的泡沫灭火系统火灾延续时间为{value} h,未按{limit}h计算", false);
                    var component = IssueModelUtils.GetComponent(space, description);
                    _issue.AddComponent(new IssueCaseInfo("2", condition), component);
                }
            }

            // This is still returned when every duration matched, and then no components have been
            // added.
            return new IssueModel(_issue, null);
        }
    }
}
