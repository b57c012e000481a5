/*
 * When a project has no control room, checks that each FGAC-type fire controller lies inside a
 * public-service space. Projects with a control room, or without FGAC controllers, return null.
 * Otherwise each controller not found inside any public-service space yields one issue under a
 * shared main description.
 */
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    [ClauseIndex(Number = "GB 50116-2013-8.3.1")]
    public class Check8_3_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var controlRooms = DataFilterExtension4Space.GetSpaces(_data, SpaceCategory.Control);
            // Any control-room space at all exempts the whole project from this check.
            if (controlRooms.Any())
            {
                return null;
            }

            var targetFireControllers = _data.Get<FireController>().FindAll(o => o.FireControllerType == FireControllerType.FGAC);
            if (!targetFireControllers.Any())
            {
                return null;
            }

            var targetSpaces = DataFilterExtension4Space.GetSpaces(_data, SpaceCategory.PublicService);

            var issueDic = new IssueDic();
            var mainDescription = new Description("当无消防控制室时，" + FireControllerType.FGAC.ToDescription() + "应设置在有人值班的场所", false);

            foreach (FireController fgAC in targetFireControllers)
            {
                // A controller passes if IsInSpace holds for at least one public-service space; if
                // there are no such spaces, every FGAC controller is reported.
                if (!targetSpaces.Any(o => SpaceUtils.IsInSpace(fgAC, o, true)))
                {
                    var description = new Description("当无消防控制室时，" + fgAC.TypeName + "未设置在有人值班的场所", false);
                    var component = IssueModelUtils.GetComponent(fgAC, description, null, null);
                    issueDic.AddComponent(new IssueCaseInfo("2", mainDescription), component);
                }
            }
            return new IssueModel(issueDic);
        }
    }
}
