/*
 * Runs clause checks by standard number against example models and compares the findings with
 * expected text. ClauseRun.Inspect takes either a model file name or a model already built by
 * ClauseRun.Load, and Findings flattens its result into findings. Load can take a callback that
 * edits the raw JSON first; several tests use this to push one value across a limit and see the
 * finding appear or vanish. Inspect returns null when a clause does not apply to the model's
 * building, and the last test relies on that. A few tests call ParkingUtils and the WaterPipeMap
 * singleton directly.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FENBEVO.IDBAlgorithm.Tests
{
    /// <summary>
    /// The clauses of JGJ 100-2015 (garages), JGJ 39-2016 (nurseries), JGJ 36-2016 (dormitories),
    /// JGJ 242-2011 (residential electrical) and the CJJ standards, run on example/models/jgj-cjj*.json.
    /// </summary>
    public class JgjCjjTests
    {
        /// <summary>
        /// The main model's file name; the dormitory and nursery models are named where they are
        /// used.
        /// </summary>
        private const string Residential = "jgj-cjj.json";

        /// <summary>Each finding as "id verdict: description" (verdict "fail" when the clause sets none).</summary>
        private static List<string> Run(string model, string number)
        {
            // A clause that does not apply yields null, so this assertion makes such a case fail
            // here instead of returning an empty list.
            var result = ClauseRun.Inspect(model, number);
            Assert.NotNull(result);
            // Ordinal sorting gives a culture-independent order, and the expected arrays below are
            // listed in that order. A finding with no Result prints as "fail".
            return ClauseRun.Findings(result)
                .Select(f => $"{f.Finding.Id} {f.Finding.Result?.ToString() ?? "fail"}: {f.Finding.Description}")
                .OrderBy(s => s, System.StringComparer.Ordinal)
                .ToList();
        }

        [Fact]
        public void Jgj242_4_3_2_ReportsOnlyTheTransformerOfAnotherType()
        {
            // Only transformer 402 is reported; 401 is dealt with in the next test.
            Assert.Equal(new[] { "402 fail: 设置在住宅建筑内的变压器为油浸式变压器，未按照规范要求设置" }, Run(Residential, "JGJ 242-2011-4.3.2"));
        }

        [Fact]
        public void Gb51348_4_3_5AndJgj242_4_3_2_BothPassTheDryTransformer()
        {
            // The same transformer 401 passes the general civil-building clause.
            Assert.Contains("401 Satisfy: 设置在民用建筑内的变压器为干式变压器，按照规范要求设置", Run(Residential, "GB 51348-2019-4.3.5"));
            // It is also left out of the residential clause's findings altogether.
            Assert.DoesNotContain(Run(Residential, "JGJ 242-2011-4.3.2"), f => f.StartsWith("401 "));
        }

        [Fact]
        public void Jgj242_8_2_3_ReportsTheMachineRoomWithoutSingleSocket()
        {
            Assert.Equal(new[] { "502 fail: 电梯机房内未设置至少一组单相两孔、三孔电源插座" }, Run(Residential, "JGJ 242-2011-8.2.3"));
        }

        [Fact]
        public void Jgj242_9_3_1_DescribesTheWaterTankRoomAndTheStoreyWithFormwork()
        {
            var findings = Run(Residential, "JGJ 242-2011-9.3.1");
            Assert.Contains("601 fail: 避雷带和屋顶防雷设施使用金属屋面板", findings);
            // Five findings share id 3 with no verdict set; together with 601 they make the six
            // counted next.
            Assert.Equal(5, findings.Count(f => f.StartsWith("3 fail")));
            Assert.Equal(6, findings.Count);
        }

        [Fact]
        public void Jgj242_9_3_1_TakesTwoFormworksOnOneStoreyAsOne()
        {
            // The callback edits the JSON before the model is built. The clone keeps every field
            // of the first formwork except Id and Guid, so the copy differs from it only by
            // identity.
            var model = ClauseRun.Load(Residential, m =>
            {
                var second = m["FormworkConstruction"][0].DeepClone();
                second["Id"] = 622;
                second["Guid"] = "fw-622";
                ((JArray)m["FormworkConstruction"]).Add(second);
            });
            var findings = ClauseRun.Findings(ClauseRun.Inspect(model, "JGJ 242-2011-9.3.1"));
            // The count stays at five, so a second formwork on the same storey adds no finding.
            Assert.Equal(5, findings.Count(f => f.Finding.Id == "3"));
        }

        [Fact]
        public void Jgj242_7_4_8_MeasuresShaftSocketsAndReportsTheEmptyShaft()
        {
            // Ordinal order puts "1002" before "1021" and "1022".
            Assert.Equal(new[]
            {
                "1002 fail: 竖井内未设置电气照明且至少一个单相三孔电源插座",
                "1021 NonPass: 电源插座的底边距地面高度为0.3m，不满足规范的0.5m~1m的规定",
                "1022 Pass: 电源插座的底边距地面高度为0.7m，满足规范的0.5m~1m的规定",
            }, Run(Residential, "JGJ 242-2011-7.4.8"));
        }

        [Fact]
        public void Jgj242_8_4_1_MeasuresEachSuitesBoxAndReportsTheSuiteWithout()
        {
            // "1103" sorts before "1121".
            Assert.Equal(new[]
            {
                "1103 fail: Suite 103内未设置至少一个LoadDistributionBox",
                "1121 Pass: 配电箱的箱底距地面高度为1.8m，满足规范规定的1.6m",
                "1122 NonPass: 配电箱的箱底距地面高度为1.4m，小于规范规定的1.6m",
            }, Run(Residential, "JGJ 242-2011-8.4.1"));
        }

        [Fact]
        public void Cjj169_5_3_3_ComparesEachRoadsThicknessWithItsMaterialsMinimum()
        {
            // Each clause sets its own verdict values (Passed/Failed here, Pass/NonPass above),
            // and Run prints whichever one the finding holds.
            Assert.Equal(new[]
            {
                "701 Passed: 密级配沥青混合料Hf301压实厚度为40mm，符合规范要求，最小压实厚度为35mm。",
                "702 Failed: 密级配沥青混合料Hf501压实厚度为45mm，不符合规范要求，最小压实厚度为50mm。",
            }, Run(Residential, "CJJ 169-2012-5.3.3"));
        }

        [Fact]
        public void Jgj100_4_2_4_ReportsNarrowOneWayAndTwoWayEntrances()
        {
            // Both findings carry id 10, so the sort on the whole string orders them by
            // description.
            Assert.Equal(new[]
            {
                "10 fail: 单向行驶车辆出入口宽度为3.5m，小于4m",
                "10 fail: 双向行驶车辆出入口宽度为6m，小于7m",
            }, Run(Residential, "JGJ 100-2015-4.2.4"));
        }

        [Fact]
        public void Jgj36_7_1_4_ChecksEachWashroomsDrainAndItsTrap()
        {
            Assert.Equal(new[]
            {
                "104 fail: 1F层Washroom 4未设置地漏",
                "203 fail: 1F层Washroom 2地漏的水封高度为30mm，小于50mm",
                "204 fail: 1F层Washroom 3无水封的地漏未设置存水弯",
                "401 fail: 1F层Washroom 1无水封的地漏设置的存水弯的水封高度为40mm，小于50mm",
            }, Run("jgj-cjj-dorm.json", "JGJ 36-2016-7.1.4"));
        }

        [Fact]
        public void Jgj39_6_1_12_ReportsTheStoreyWithReclaimedAndTheOneWithDrinkingWater()
        {
            // The A and B suffixes select two separate checks, each reporting a different storey.
            Assert.Equal(new[] { "1 fail: 1F设置了中水系统" }, Run("jgj-cjj-nursery.json", "JGJ 39-2016-6.1.12A"));
            Assert.Equal(new[] { "2 fail: 2F设置了直饮水系统" }, Run("jgj-cjj-nursery.json", "JGJ 39-2016-6.1.12B"));
        }

        [Fact]
        public void Jgj100_4_2_2_ReportsOnlyThePairOfEntrancesCloserThan15m()
        {
            Assert.Equal(new[] { "10 fail: 车辆出入口的间距为10m，小于15m" }, Run(Residential, "JGJ 100-2015-4.2.2"));
        }

        [Fact]
        public void Jgj100_4_2_6And4_2_7_CountLanesOfTheEntrancesAgainstTheParkingEquivalent()
        {
            Assert.Equal(new[] { "10 fail: 停车当量为10的机动车库，车道数量为0，不符合表4.2.6要求的数量：1" }, Run(Residential, "JGJ 100-2015-4.2.6"));
            Assert.Equal(new[] { "10 fail: 停车当量为10的机动车库，出入口车道净宽不满足单车道的宽度要求" }, Run(Residential, "JGJ 100-2015-4.2.7"));
        }

        [Fact]
        public void Jgj100_4_1_5_ReportsTheShortParkingAndTheParkingsTooCloseToAColumnOrWall()
        {
            // Removing "\r" makes the comparison independent of the line-break style in the
            // descriptions; the expected text uses "\n" only.
            Assert.Equal(new[]
            {
                "1508 fail: 小型车\n与柱之间的净距小于规范规定的0.3m",
                "1509 fail: 小型车\n与墙之间的纵向净距小于规范规定的0.5m",
            }, Run(Residential, "JGJ 100-2015-4.1.5").Select(f => f.Replace("\r", "")).ToList());
        }

        [Fact]
        public void Jgj100_4_1_5_AsksAParallelParkingFor1_2mLongitudinally()
        {
            // the 5.3 m bay 1509 leaves 0.5 m beyond a 4.8 m small car: enough when perpendicular, too little when parallel
            var model = ClauseRun.Load(Residential, j => j["Parking"].Single(p => (long)p["Id"] == 1509)["ParkingModelType"] = "平行式");
            // Description is converted with ToString before searching it for the longitudinal gap
            // text.
            Assert.Contains(ClauseRun.Findings(ClauseRun.Inspect(model, "JGJ 100-2015-4.1.5")),
                f => f.Finding.Description.ToString().Contains("系统计算的车位纵向间距为0.5m，小于规范规定的1.2m"));
        }

        [Fact]
        public void Jgj100_4_3_6_ReportsTheParkingUnderTheLowBeam()
        {
            Assert.Equal(new[] { "1510 fail: 小型车的净高为2m，小于规定值2.2m" }, Run(Residential, "JGJ 100-2015-4.3.6"));
        }

        [Fact]
        public void Jgj100_4_3_6_PassesTheParkingUnderABeamLeaving2_4m()
        {
            // the low beam 1601 raised by 400 mm, to 2.4 m above the bay
            var model = ClauseRun.Load(Residential, j =>
            {
                var beam = j["Beam"].Single(b => (long)b["Id"] == 1601);
                // The beam's underside coordinate is changed in its boundary loops by plain text
                // replacement.
                beam["BoundaryLoops"] = ((string)beam["BoundaryLoops"]).Replace("-1600", "-1200");
                var mesh = j["Geometry"].Single(g => (long)g["Id"] == 9016);
                // Mesh 9016 carries the same -1600 coordinate, so it gets the same replacement and
                // the two shapes stay in agreement.
                mesh["Vertices"] = ((string)mesh["Vertices"]).Replace("-1600", "-1200");
            });
            // No finding at all once the bay has 2.4 m of headroom.
            Assert.Empty(ClauseRun.Findings(ClauseRun.Inspect(model, "JGJ 100-2015-4.3.6")));
        }

        [Fact]
        public void Jgj100_4_2_9_ReportsTheLevelEntranceWithTheLowerStep()
        {
            Assert.Equal(new[] { "1702 fail: 平入式出入口室内外地坪高差计算值为100mm，小于规范规定的限值150mm" }, Run(Residential, "JGJ 100-2015-4.2.9"));
        }

        [Fact]
        public void Jgj100_4_1_11_ReportsTheBarrierGateOnTheRampButNotTheOneOnTheFlatSlab()
        {
            Assert.Equal(new[] { "1811 fail: 道闸未设置在车库出入口附近的平坡段上" }, Run(Residential, "JGJ 100-2015-4.1.11"));
        }

        [Fact]
        public void Cjj45_5_1_3_ComparesLampSpacingWithThreeAndAHalfTimesTheMountingHeight()
        {
            var findings = Run(Residential, "CJJ 45-2015-5.1.3");
            Assert.Equal(4, findings.Count);
            // With a 10 m mounting height the limit is 3.5 × 10 = 35 m, so a 30 m spacing passes.
            Assert.Equal(2, findings.Count(f => f.Contains("Normal: 路灯的安装高度为10m，与相邻路灯间距为30m，符合")));
            // A 40 m spacing exceeds 35 m and is flagged.
            Assert.Contains(findings, f => f.StartsWith("1903 Row: 路灯的安装高度为10m，与相邻路灯间距为40m，不符合"));
        }

        [Fact]
        public void Cjj37_5_3_2_MeasuresEachLaneBetweenTheRoadEdgesAndLaneLines()
        {
            var findings = Run(Residential, "CJJ 37-2012-5.3.2");
            // Each finding is reduced to "id verdict: width" by keeping the text up to the colon
            // and the number after the lane-width phrase up to its first "m", so "3.75m" becomes
            // "3.75".
            Assert.Equal(new[] { "702 Normal: 3.75", "702 Row: 3.25", "702 Row: 3" },
                findings.Select(f => f.Substring(0, f.IndexOf(':') + 1) + " " + f.Split("混行车道宽度为")[1].Split('m')[0]).ToArray());
        }

        [Fact]
        public void Cjj37_5_3_2_MeasuresALaneToASlantedRoadEdgeAlongTheCastLine()
        {
            // Road 702's top edge now runs from (80000,-40000) to (0,-36000): the cast line at x = 40000 meets it at y = -38000.
            var model = ClauseRun.Load(Residential, j =>
            {
                var road = j["Road"].First(r => (long)r["Id"] == 702);
                // Works on the serialised loops as text: the corner at (0,-40000) moves to
                // (0,-36000), which slants the top edge.
                road["BoundaryLoops"] = road["BoundaryLoops"].ToString().Replace("\"X\":0,\"Y\":-40000", "\"X\":0,\"Y\":-36000");
            });
            var findings = ClauseRun.Findings(ClauseRun.Inspect(model, "CJJ 37-2012-5.3.2"));
            // The lane is now measured along the cast line to where it meets the slanted edge,
            // giving 5 m.
            Assert.Contains(findings, f => f.Finding.Description.ToString().Contains("混行车道宽度为5m"));
        }

        [Fact]
        public void Jgj100_3_2_5_ReportsLanesNarrowedByParkingCornersAndColumns()
        {
            Assert.Equal(new[]
            {
                "10 fail: 单向行驶的机动车道宽度为1.98m，小于4m",
                "10 fail: 双向行驶的机动车道宽度为1.3m，小于6m",
                "10 fail: 双向行驶的机动车道宽度为3.51m，小于6m",
            }, Run(Residential, "JGJ 100-2015-3.2.5"));
        }

        [Fact]
        public void Jgj100_3_2_5_PassesOverALaneOnAStoreyWithoutParkingsOrObstacles()
        {
            // the bend and ring lanes of B3 keep no column beside them
            var model = ClauseRun.Load(Residential, m => ((JArray)m["Column"]).Where(c => (long)c["StoreyId"] == 4).ToList().ForEach(c => c.Remove()));
            // With those columns gone, only the two-way lane that is too narrow remains.
            var finding = Assert.Single(ClauseRun.Findings(ClauseRun.Inspect(model, "JGJ 100-2015-3.2.5"))).Finding;
            Assert.Equal("双向行驶的机动车道宽度为1.3m，小于6m", finding.Description);
        }

        [Fact]
        public void Jgj100_3_2_6And4_3_5_ReportTheColumnsInsideTheBends()
        {
            Assert.Equal(new[]
            {
                "10 fail: 微型、小型车道路转弯处存在障碍物，障碍物顶点至圆心的距离为4.01，导致转弯半径小于3.5m",
                "10 fail: 微型、小型车道路转弯处存在障碍物，障碍物顶点至圆心的距离为4.24，导致转弯半径小于3.5m",
            }, Run(Residential, "JGJ 100-2015-3.2.6"));
            // only the half circle turns more than 120 degrees
            Assert.Equal(new[] { "10 fail: 微型车和小型车的环形通车道存在障碍物，障碍物顶点至圆心的距离为4.01，导致转弯半径小于3m" },
                Run(Residential, "JGJ 100-2015-4.3.5"));
        }

        [Fact]
        public void Jgj100_4_2_5_ReportsTheRampEntranceUnderTheLowBeam()
        {
            var result = ClauseRun.Inspect(Residential, "JGJ 100-2015-4.2.5");
            // The ramp entrance 2101 is the only finding.
            var finding = Assert.Single(ClauseRun.Findings(result)).Finding;
            Assert.Equal("2101", finding.Id);
            Assert.Equal("含小型车的Ramp entrance 1的最小净高小于表4．2．5 规定的2.2m", finding.Description);
            // the straight ramp is measured from the top face of its geometry: the beam's underside
            // is 2.12 m above it at its upper edge
            Assert.Equal(new[] { "构件最小净高 = 2.12m" }, finding.Annotation.Segments.Select(s => s.Description));
        }

        [Fact]
        public void Jgj100_4_2_8_ReportsTheGaragesWithoutAPersonnelExit()
        {
            Assert.Equal(new[]
            {
                "1302 fail: B1的Parking room B没有设置通向楼梯间的人员出入口，因而未将人员出入口与车辆出入口分开设置",
                "2204 fail: 1F的Garage D未设置对外的人员出入口，因而未将人员出入口与车辆出入口分开设置",
            }, Run(Residential, "JGJ 100-2015-4.2.8"));
        }

        [Fact]
        public void Jgj100_4_2_10_HoldsTheSteepRampToTheSmallCarLimits()
        {
            // the garage parks small cars (小型车): one-way straight ramps need 3 m, slopes may reach 0.15
            Assert.Equal(new[]
            {
                "2101 fail: 当坡道的纵向坡度为0.18时上下端未均设置缓坡坡段",
                "2101 fail: 直线坡道的最大纵向坡度为0.18，大于表4.2.10-2的规定0.15",
            }, Run(Residential, "JGJ 100-2015-4.2.10"));
        }

        [Fact]
        public void GarageTablesCountLanesByWidthAndRequireMoreLanesOutsideResidences()
        {
            var model = ClauseRun.Load(Residential);
            var residence = model.GetDefaultBuildingInfo();
            var office = new FENBEVO.IDBModel.DataDefinition.BuildingInformation { BuildingCategory = FENBEVO.IDBModel.DataDefinition.BuildingCategory.公共建筑 };
            // Widths are in millimetres. Below 4000 gives no lane, 4000 to 6999 gives one, and
            // 7000 gives two, so the limits sit exactly at 4000 and 7000.
            Assert.Equal(new[] { 0, 1, 1, 2 }, new[] { 3999.0, 4000, 6999, 7000 }.Select(ParkingUtils.GetNumLanesByEntranceWidth));
            // For residences the lane count steps up at parking equivalents of 25, 301 and 1001.
            Assert.Equal(new[] { 1, 2, 2, 3 }, new[] { 24.0, 25, 301, 1001 }.Select(n => ParkingUtils.GetMinNumLanes(residence, n)));
            // A public building needs more lanes at the higher steps: 3 and 5 against 2 and 3.
            Assert.Equal(new[] { 1, 2, 3, 5 }, new[] { 24.0, 25, 301, 1001 }.Select(n => ParkingUtils.GetMinNumLanes(office, n)));
            // the model's ten small-car parkings weigh one each
            Assert.Equal(10, ParkingUtils.CalculateParkingEquivalent(model.Get<FENBEVO.IDBModel.DataDefinition.Parking>()));
        }

        [Fact]
        public void PipeMapLeadsFromTheDrainThroughItsPipeToTheTrap()
        {
            // The loaded model is discarded. The call is there to fill the WaterPipeMap singleton,
            // which holds whichever model was loaded last.
            ClauseRun.Load("jgj-cjj-dorm.json");
            var branch = Assert.Single(WaterPipeMap.GetInstance().GetAllBranches(201));
            // The one branch from drain 201 runs through pipe 301 to trap 401.
            Assert.Equal(new long[] { 201, 301, 401 }, branch);
            // Drain 204 leads to no branch.
            Assert.Empty(WaterPipeMap.GetInstance().GetAllBranches(204));
        }

        [Fact]
        public void ResidentialClausesCheckNothingInOtherBuildings()
        {
            // Each clause returns null on a model of a building type it does not cover: the
            // residential clause on the dormitory, and the dormitory and nursery clauses on the
            // residential model.
            Assert.Null(ClauseRun.Inspect("jgj-cjj-dorm.json", "JGJ 242-2011-4.3.2"));
            Assert.Null(ClauseRun.Inspect(Residential, "JGJ 36-2016-7.1.4"));
            Assert.Null(ClauseRun.Inspect(Residential, "JGJ 39-2016-6.1.12A"));
        }
    }
}
