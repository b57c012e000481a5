/*
 * Flags bedrooms, living rooms and kitchens of residential buildings that sit below ground, by
 * comparing each space's bounding box with the building's ground elevation. A space wholly at or
 * below ground is reported as being in a basement, and one that straddles ground level as being in
 * a semi-basement. Spaces whose lowest point is at or above ground, or that have no bounding box,
 * produce nothing.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    [ClauseIndex(Number = "GB 50096-2011-6.9.1")]
    public class Check6_9_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var building = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            if (BuildingInfoUtils.IsResidence(building) == false)
            {
                return null;
            }

            ///输出结果
            IssueDic issueDic = new IssueDic();

            List<Space> spaceList = new List<Space>();
            spaceList.AddRange(_data.GetSpaces(SpaceCategory.Bedroom));
            spaceList.AddRange(_data.GetSpaces(SpaceCategory.LivingRoom));
            spaceList.AddRange(_data.GetSpaces(SpaceCategory.Kitchen));

            // Ground elevation is scaled by 1000 before it is compared with bounding-box Z values.
            double groundElevation = BuildingInfoUtils.GetDefaultBuildingInfo(_data).GroundElevation * 1000;
            foreach (var space in spaceList)
            {
                var bb = IDBGeometryUtils.GetBoundingBox(space);
                if (bb == null) continue;

                if (bb.Min.Z >= groundElevation)
                {
                    // 布置在地面以上
                }
                else
                {
                    // 不在地面以上
                    var narrowMessage = new Description();
                    var detailedmessage = new Description();
                    // With ground at 0, a box from -3000 to -100 counts as basement, while one
                    // from -1000 to 2000 counts as semi-basement and is always reported, since no
                    // protective measures are checked.
                    if (bb.Max.Z <= groundElevation)
                    {
                        narrowMessage.Append("卧室、起居室（厅）、厨房不应布置在地下室");
                        detailedmessage.Append($"{space.Name}" + "布置在地下室");
                    }
                    else
                    {
                        narrowMessage.Append("卧室、起居室（厅）、厨房布置在半地下室时，未对采光、通风、日照、防潮、排水及安全防护采取措施");
                        detailedmessage.Append($"{space.Name}" + "布置在半地下室，未对采光、通风、日照、防潮、排水及安全防护采取措施");
                    }
                    
                    var comp = IssueModelUtils.GetComponent(space, detailedmessage);
                    issueDic.AddComponent(
                        new IssueCaseInfo("0", narrowMessage),
                        comp);
                }
            }

            return new IssueModel(issueDic);
        }
    }
}
