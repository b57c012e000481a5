/*
 * Checks, storey by storey, whether entrance doors get in each other's way by testing their plan
 * outlines for intersection. Inspect compares every pair of doors on a storey with doorsIsInserted
 * and records an issue for each intersecting pair. Afterwards it records a non-issue for each door
 * that met no other door.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50096-2011-5.8.5")]
    public class Check5_8_5 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();

            Description issueCaseInfoDescription = new Description("向外开启的户门不应妨碍公共交通及相邻户门开启");

            List<Door> doors = SuiteTypeUtils.GetEntranceDoors();
            foreach (var sotrey in StoreyUtils.GetStoreys())
            {
                List<Door> outDoors = doors.FindAll(x => StoreyUtils.IsOnStorey(x, sotrey));
                // Door ids must be unique within a storey, since Add throws on a repeat; the flags
                // carry the pair results into the second loop.
                Dictionary<long, Boolean> doorInsertedFlag = new Dictionary<long, bool>();
                outDoors.ForEach(x => doorInsertedFlag.Add(x.Id, false));
                // Each unordered pair is visited once, with i below j. With fewer than two doors
                // no pair is tested and every door is reported as a non-issue.
                for (int i = 0; i < outDoors.Count - 1; i++)
                {
                    Door iDoor = outDoors[i];
                    for (int j = i + 1; j < outDoors.Count; j++)
                    {
                        Door jDoor = outDoors[j];
                        if (doorsIsInserted(iDoor, jDoor))
                        {
                            doorInsertedFlag[iDoor.Id] = true;
                            doorInsertedFlag[jDoor.Id] = true;

                            Description description = new Description("该户门妨碍相邻户门的开启");
                            // The issue is filed on the earlier door with the later one attached,
                            // so a door clashing with several doors appears in several components.
                            Component component = IssueModelUtils.GetComponent(ComponentResult.Issue, iDoor, description, new List<Door> { jDoor });
                            // true 就添加问题图元，false就添加正常图元
                            issueDic.AddComponent(new IssueCaseInfo("0", issueCaseInfoDescription, LegendId.Legend_1), component);
                        }
                    }
                }
                foreach (var door in outDoors)
                {
                    if (!doorInsertedFlag[door.Id])
                    {
                        Description description = new Description("该户门不妨碍相邻户门的开启");
                        Component component = IssueModelUtils.GetComponent(ComponentResult.NotIssue, door, description);
                        issueDic.AddComponent(new IssueCaseInfo("0", issueCaseInfoDescription, LegendId.Legend_1), component);
                    }

                }

            }

            return new IssueModel(issueDic);
        }

        private bool doorsIsInserted(Door door, Door other)
        {
            // Each door's loops are flattened into one curve list. Two doors touch when any curve
            // of one meets any curve of the other; the first hit returns true, and empty outlines
            // give false.
            var doorBoundaryLoops = JsonConverter.ConvertJsonToBoundaryLoops2d(door.BoundaryLoops);
            List<ICurve2d> doorICurves = new List<ICurve2d>();
            doorBoundaryLoops.ForEach(x => doorICurves.AddRange(x));

            var otherBoundaryLoops = JsonConverter.ConvertJsonToBoundaryLoops2d(other.BoundaryLoops);
            List<ICurve2d> doorJCurves = new List<ICurve2d>();
            otherBoundaryLoops.ForEach(x => doorJCurves.AddRange(x));

            //遍历每条curve 进行相交判断
            foreach (ICurve2d curveI in doorICurves)
            {
                foreach (ICurve2d curveJ in doorJCurves)
                {
                    if (CurveUtils.IsInserted(curveI, curveJ))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
