/*
 * Checks the residential socket rules in two passes, and only for buildings classed as residences.
 * The first pass counts the qualifying sockets in every bedroom, living room, kitchen and toilet
 * against a per-room minimum; kitchens and toilets count only splash-proof sockets. The second
 * pass checks, for each suite, that at least one socket is assigned to each of five appliance
 * types. Both passes record their results under the same clause case, with one component per room
 * and one per suite.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// GB 50096-2011-8.7.6     
    /// 第8.7.6条
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-8.7.6")]
    public class Check8_7_6 : ClauseInspector
    {
        /// <summary>
        /// Returns null for non-residential buildings. Otherwise it returns an IssueModel, which is
        /// empty when there are no matching rooms or suites.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            if (!BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
                return null;
            var iDic = new IssueDic();
            //插座列表
            var sockets = _data.Get<Socket>();
            //住宅空间, 套型
            var suiteTypes = _data.GetSpaces(SpaceCategory.Suite);
            var rooms = new List<Space>();//房间
            rooms.AddRange(_data.GetSpaces(SpaceCategory.BedRoom));//卧室
            rooms.AddRange(_data.GetSpaces(SpaceCategory.LivingRoom));//起居室
            rooms.AddRange(_data.GetSpaces(SpaceCategory.Kitchen));//厨房
            rooms.AddRange(_data.GetSpaces(SpaceCategory.Toilet));//卫生间

            var clauseDescriptionProject1 = new Description("住宅套内电源插座应根据住宅套内空间和家用电器设置，电源插座的数量不应少于表8．7．6的规定", false);
            foreach (var targetRoom in rooms)
            {
                // The default minimum of 2 covers bedrooms and kitchens. Toilets lower it to 1 and
                // living rooms raise it to 3. The toilet test comes first, so it wins if a space
                // matches more than one category.
                var socketCountLimit = 2;
                var isSplashProof = false;//是否需要防溅水插座
                if (targetRoom.Is(SpaceCategory.Toilet))  //卫生间对象数量最小为1
                {
                    socketCountLimit = 1;
                    isSplashProof = true;
                }
                else if (targetRoom.Is(SpaceCategory.Kitchen)) //厨房对象数量最小为2
                {
                    isSplashProof = true;
                }
                else if (targetRoom.Is(SpaceCategory.LivingRoom))//起居室对象数量最小为3
                {
                    socketCountLimit = 3;
                }
                //先筛选出房间内的的插座 
                var targetRoomSockets = sockets.FindAll(o => (o.RoomId == targetRoom.Id) && o.ProngType == ProngType.Proper);
                // In kitchens and toilets, sockets that are not splash-proof are dropped. For
                // example, a kitchen with three Proper sockets, only one of them splash-proof,
                // counts 1 and fails its minimum of 2.
                if (isSplashProof)
                {
                    //卫生间、厨房内的插座要求防溅水
                    targetRoomSockets = targetRoomSockets.FindAll(o => o.IsSplashProofSocket == isSplashProof);
                }

                var socketCount = targetRoomSockets.Count;
                var clauseComponentDescription = new Description($"{targetRoom.Name}内安装的一个单相三线和一个单相二线的插座的个数为{socketCount}", false);
                ComponentResult componentResult;
                // A room fails only when its count is strictly below the minimum, so a living room
                // with exactly 3 sockets passes.
                if (socketCount < socketCountLimit)
                {
                    clauseComponentDescription.Append($"小于规范规定的{socketCountLimit}个", Separator.Comma);
                    componentResult = ComponentResult.Ng;
                }
                else
                {
                    clauseComponentDescription.Append($"不小于规范规定的{socketCountLimit}个", Separator.Comma);
                    componentResult = ComponentResult.Ok;
                }

                var component1 = IssueModelUtils.GetComponent(componentResult, targetRoom, clauseComponentDescription);
                iDic.AddComponent(new IssueCaseInfo("0", clauseDescriptionProject1), component1);
            }

            foreach (var suiteType in suiteTypes)
            {
                var clauseComponentDescription = new Description(suiteType.Name + "内安装的", true);
                // Suite membership is decided geometrically by SpaceUtils.IsInSpace, not by
                // RoomId. Sockets in rooms missing from the first pass can still count here.
                var targetRoomSockets = sockets.FindAll(o => SpaceUtils.IsInSpace(o, suiteType, true));
                ComponentResult componentResult;
                if (!CheckSocketCountForDevice(targetRoomSockets, out var notUsedDeviceTypes))
                {
                    componentResult = ComponentResult.Ng;
                    notUsedDeviceTypes.ForEach(o =>
                    {
                        // Each missing appliance type is appended by its ToDescription text. A
                        // comma is placed before it only once the description reports IsValid.
                        clauseComponentDescription.Append(o.ToDescription(), clauseComponentDescription.IsValid() ? Separator.Comma : Separator.Nothing);
                    });
                    // The message states a count of 0 because any listed type had no socket at
                    // all.
                    clauseComponentDescription.Append("专用单相三线插座个数为0，小于规范规定的1个", "");
                }
                else
                {
                    componentResult = ComponentResult.Ok;
                    clauseComponentDescription.Append("（洗衣机、冰箱、排油烟机、排风机及空调）专用单相三线插座的个数都满足规范规定", "");
                }

                var component = IssueModelUtils.GetComponent(componentResult,
                    suiteType, clauseComponentDescription);
                iDic.AddComponent(new IssueCaseInfo("0", clauseDescriptionProject1), component);
            }

            return new IssueModel(iDic);
        }

        /// <summary>
        /// 校验插座(洗衣机、冰箱、排油烟机、排风机、空调)
        /// </summary>
        /// <param name="sockets"></param>
        /// <param name="notUsedDeviceTypes"></param>
        /// <returns></returns>
        private bool CheckSocketCountForDevice(List<Socket> sockets, out List<UsedDeviceType> notUsedDeviceTypes)
        {
            // The out list is always created, so it is never null even when the method returns
            // true.
            notUsedDeviceTypes = new List<UsedDeviceType>();
            var deviceTypeList = new List<UsedDeviceType>()
            {
                UsedDeviceType.WashingMachine,
                UsedDeviceType.Refrigerator,
                UsedDeviceType.RangeHood,
                UsedDeviceType.AirCirculationDuct,
                UsedDeviceType.AirConditioner
            };

            foreach (UsedDeviceType type in deviceTypeList)
            {
                // A single socket tagged with a type satisfies that type. An empty socket list
                // therefore reports all five types as missing.
                if (!sockets.Any(o => o.UsedDeviceType == type))
                {
                    notUsedDeviceTypes.Add(type);
                }
            }

            // The method returns true only when all five appliance types have at least one socket.
            return !notUsedDeviceTypes.Any();
        }
    }
}
