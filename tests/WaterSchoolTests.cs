/*
 * Tests that run building-code clauses against example JSON models and check which element ids
 * each clause reports, with what descriptions and verdicts. WaterSchool runs a clause on
 * water-school.json and flattens the findings into (id, description, result) tuples. Tests that
 * need a changed model pass ClauseRun.Load a callback that edits the parsed JSON, then inspect the
 * returned model. Every WaterSchool call inspects the model again, so Ids and Of each repeat the
 * whole clause run. Most assertions compare whole sequences, so the order in which a clause
 * reports its findings is part of what is checked.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FENBEVO.IDBAlgorithm.Tests
{
    /// <summary>Runs the clauses of GB 50015 and GB 50099 on example/models/water-school.json.</summary>
    internal static class WaterSchool
    {
        /// <summary>The clause's findings: element id and description, in the order the clause reports them.</summary>
        public static List<(string Id, string Description, ComponentResult? Result)> Run(string clause)
        {
            // Inspect takes the model file name and the full clause code; its result goes straight
            // to Findings, which yields pairs whose Finding part holds the element id, description
            // and verdict.
            var result = ClauseRun.Inspect("water-school.json", clause);
            // Only the Finding half of each pair is kept; the issue title is dropped. ToList lets
            // tests index findings by their reported position.
            return ClauseRun.Findings(result).Select(f => (f.Finding.Id, f.Finding.Description, f.Finding.Result)).ToList();
        }

        /// <summary>The ids of the elements the clause reports, each once, in order.</summary>
        public static string[] Ids(string clause)
        {
            // Distinct keeps each id's first occurrence, then ids are sorted by numeric value, not
            // as text: "411", "3102", "3104" stay in that order, though text sorting would put
            // "3102" first. Any id that is not a whole number makes long.Parse throw.
            return Run(clause).Select(f => f.Id).Distinct().OrderBy(i => long.Parse(i)).ToArray();
        }

        /// <summary>The one description the clause reports for the element.</summary>
        public static string Of(string clause, string id)
        {
            // Single throws if the element has no finding or more than one under this clause, so
            // Of is only used where each element gets exactly one description.
            return Run(clause).Single(f => f.Id == id).Description;
        }
    }

    /// <summary>GB 50015-2019, water supply and drainage.</summary>
    public class WaterSupplyDrainageTests
    {
        /// <summary>
        /// The basin's description is checked through findings[1], so it relies on pipe 3001 being
        /// reported before basin 3313.
        /// </summary>
        [Fact]
        public void ColdPipeAboveAHotPipeAndABasinsColdPipeOnTheRightAreReported()
        {
            // 1F: cold 2800 over hot 2600 (fails); 2F: hot over cold (passes); basin 2 has its cold pipe on the right
            var findings = WaterSchool.Run("GB 50015-2019-3.6.21");
            // Assert.Equal on sequences compares order as well as content; the passing 2F pair
            // must not appear.
            Assert.Equal(new[] { "3001", "3313" }, findings.Select(f => f.Id));
            Assert.Equal("1F层洗脸盆冷水管位于热水管左侧", findings[1].Description);
        }

        /// <summary>
        /// The tank room is reported once per cause: wall 1015 borders the switch room, and element
        /// 107 is reported because a bedroom lies above the tank.
        /// </summary>
        [Fact]
        public void TankRoomNextToTheSwitchRoomAndBelowABedroomIsReported()
        {
            var findings = WaterSchool.Run("GB 50015-2019-3.8.1");
            Assert.Contains(findings, f => f.Id == "1015" && f.Description == "1F层生活水池毗邻低压配电房");
            Assert.Contains(findings, f => f.Id == "107" && f.Description == "1F层生活水池位于值班卧室下方");
            // A wall shared with the pump room must not be flagged, so only neighbours of the
            // listed kinds count.
            Assert.DoesNotContain(findings, f => f.Id == "1014");   // the wall to the pump room
        }

        /// <summary>
        /// The Load callback gets the parsed JSON root, so renaming space 206 changes the model
        /// before the clause runs.
        /// </summary>
        [Fact]
        public void TankBelowASwitchRoomIsNotReportedAsBelowALivingRoom()
        {
            // water-school.json with the bedroom over the tank made a transformer room: only the walls to the switch room are left
            var model = ClauseRun.Load("water-school.json", j => j["Space"].Single(s => (long)s["Id"] == 206)["Name"] = "变压器房");
            var findings = ClauseRun.Findings(ClauseRun.Inspect(model, "GB 50015-2019-3.8.1"));
            // With no living room above the tank, finding 107 disappears; walls 1011, 1013 and
            // 1015 remain, in that order.
            Assert.Equal(new[] { "1011", "1013", "1015" }, findings.Select(f => f.Finding.Id));
        }

        /// <summary>
        /// Each pump foundation is checked both against the nearest wall and against the other
        /// foundations.
        /// </summary>
        [Fact]
        public void PumpFoundationsTooCloseToTheWallOrToEachOtherAreReported()
        {
            // Ids sorts numerically, so this order does not depend on the order in which the
            // clause reports findings.
            Assert.Equal(new[] { "411", "412", "413" }, WaterSchool.Ids("GB 50015-2019-3.9.12"));
            var findings = WaterSchool.Run("GB 50015-2019-3.9.12");
            Assert.Contains(findings, f => f.Id == "411" && f.Description.Contains("与墙面的距离为0.3m，小于最小距离0.8m"));
            Assert.Contains(findings, f => f.Id == "412" && f.Description.Contains("之间的距离为0.2m，小于最小距离0.4m"));
            // 411 is reported for its wall distance only; the 0.2 m spacing finding belongs to
            // 412.
            Assert.DoesNotContain(findings, f => f.Id == "411" && f.Description.Contains("之间"));
        }

        [Fact]
        public void LowFoundationAndLowPipesInThePumpRoomAreReported()
        {
            Assert.Equal(new[] { "411", "3102", "3104" }, WaterSchool.Ids("GB 50015-2019-3.9.13"));
            // Of needs exactly one finding for 411 here, so the low foundation is the only cause
            // reported for it.
            Assert.Equal("1F层水泵基础高出地面的高度为0.05m，小于0．10m", WaterSchool.Of("GB 50015-2019-3.9.13", "411"));
        }

        [Fact]
        public void PumpDeliveryPipeWithoutPressureGaugeAndServiceValveIsReported()
        {
            // suction side has its gate valve, delivery side only a check valve
            var findings = WaterSchool.Run("GB 50015-2019-3.9.8");
            // The pressure-gauge finding must come before the service-valve finding.
            Assert.Equal(new[] { "1F层生活水泵的出水管上未设置压力表", "1F层生活水泵的出水管上未设置检修阀门" }, findings.Select(f => f.Description));
            // Both findings land on delivery pipe 3102, not on the pump or its check valve.
            Assert.All(findings, f => Assert.Equal("3102", f.Id));
        }

        [Fact]
        public void DrainPipeThroughTheSwitchRoomIsReported()
        {
            Assert.Equal(new[] { "3201" }, WaterSchool.Ids("GB 50015-2019-4.4.1"));
            Assert.Equal("1F层排水管道敷设在低压配电房内", WaterSchool.Of("GB 50015-2019-4.4.1", "3201"));
        }

        [Fact]
        public void KitchenAndToiletSharingAStackIsCheckedInResidencesOnly()
        {
            // For a school model the clause is not inspected at all: Inspect returns null instead
            // of an empty result.
            Assert.Null(ClauseRun.Inspect("water-school.json", "GB 50015-2019-4.4.3"));
        }

        [Fact]
        public void ToiletBranchJoiningTheKitchenStackIsReportedAndSeparateStacksAreNot()
        {
            // residential.json: on 1F the toilet's branch 2802 joins the kitchen stack at its tee; on 2F
            // kitchen (2806) and toilet (2807) drain into stacks of their own
            var findings = ClauseRun.Findings(ClauseRun.Inspect("residential.json", "GB 50015-2019-4.4.3"));
            // Assert.Single returns the one pair, which deconstructs into the issue title and the
            // finding.
            var (issue, finding) = Assert.Single(findings);
            Assert.Equal(("厨房和卫生间共用排水立管", "2802", "1F层厨房和卫生间共用排水立管"), (issue, finding.Id, finding.Description));
            Assert.Null(finding.Result);   // the clause reports failures only, with no verdict of their own
        }

        [Fact]
        public void ToiletBranchJoiningTheKitchenStackIsReportedWhateverThePipeOrder()
        {
            // residential.json with the toilet's own stack 2805 listed first
            var model = ClauseRun.Load("residential.json", j => j["WaterPipe"] = new JArray(j["WaterPipe"].OrderByDescending(p => (long)p["Id"] == 2805)));
            // OrderByDescending on a bool key puts true first and is stable, so only pipe 2805
            // moves to the front and the other pipes keep their order.
            var (_, finding) = Assert.Single(ClauseRun.Findings(ClauseRun.Inspect(model, "GB 50015-2019-4.4.3")));
            Assert.Equal("2802", finding.Id);
        }

        [Fact]
        public void OffsetWithoutCleanoutAboveIsReportedAndTheOneWithItIsNot()
        {
            Assert.Equal(new[] { "3202" }, WaterSchool.Ids("GB 50015-2019-4.6.2"));
            // The exact match includes the trailing full-width semicolon in the description.
            Assert.Equal("1F层排水立管乙字管的上部未设检查口；", WaterSchool.Of("GB 50015-2019-4.6.2", "3202"));
        }

        [Fact]
        public void VentsTooLowAboveTheRoofOrAWindowHeadAreReported()
        {
            var findings = WaterSchool.Run("GB 50015-2019-4.7.12");
            // Distinct is needed because a vent may get more than one finding; 3601 (roof height
            // 1.3 m against 2.00 m) comes first, and the window-head finding comes last.
            Assert.Equal(new[] { "3601", "3603" }, findings.Select(f => f.Id).Distinct());
            Assert.Equal("设置在上人屋面的排水通气管，高出屋面的高度为1.3m，小于2．00m", findings[0].Description);
            Assert.Contains("高出门窗上口高度为0.2m", findings.Last().Description);
        }

        [Fact]
        public void BasementWithASewagePumpButNoCollectingWellIsReported()
        {
            var findings = WaterSchool.Run("GB 50015-2019-4.8.1");
            // Exactly one finding is expected, and it is on element 3 for storey B1.
            Assert.Equal(("3", "建筑物B1层室内地面低于室外地面，未设置污水集水池"), findings.Select(f => (f.Id, f.Description)).Single());
        }

        [Fact]
        public void RoofDrainNotDesignedForFiveMinutesIsReported()
        {
            Assert.Equal(new[] { "462" }, WaterSchool.Ids("GB 50015-2019-5.2.3"));
            // The description quotes the model's 10 min design duration against the required 5
            // min.
            Assert.Equal("屋面雨水排水设计降雨历时为10min，未按5min计算", WaterSchool.Of("GB 50015-2019-5.2.3", "462"));
        }

        [Fact]
        public void LongHangingRainPipeWithoutCleanoutIsReported()
        {
            Assert.Equal(new[] { "3502" }, WaterSchool.Ids("GB 50015-2019-5.2.30"));
            // The hanging pipe is 16 m, over the 15 m limit, and has no cleanout.
            Assert.Equal("重力流雨水排水系统中悬吊管长度16 m,大于15m，未设检查口", WaterSchool.Of("GB 50015-2019-5.2.30", "3502"));
        }

        [Fact]
        public void PipeNetworkBranchesFromThePumpRunThroughItsValvesToTheTank()
        {
            // Load is called only for its effect; the test relies on it to fill the shared
            // WaterPipeMap instance read on the next line, and the model it returns is not used.
            ClauseRun.Load("water-school.json");
            // GetAllBranches(401) gives id paths starting at pump 401; they are sorted by their
            // second id, so the test does not depend on the order of the branches.
            var branches = WaterPipeMap.GetInstance().GetAllBranches(401);
            // The branch through 3101 runs via 431 and 3103 to the tank 421; the branch through
            // 3102 stops after 432 and 3104.
            Assert.Equal(new[] { new long[] { 401, 3101, 431, 3103, 421 }, new long[] { 401, 3102, 432, 3104 } },
                branches.OrderBy(b => b[1]).Select(b => b.ToArray()));
        }

        [Fact]
        public void RainPipeThroughTheOuterWallIsReportedOnlyThere()
        {
            // the B1 pipe 3505 leaves the basement; the 1F outlet 3504 crosses an outer wall above ground
            Assert.Equal(new[] { "3505" }, WaterSchool.Ids("GB 50015-2019-5.2.32"));
        }

        [Fact]
        public void RainPipeOverTheOuterWallOfAnotherStoreyIsNotReported()
        {
            // a copy of the 2F pipe 3502 running over B1's outer wall 3003 (y 7200) in plan
            var model = ClauseRun.Load("water-school.json", j =>
            {
                // DeepClone keeps the original 3502 unchanged; the copy gets the new id 3506.
                var pipe = j["WaterPipe"].Single(p => (long)p["Id"] == 3502).DeepClone();
                pipe["Id"] = 3506;
                // StrLocation holds the end points as "(x,y,z)" in mm: y runs from 6500 to 9000 at
                // z 7000, so in plan the copy crosses y 7200 but lies at another storey's height.
                pipe["StrLocation"] = "(3000,6500,7000),(3000,9000,7000)";
                ((JArray)j["WaterPipe"]).Add(pipe);
            });
            var findings = ClauseRun.Findings(ClauseRun.Inspect(model, "GB 50015-2019-5.2.32"));
            // The copy is not reported, so a crossing counts only against the pipe's own storey.
            Assert.Equal(new[] { "3505" }, findings.Select(f => f.Finding.Id));
        }
    }

    /// <summary>GB 50099-2011, school buildings.</summary>
    public class SchoolBuildingTests
    {
        [Fact]
        public void StoreysWithoutColdOrDrainPipesAreReported()
        {
            var findings = WaterSchool.Run("GB 50099-2011-10.2.1");
            // Order matters: B1 lacks cold and drain pipes, 2F lacks only drain pipes, and 1F has
            // both.
            Assert.Equal(new[] { "B1未设置给水系统", "B1未设置排水系统", "2F未设置排水系统" }, findings.Select(f => f.Description));
        }

        [Fact]
        public void ClassroomWithoutWindowIsReported()
        {
            Assert.Equal(new[] { "205" }, WaterSchool.Ids("GB 50099-2011-5.1.10"));
        }

        [Fact]
        public void DadoLowerThanRequiredIsReported()
        {
            // 1F walls have 1.5 m and 2.1 m dados, 2F walls 1.2 m and 1.8 m
            Assert.Equal(new[] { "2001", "2003" }, WaterSchool.Ids("GB 50099-2011-5.1.14"));
            // The description shows 2F corridor wall 2003 with a 1.8 m dado checked against 2.1 m.
            Assert.Equal("PrimarySchool内Corridor 2F的墙裙高度为1.8m，低于规范规定的2.1m", WaterSchool.Of("GB 50099-2011-5.1.14", "2003"));
        }

        [Fact]
        public void TheLowestOfAWallsDadosIsChecked()
        {
            // the 1F corridor wall with a 1.8 m dado listed after its 2.1 m one
            var model = ClauseRun.Load("water-school.json", j => j["Wall"].Single(w => (long)w["Id"] == 1003)["DadoHeights"] = "[2100, 1800]");
            // DadoHeights is a JSON string holding an array in mm. With [2100, 1800] the reported
            // 1.8 m is the smaller value, not the first one.
            var findings = ClauseRun.Findings(ClauseRun.Inspect(model, "GB 50099-2011-5.1.14"));
            Assert.Equal("PrimarySchool内Corridor 1F的墙裙高度为1.8m，低于规范规定的2.1m", Assert.Single(findings, f => f.Finding.Id == "1003").Finding.Description);
        }

        [Fact]
        public void BlackboardsAndPodiumsOutOfSizeAreReported()
        {
            var findings = WaterSchool.Run("GB 50099-2011-5.1.15");
            // blackboard 1080 is 1.2 m tall, its bottom edge 0.9 m above the floor
            Assert.DoesNotContain(findings, f => f.Id == "1080" && f.Description.StartsWith("小学内设置的黑板高度"));
            // 1080 is reported only for its distance to the podium, 0.7 m; the height check
            // passes.
            Assert.Contains(findings, f => f.Id == "1080" && f.Description == "小学内设置的黑板讲台面（站台）的垂直距离为0.7m");
            Assert.Contains(findings, f => f.Id == "1081" && f.Description == "小学内设置的黑板宽度为3m，小于3.6m");
            Assert.Contains(findings, f => f.Id == "1086" && f.Description == "小学内设置的讲台宽度为0.6m，小于0.8m");
            // Blackboard 2080 and podiums 1085 and 2085 are within size and must not appear.
            Assert.DoesNotContain(findings, f => f.Id == "2080" || f.Id == "1085" || f.Id == "2085");
        }

        [Fact]
        public void WindowEndWallTooShortAndPierTooWideAreReported()
        {
            var findings = WaterSchool.Run("GB 50099-2011-5.1.8");
            // Run keeps the clause's order, so windows 1074 and 2074 come before classrooms 102
            // and 202; findings[2] is classroom 102's 2 m pier against 1.20 m.
            Assert.Equal(new[] { "1074", "2074", "102", "202" }, findings.Select(f => f.Id));
            Assert.Equal("教室窗间墙宽度为2m，大于1.20m", findings[2].Description);
        }

        [Fact]
        public void DesksSmallerThanRequiredAreReported()
        {
            // the desks of classrooms 1-2 and 2-2 (0.55 m), not those of 1-1 and 2-1 (0.60 m)
            var expected = new[] { 10011, 10012, 10013, 10014, 10015, 10016, 20011, 20012, 20013, 20014, 20015, 20016 };
            // Twelve desk ids, six in each smaller classroom, compared as text in numeric order.
            Assert.Equal(expected.Select(i => i.ToString()), WaterSchool.Ids("GB 50099-2011-5.2.1"));
            Assert.Equal("普通教室内单人课桌的平面尺寸为0.55m x 0.4m，不满足0.60m × 0.40m规范要求", WaterSchool.Of("GB 50099-2011-5.2.1", "10011"));
        }

        [Fact]
        public void PrimarySchoolDesksAreTooSmallInAMiddleSchool()
        {
            // water-school.json as a middle school: the 0.60 m x 0.40 m desks of classroom 1-1 fail 0.65 m x 0.45 m
            var model = ClauseRun.Load("water-school.json", j => j["BuildingInfo"][0]["SubFunctionCategory"] = "MiddleSchool");
            var findings = ClauseRun.Findings(ClauseRun.Inspect(model, "GB 50099-2011-5.2.1"));
            // Here the count is checked, not the ids; desk 10001 passed in the primary-school run
            // and now fails.
            Assert.Equal(24, findings.Count);
            Assert.Equal("普通教室内单人课桌的平面尺寸为0.6m x 0.4m，不满足0.65m × 0.45m规范要求", findings.Single(f => f.Finding.Id == "10001").Finding.Description);
        }

        [Fact]
        public void DeskRowsTooCloseAndTooNearTheBoardAreReported()
        {
            var findings = WaterSchool.Run("GB 50099-2011-5.2.2");
            // Both classrooms are reported; 102 gets two separate findings, one per shortfall.
            Assert.Equal(new[] { "102", "202" }, findings.Select(f => f.Id).Distinct());
            Assert.Contains(findings, f => f.Id == "102" && f.Description == "PrimarySchool普通教室课桌椅的排距为0.5m，小于0.85m");
            Assert.Contains(findings, f => f.Id == "102" && f.Description == "最前排课桌的前沿与前方黑板的水平距离为1.5m，小于2.2m");
        }

        [Fact]
        public void ClassroomsWithPipesBelowTheClearHeightAreReported()
        {
            // vent pipe 3602 crosses classroom 2-2 from 6000 mm, cold pipe 3002 runs through the art room at 6400 mm
            Assert.Equal(new[] { "202", "205" }, WaterSchool.Ids("GB 50099-2011-7.2.1"));
            // Contains is used because the description begins with text that names the room; 2.345
            // m is the clear height under the lowest pipe.
            Assert.Contains("的最低处净高为2.345m，小于规范规定的3.00m", WaterSchool.Of("GB 50099-2011-7.2.1", "202"));
        }

        [Fact]
        public void LowSillAboveTheFirstStoreyIsReported()
        {
            Assert.Equal(new[] { "2074" }, WaterSchool.Ids("GB 50099-2011-8.1.5"));
            // Only the upper-storey window 2074 is checked as an exposed sill: 0.6 m against 0.9
            // m.
            Assert.Equal("临空窗台的高度为0.6m，低于0.9m", WaterSchool.Of("GB 50099-2011-8.1.5", "2074"));
        }

        [Fact]
        public void BalconyWithoutRailingAndWithALowRailingAreReported()
        {
            // the staircases are enclosed by walls and stay unreported
            var findings = WaterSchool.Run("GB 50099-2011-8.1.6");
            // Balcony 207 has no railing and comes before 208, whose railing is too low.
            Assert.Equal(new[] { "207", "208" }, findings.Select(f => f.Id));
            Assert.Equal("位于2F的阳台临空处未设置防护栏杆", findings[0].Description);
            Assert.EndsWith("防护栏杆的净高为1m，低于1.10m", findings[1].Description);
        }

        [Fact]
        public void DoorsOpeningIntoClassroomsAndOuterWindowsAboveTheFirstStoreyAreReported()
        {
            var findings = WaterSchool.Run("GB 50099-2011-8.1.8");
            // Classroom doors 1054 and 2054 come first, then outer windows 2071 to 2075 on 2F.
            Assert.Equal(new[] { "1054", "2054", "2071", "2072", "2073", "2074", "2075" }, findings.Select(f => f.Id));
            Assert.Equal("1层教学用房的门M0821未开向疏散方向", findings[0].Description);
        }

        [Fact]
        public void NarrowCorridorIsReported()
        {
            // 1F corridor is 1.8 m clear, 2F 1.3 m
            Assert.Equal(new[] { "203" }, WaterSchool.Ids("GB 50099-2011-8.2.3"));
            // Only the 2F corridor at 1.3 m clear fails; the 1F corridor at 1.8 m meets the limit.
            Assert.Contains("最小净宽为1.3m，小于1.8m", WaterSchool.Of("GB 50099-2011-8.2.3", "203"));
        }

        [Fact]
        public void CorridorWithDoorsOnOneSideIsSingleSidedWhereverItsOutlineStarts()
        {
            // the 1F corridor (1.8 m clear, doors on one side) with its outline starting at another corner
            var model = ClauseRun.Load("water-school.json", j =>
            {
                // BoundaryLoops is a JSON string holding an array of point loops; only the first
                // loop is edited.
                var corridor = j["Space"].Single(s => (long)s["Id"] == 103);
                var loop = JArray.Parse((string)corridor["BoundaryLoops"])[0];
                // Moving the last point to the front rotates the loop: the same outline, starting
                // at another corner.
                var last = loop.Last;
                last.Remove();
                ((JArray)loop).AddFirst(last);
                // The loop is wrapped in a one-element array and written back as a string, so only
                // the first loop is kept.
                corridor["BoundaryLoops"] = new JArray(loop).ToString();
            });
            var findings = ClauseRun.Findings(ClauseRun.Inspect(model, "GB 50099-2011-8.2.3"));
            // The same result as with the unchanged model: the rotated 1F corridor still passes.
            Assert.Equal(new[] { "203" }, findings.Select(f => f.Finding.Id));
        }

        [Fact]
        public void AisleWidthProbesStartPerpendicularToTheWall()
        {
            // A wall along +x from (0,0) to (4000,0) with a probe starting at its midpoint.
            var wall = new Segment2d(new Point2d(0, 0), new Point2d(4000, 0));
            // A quarter turn and a length of 1500 should give a probe straight out from the wall,
            // ending at (2000, 1500).
            var probe = CurveUtils.GetSegmentFromCurve(wall, new Point2d(2000, 0), System.Math.PI / 2, 1500);
            // The third argument compares after rounding to 6 decimal places, which allows for
            // rounding in the trigonometry.
            Assert.Equal(2000, probe.EndPoint.X, 6);
            Assert.Equal(1500, probe.EndPoint.Y, 6);
        }

        [Fact]
        public void NarrowDoorsOntoTheCorridorAreReported()
        {
            // Ids are numerically sorted: 1F doors 1054 and 1056 and 2F door 2056.
            Assert.Equal(new[] { "1054", "1056", "2056" }, WaterSchool.Ids("GB 50099-2011-8.2.4"));
        }

        [Fact]
        public void FlightsArePassedOrFailedOnTreadsAndSlope()
        {
            var findings = WaterSchool.Run("GB 50099-2011-8.7.3");
            // This clause reports passes as well as failures: six findings across flights 141 and
            // 241.
            Assert.Equal(6, findings.Count);
            Assert.All(findings.Where(f => f.Id == "141"), f => Assert.Equal(ComponentResult.Pass, f.Result));
            Assert.All(findings.Where(f => f.Id == "241"), f => Assert.NotEqual(ComponentResult.Pass, f.Result));
            // The slope of flight 241 is reported in degrees, 34.2 against the 30 limit.
            Assert.Contains(findings, f => f.Id == "241" && f.Description == "PrimarySchool内楼梯梯段的坡度为34.2°，大于30°");
        }

        [Fact]
        public void PrimarySchoolRiserHigherThanFifteenCentimetresFails()
        {
            // the 1F flight 141 with 155 mm risers: above the primary-school 0.15 m, within the middle-school 0.16 m
            var model = ClauseRun.Load("water-school.json", j => j["Step"].Single(s => (long)s["Id"] == 141)["TreadHeight"] = 155);
            var findings = ClauseRun.Findings(ClauseRun.Inspect(model, "GB 50099-2011-8.7.3"));
            // Exactly one finding about riser height is expected for flight 141.
            var (_, finding) = Assert.Single(findings, f => f.Finding.Id == "141" && f.Finding.Description.Contains("踏步高度"));
            // 155 mm is over 0.15 m, so a primary school fails it.
            Assert.Equal(ComponentResult.Fail, finding.Result);
        }

        [Fact]
        public void WallBetweenFlightsAndStairWithoutWindowAreReported()
        {
            // Two clauses: wall 2009 between the flights fails 8.7.8, and stair 204, which has no
            // window, fails 8.7.9.
            Assert.Equal(new[] { "2009" }, WaterSchool.Ids("GB 50099-2011-8.7.8"));
            Assert.Equal(new[] { "204" }, WaterSchool.Ids("GB 50099-2011-8.7.9"));
        }

        [Fact]
        public void ClassroomExitsAreReportedByWidthAndCount()
        {
            var findings = WaterSchool.Run("GB 50099-2011-8.8.1");
            // Door width is reported per door, 0.8 m against 0.90 m.
            Assert.Contains(findings, f => f.Id == "1054" && f.Description == "位于1F的Classroom 1-2的疏散门每樘门净宽度为0.8m，小于0.90m");
            // Too few exits are reported on the room itself, 205, not on a door.
            Assert.Contains(findings, f => f.Id == "205" && f.Description.StartsWith("教学用房的疏散门仅有1个"));
        }
    }
}
