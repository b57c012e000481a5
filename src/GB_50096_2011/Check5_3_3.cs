/*
 * Reports, for residential buildings, each room lying in a kitchen that lacks one or more of six
 * named kitchen fittings. Candidate fittings are proxies and rooms whose names contain a fitting
 * name. Each room's matches go into a per-room map keyed by fitting name, and a second pass
 * compares that map with the full list. Rooms with zero area, no enclosing kitchen or unparseable
 * boundary loops get no entry, so they are never reported. A room with an entry but no matches is
 * reported as missing all six.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    [ClauseIndex(Number = "GB 50096-2011-5.3.3")]
    public class Check5_3_3 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            if (!_data.GetDefaultBuildingInfo().IsResidence())
                return null;

            // ToDictionary throws if two room spaces share an Id.
            Dictionary<long, Space> roomDic = _data.GetSpaces(SpaceCategory.STROOM).ToDictionary(x => x.Id);
            _data.GetSpaces(SpaceCategory.STLAVATORY).FindAll(x => x.Name.Contains("厨房预留位置"));
            List<Space> kitchens = _data.GetSpaces(SpaceCategory.STKITCHEN);
            List<string> equipNames = new List<string>() { "洗涤池", "案台", "炉灶", "排油烟机", "热水器", "排烟井" };
            Dictionary<string, List<GraphicElement>> equipDic = new Dictionary<string, List<GraphicElement>>();
            List<Proxy> proxies = _data.Get<Proxy>();
            List<Space> spaces = _data.GetRooms();
            // equipDic holds one list per fitting name, possibly empty; it is built once and
            // reused for every room.
            foreach (string equipName in equipNames)
            {
                // Matching is by substring, so an element whose name contains two fitting names is
                // listed under both.
                List<GraphicElement> goes = proxies.Where(x => x.Name.Contains(equipName)).ToList<GraphicElement>();
                goes.AddRange(spaces.Where(x => x.Name.Contains(equipName)));
                equipDic.Add(equipName, goes);
            }
            Dictionary<long, Dictionary<string, List<GraphicElement>>> objMarkDic = new Dictionary<long, Dictionary<string, List<GraphicElement>>>();
            foreach (long roomId in roomDic.Keys)
            {
                Space room = roomDic[roomId];
                if (room.Area == 0)
                    continue;
                // Only the first kitchen that the room lies in is used; any later match is
                // ignored.
                Space kitchen = kitchens.FirstOrDefault(x => room.IsInSpace(x));
                if (kitchen == null)
                    continue;

                List<List<ICurve3d>> boundLines = JsonConverter.ConvertJsonToBoundaryLoops3d(room.BoundaryLoops);
                List<List<Segment3d>> roomBoundSegments = new List<List<Segment3d>>();
                if (!CurveUtils.ParseBoundLine(boundLines, out roomBoundSegments))
                {
                    continue;
                }

                // The entry is created before matching, so a room with no matched fittings still
                // reaches the report pass with an empty map.
                objMarkDic[roomId] = new Dictionary<string, List<GraphicElement>>();
                foreach(var key in equipDic.Keys)
                {
                    foreach(GraphicElement go in equipDic[key])
                    {
                        if (go.StrLocation == null)
                            continue;
                        if (!go.IsInSpace(kitchen))
                            continue;

                        // An element must lie in the kitchen. If it is outside the room itself, it
                        // is still accepted while the room's DistanceRatio to it is at most 1.2: a
                        // ratio of 1.25 rejects it and 1.2 keeps it.
                        if (!go.IsInSpace(room))
                        {
                            if (room.DistanceRatio(go).Value > 1.2)
                            {
                                continue;
                            }
                        }
                        // Keys enter the per-room map only here, so its key count is the number of
                        // distinct fitting names matched for the room.
                        objMarkDic[roomId].AddToDict(key, go);
                    }
                }
            }
            IssueDic issues = new IssueDic();
            foreach (var roomId in objMarkDic.Keys)
            {
                var space = roomDic[roomId];
                // Keys come only from the six names, so a count below six means some are missing;
                // for example, four matched keys leave two names in missedEquips.
                if (objMarkDic[roomId].Keys.Count != equipNames.Count)
                {
                    Dictionary<string, List<GraphicElement>> marks = objMarkDic[roomId];
                    List<string> missedEquips = equipNames.Except(marks.Keys).ToList();
                    if (missedEquips.Any())
                    {
                        Description issueDescript = new Description("厨房内缺少", false);
                        var storey = space.GetStorey();
                        var floor = storey.GetStoreyNo();
                        Description caseDescGen3 = new Description($"位于{floor}F的{space.Name}内缺少", false);
                        issueDescript.Append(missedEquips[0]);
                        caseDescGen3.Append(missedEquips[0]);
                        // Names after the first are joined with "、", so missing fittings A and B
                        // read "A、B", followed by the reserved-space suffix.
                        for (int i = 1; i < missedEquips.Count; i++)
                        {
                            issueDescript.Append("、" + missedEquips[i]);
                            caseDescGen3.Append($"、" + missedEquips[i]);
                        }
                        issueDescript.Append("或为其预留位置");
                        caseDescGen3.Append("或为其预留位置");
                        
                        // Only matched elements on the room's own storey are attached to the issue
                        // as related objects.
                        var relatedSubObjs = new List<GraphicElement>();
                        foreach (var key in marks.Keys)
                        {
                            relatedSubObjs.AddRange(marks[key].Where(x=>x.IsOnStorey(storey)));
                        }
                        var component = space.GetComponent(caseDescGen3, relatedSubObjs);
                        issues.AddComponent(new IssueCaseInfo("0", issueDescript, default(LegendId), default(ViewType)), component);
                    }
                }
            }

            return new IssueModel(issues);
        }
    }
}
