/*
 * Checks whether each storey except the roof has fire extinguishers, and reports one OK or
 * InvalidMeasure component per storey under a single case. For residences, high-rise buildings use
 * clause "0" and others use clause "1". Only extinguishers in rooms inside the storey's
 * public-area spaces count. For public buildings, clause "0" is used, and any extinguisher on the
 * storey that is tied to a known room counts. Any other building type makes Inspect return null
 * instead of an IssueModel.
 */
using System.Collections.Generic;
using System.Linq;

using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-8.1.10")]
    public class Check8_1_10 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var info = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            var suitableInstorey = _data.GetSpaces(SpaceCategory.PubicArea);
            var allRooms = _data.GetRooms();
            // Storeys are compared with != against the roof storey, so only that one storey is
            // left out.
            var storeys = _data.Get<Storey>().FindAll(s => s != StoreyUtils.GetRoofStorey());
            var fireExtinguishers = _data.Get<FireExtinguisher>();
            var issues = new IssueDic();
            var issueDes = new Description();
            // Starts as the mandatory clause "0". Only the non-high-rise residence branch switches
            // it to "1".
            var clauseNumber = "0";
            if (BuildingInfoUtils.IsResidence(info))
            {
                if (BuildingInfoUtils.IsHighCivil(info))
                {
                    issueDes.Append("高层住宅建筑的公共部位应设置灭火器", "");
                }
                else
                {
                    issueDes.Append("非高层的住宅建筑的公共部位宜设置灭火器", "");
                    clauseNumber = "1";
                }
                // One case object is built before the loop and shared by every storey's component.
                var issueCase = new IssueCaseInfo(clauseNumber, issueDes);
                foreach (var storey in storeys)
                {
                    var roomsInStorey = allRooms.FindAll(r => r.StoreyId == storey.Id);
                    var suitInstorey = suitableInstorey.FindAll(s => s.StoreyId == storey.Id);
                    // Keeps the rooms that lie in at least one of this storey's public-area spaces. With
                    // no public-area space on the storey, every room is kept.
                    var roomsInPublicArea = roomsInStorey.FindAll(r => suitInstorey.Count == 0 || suitInstorey.Any(st => { return SpaceUtils.IsInSpace(r, st, true); }));
                    // An extinguisher counts only when its RoomId matches a kept room. Example: a
                    // storey has rooms A and B, its only public-area space holds A, and the single
                    // extinguisher sits in B. Then fires is empty and the storey gets
                    // InvalidMeasure.
                    var fires = fireExtinguishers.FindAll(e => roomsInPublicArea.Any(r => r.Id == e.RoomId));
                    var hasFire = fires.Any();
                    // Both the public-area rooms and the matched extinguishers are attached, so a
                    // failing storey still points at the rooms that lack one.
                    var mainObjs = new List<IDBObject>();
                    mainObjs.AddRange(roomsInPublicArea);
                    mainObjs.AddRange(fires);
                    var des = new Description("该住宅建筑" + storey.StoreyName + "的公共部分", false);
                    des.Append(hasFire ? "设置了" : "未设置", "");
                    des.Append("灭火器", "");
                    var component = IssueModelUtils.GetComponent(hasFire ? ComponentResult.OK : ComponentResult.InvalidMeasure,
                        storey, des, mainObjs);
                    issues.AddComponent(issueCase, component);
                }
            }

            else if (BuildingInfoUtils.IsPublic(info))
            {
                issueDes.Append("公共建筑内应设置灭火器", "");
                var issueCase = new IssueCaseInfo(clauseNumber, issueDes);

                foreach (var storey in storeys)
                {
                    // The storey must match, and the RoomId must belong to some room anywhere in
                    // the model. Public areas do not matter here, unlike the residence branch.
                    var fireExtinguishersInStorey = fireExtinguishers.FindAll(f => f.StoreyId == storey.Id)
                        .FindAll(e => allRooms.Any(r => r.Id == e.RoomId));
                    var hasFire = fireExtinguishersInStorey.Any();
                    var des = new Description("该公共建筑" + storey.StoreyName, false);
                    des.Append(hasFire ? "设置了" : "未设置", "");
                    des.Append("灭火器", "");
                    var component = IssueModelUtils.GetComponent(hasFire ? ComponentResult.OK : ComponentResult.InvalidMeasure,
                         storey, des, fireExtinguishersInStorey.ConvertAll(f => f as IDBObject));
                    issues.AddComponent(issueCase, component);
                }
            }
            else
                return null;
            return new IssueModel(issues, null);
        }
    }
}
