/*
 * Runs GB 50016 clause checks on JSON building models and compares what each clause reports with
 * fixed expectations. A model is loaded from its file name, optionally after an edit to its JSON,
 * and then inspected for one clause number. The findings are flattened into "id verdict" strings
 * (with the description added when a rule file is used) and compared in the order the clause
 * reports them. Several tests expect `Inspect` to return null on the unedited tower, and reach
 * findings only through an edit, an external rule file or another model. `GB50016GateTests` runs a
 * few clauses on a low office model instead.
 */
using System;
using System.IO;
using System.Linq;
using FENBEVO.IDBCommon;
using Newtonsoft.Json;
using Xunit;

namespace FENBEVO.IDBAlgorithm.Tests
{
    /// <summary>GB 50016-2014 clauses on the 101 m residential tower of example/models/gb50016.json.</summary>
    public class GB50016Tests
    {
        /// <summary>
        /// A bare file name, not a path: `ClauseRun.Load` and `ClauseRun.Inspect` are given it and
        /// locate the model themselves.
        /// </summary>
        private const string Model = "gb50016.json";

        /// <summary>The verdicts of the clause's findings, as "id verdict" in finding order, on the model changed by <paramref name="edit"/> when one is given.</summary>
        private static string[] Verdicts(string number, Action<Newtonsoft.Json.Linq.JObject> edit = null)
        {
            // The edit goes to `Load` along with the file name, so the clause inspects the changed
            // JSON; with no edit the shipped tower is used.
            var result = ClauseRun.Inspect(ClauseRun.Load(Model, edit), number);
            // Interpolating a null `Result` gives an empty string, so a finding with no verdict
            // reads as "204 ", with a trailing space, in the expectations below.
            return ClauseRun.Findings(result).Select(f => $"{f.Finding.Id} {f.Finding.Result}").ToArray();
        }

        /// <summary>The findings of the clause run with the rule of example/rules/<paramref name="file"/>, on the model changed by <paramref name="edit"/> when one is given.</summary>
        private static string[] VerdictsWithRule(string number, string file, Action<Newtonsoft.Json.Linq.JObject> edit = null)
        {
            // Starts from the test binary's folder and climbs until a folder holds
            // `IDBAlgorithm.sln`, so rule files are found relative to the solution root wherever
            // the tests run; the loop relies on that file being in some ancestor folder.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "IDBAlgorithm.sln")))
            {
                dir = dir.Parent;
            }
            // The rule file is read from `example/rules` under that root, deserialized into an
            // `InspectRule`, and passed as the third argument to `Inspect`.
            var rule = JsonConvert.DeserializeObject<InspectRule>(File.ReadAllText(Path.Combine(dir.FullName, "example", "rules", file)));
            var result = ClauseRun.Inspect(ClauseRun.Load(Model, edit), number, rule);
            // The description is appended after the verdict, so tests can match the leading "id
            // verdict text" with `StartsWith`.
            return ClauseRun.Findings(result).Select(f => $"{f.Finding.Id} {f.Finding.Result} {f.Finding.Description}").ToArray();
        }

        /// <summary>
        /// Returns the description of the first finding whose id matches, in report order; `First`
        /// throws if the clause reports no finding with that id.
        /// </summary>
        private static string Description(string number, string id)
        {
            // Uses the overload that takes the file name directly, so the unedited model is always
            // inspected here.
            var result = ClauseRun.Inspect(Model, number);
            return ClauseRun.Findings(result).First(f => f.Finding.Id == id).Finding.Description;
        }

        [Fact]
        public void EmergencyLightsOfABuildingOver100mNeedOneAndAHalfHours()
        {
            // The expected order is the clause's report order rather than id order: 502 comes
            // after 505.
            Assert.Equal(new[] { "501 False", "503 True", "504 True", "505 True", "502 True" }, Verdicts("GB 50016-2014-10.1.5"));
            // The tower is over 100 m, so a 1 h duration falls short of the 1.5 h the description
            // quotes.
            Assert.Contains("为1h，小于规范规定的1.5h", Description("GB 50016-2014-10.1.5", "501"));
        }

        [Fact]
        public void EnclosedStaircasesNeedEvacuationLighting()
        {
            Assert.Equal(new[] { "104 True", "204 False", "206 False", "203 False" }, Verdicts("GB 50016-2014-10.3.1"));
        }

        [Fact]
        public void FirefightingLightsBelongHighOnAWallOrOnTheirHost()
        {
            Assert.Equal(new[] { "504 True", "505 False" }, Verdicts("GB 50016-2014-10.3.4"));
        }

        [Fact]
        public void StaircaseOpenToItsCorridorIsNotEnclosed()
        {
            // The clause covers multi-storey public buildings only: the residential tower has nothing to check.
            Assert.Null(ClauseRun.Inspect(Model, "GB 50016-2014-5.5.13"));
            // The first `BuildingInfo` entry is the tower; both its rating and its category are
            // set to public so the model reads as a public building.
            var model = ClauseRun.Load(Model, j => { j["BuildingInfo"][0]["CivilRating"] = "Public"; j["BuildingInfo"][0]["BuildingCategory"] = "公共建筑"; });
            var findings = ClauseRun.Findings(ClauseRun.Inspect(model, "GB 50016-2014-5.5.13"));
            // Staircase 204 is reported twice, each time without a verdict; the first finding is
            // the one on 2F.
            Assert.Equal(new[] { "204 ", "204 " }, findings.Select(f => $"{f.Finding.Id} {f.Finding.Result}"));
            Assert.Contains("位于2F的Stair 1未采用封闭楼梯间", findings[0].Finding.Description);
        }

        [Fact]
        public void OnlyAnOpenOutsideCorridorExemptsAStaircaseOpenToIt()
        {
            // Public, with the lift lobby (206, whose door 256 opens on staircase 204) made another space.
            Action<Newtonsoft.Json.Linq.JObject> lobbyAs(string category) => j =>
            {
                j["BuildingInfo"][0]["CivilRating"] = "Public";
                j["BuildingInfo"][0]["BuildingCategory"] = "公共建筑";
                var lobby = j["Space"].First(s => (int)s["Id"] == 206);
                lobby["SpaceCategory"] = category;
                lobby["SpaceCategories"] = new Newtonsoft.Json.Linq.JArray();
            };
            Assert.Equal(new[] { "204 ", "204 " }, Verdicts("GB 50016-2014-5.5.13", lobbyAs("Room")));
            // Once the lobby is an open outside aisle, the staircase opening onto it is no longer
            // reported at all.
            Assert.Empty(Verdicts("GB 50016-2014-5.5.13", lobbyAs("OpenOutsideAisle")));
        }

        [Fact]
        public void SmokeProofStaircaseWhoseLobbyTakesNoFlatDoorIsSupported()
        {
            Assert.Equal(new[] { "206 Support" }, Verdicts("GB 50016-2014-5.5.27"));
        }

        [Fact]
        public void StoreysWhoseDoorsReachNoStaircaseFailTheScissorStairRule()
        {
            Assert.Equal(new[] { "2 Unfit" }, Verdicts("GB 50016-2014-5.5.28"));
        }

        [Fact]
        public void EnclosedStaircasesWithoutOutsideWindowsFailDaylighting()
        {
            var findings = ClauseRun.Findings(ClauseRun.Inspect(Model, "GB 50016-2014-6.4.1"));
            // Only the cases whose text mentions daylighting (天然采光) should fail, and they fail on
            // staircases 104 and 204 and on space 206.
            Assert.Equal(new[] { "104 NG", "204 NG", "206 NG" }, findings.Where(f => f.Case.Contains("天然采光")).Select(f => $"{f.Finding.Id} {f.Finding.Result}"));
            // Every other case of the clause is expected to pass.
            Assert.All(findings.Where(f => !f.Case.Contains("天然采光")), f => Assert.Equal(ComponentResult.Pass, f.Finding.Result));
        }

        [Fact]
        public void SmokeProofStaircaseWithoutSmokeControlFailsAndItsLobbyPasses()
        {
            Assert.Equal(new[] { "204 Fail", "204 Pass", "256 Pass", "206 Pass" }, Verdicts("GB 50016-2014-6.4.3"));
            Assert.Contains("使用面积为5.3m2，不应小于4.5m2", Description("GB 50016-2014-6.4.3", "206"));
        }

        [Fact]
        public void FireLiftHasALobbyTooSmallWithAClassBDoor()
        {
            Assert.Equal(new[] { "205 Valid", "206 Valid", "206 NotChecked", "206 Pass", "256 Valid" }, Verdicts("GB 50016-2014-7.3.5"));
            var findings = ClauseRun.Findings(ClauseRun.Inspect(Model, "GB 50016-2014-7.3.5"));
            // `findings[2]` is the "206 NotChecked" entry; its description joins both shortfalls,
            // the 5.3 m² area and the 2.3 m short side.
            Assert.Contains("使用面积为5.3m2小于6m2前室的短边为2.3m，小于2.4m", findings[2].Finding.Description);
        }

        [Fact]
        public void LiftMachineRoomBesideAShaftWithoutFireWallFails()
        {
            Assert.Equal(new[] { "105 " }, Verdicts("GB 50016-2014-7.3.6"));
            Assert.Contains("与相邻Lift shaft之间并未设置防火隔墙", Description("GB 50016-2014-7.3.6", "105"));
        }

        [Fact]
        public void EverySuiteNeedsARoomOnTheOuterWallWithAWindowAndAClassBDoor()
        {
            Assert.Equal(new[] { "191 Satisfy", "291 NotSatisfy" }, Verdicts("GB 50016-2014-5.5.32"));
        }

        [Fact]
        public void EnclosedStaircaseWithAPlainDoorIsUnqualified()
        {
            Assert.Equal(new[] { "104 Pass", "104 Unqualified" }, Verdicts("GB 50016-2014-6.4.2"));
        }

        [Fact]
        public void FirePumpRoomDoorsMustLeadOutOrToASafetyExit()
        {
            Assert.Equal(new[] { "101 Pass", "201 Issue" }, Verdicts("GB 50016-2014-8.1.6"));
        }

        [Fact]
        public void BuildingWithAlarmsButNoFireControlRoomFails()
        {
            Assert.Equal(new[] { "10 InvalidMeasure" }, Verdicts("GB 50016-2014-8.1.7"));
        }

        [Fact]
        public void TowerIsAFirstClassHighRiseFor5_1_1And5_2_2UnderEitherRatingName()
        {
            // the neighbour office 12 m away made grade four: 14 m from a high-rise, 9 m from a multi-storey building
            foreach (var rating in new[] { "于建筑总高度为54米及54米以上的居住建筑", "H1House" })
            {
                // Entry 1 of `BuildingInfo` is the neighbouring office; setting its overground
                // rating to Four changes the spacing it needs from the tower.
                var model = ClauseRun.Load(Model, j => { j["BuildingInfo"][0]["CivilRating"] = rating; j["BuildingInfo"][1]["OvergroundFireRating"] = "Four"; });
                var rating511 = Assert.Single(ClauseRun.Findings(ClauseRun.Inspect(model, "GB 50016-2014-5.1.1")));
                // Each rating name must classify the tower as a first-class high-rise residence.
                Assert.StartsWith("一类高层住宅建筑", rating511.Case);
                Assert.Equal("10 True", $"{rating511.Finding.Id} {rating511.Finding.Result}");
                var spacing = ClauseRun.Findings(ClauseRun.Inspect(model, "GB 50016-2014-5.2.2")).First(f => f.Finding.Id == "10");
                // 12 m is short of the 14 m the description quotes for a high-rise beside a grade
                // Four building.
                Assert.Contains("高层(Two)与多层或裙房(Four)间防火间距 12.00m < 14m", spacing.Finding.Description);
            }
        }

        [Fact]
        public void DistancesToExitsTakeTheRuleLimitsRaisedByAQuarterOver100m()
        {
            // With no rule file the clause returns null; findings come only when
            // `VerdictsWithRule` supplies the rule.
            Assert.Null(ClauseRun.Inspect(Model, "GB 50016-2014-5.5.17"));
            var findings = VerdictsWithRule("GB 50016-2014-5.5.17", "gb50016-5.5.17.json");
            Assert.Equal(10, findings.Length);
            Assert.StartsWith("151 Success 1F直通疏散走道的房间疏散门至最近安全出口的直线距离为2.4m 不大于7.5m", findings[0]);
            Assert.StartsWith("152 Failure 1F直通疏散走道的房间疏散门至最近安全出口的直线距离为8.4m 大于7.5m", findings[1]);
            // The whole string must match here, not just its start, including the 5.37 m distance
            // for the pump room.
            Assert.Equal("101 Success 1FFire pump room内任一点至最近疏散门的直线距离为5.37m 不大于7.5m", findings[6]);
        }

        [Fact]
        public void DistancesToExitsAreRaisedByAQuarterUnder100mWithWholeBuildingSprinklers()
        {
            // 50 m, sprinklers and no fire alarm; door 152 moved 1.4 m nearer the exit, to 7 m from it.
            var findings = VerdictsWithRule("GB 50016-2014-5.5.17", "gb50016-5.5.17.json", j =>
            {
                // The height drops to 50 m and a whole-building sprinkler system is added, so the
                // limit rises because of sprinklers rather than height.
                j["BuildingInfo"][0]["BuildingHeight"] = 50.0;
                j["BuildingInfo"][0]["AutoFireDistinguishSystems"] = new Newtonsoft.Json.Linq.JArray("whole");
                var door = j["Door"].First(d => (int)d["Id"] == 152);
                // Moving the location and shifting the outline by 1400 mm in the serialized loops
                // turns the 8.4 m distance into 8.4 − 1.4 = 7 m, within the 7.5 m limit.
                door["StrLocation"] = "(7600,5000,0)";
                // `Replace` works on the outline's text, so every occurrence of those coordinate
                // strings in door 152's loops is shifted.
                door["BoundaryLoops"] = door["BoundaryLoops"].ToString().Replace("8500.0", "7100.0").Replace("9500.0", "8100.0");
            });
            Assert.StartsWith("152 Success 1F直通疏散走道的房间疏散门至最近安全出口的直线距离为7m 不大于7.5m", findings[1]);
        }

        [Fact]
        public void FlatDoorDistancesTakeTheRuleLimitsAndStaircasesMustLeadOut()
        {
            Assert.Null(ClauseRun.Inspect(Model, "GB 50016-2014-5.5.29"));
            var findings = VerdictsWithRule("GB 50016-2014-5.5.29", "gb50016-5.5.29.json");
            // The 8.4 m of door 152 exceeds 7.5 m, as it does under clause 5.5.17.
            Assert.StartsWith("152 Failure 1F直通疏散走道的户门至最近安全出口的直线距离为8.4m 大于7.5m", findings[1]);
            Assert.StartsWith("104 Satisfy", findings[5]);
            // `Assert.Contains` on the array needs an element equal to the whole string, unlike
            // the prefix checks above.
            Assert.Contains("101 Success 1FFire pump room内任一点至最近户门的直线距离为5.37m 不大于7.5m", findings);
        }

        [Fact]
        public void FireZonesMustBeSplitByAFireWall()
        {
            Assert.Equal(new[] { "281 NOT_PASS", "381 PASS" }, Verdicts("GB 50016-2014-5.3.3"));
        }

        [Fact]
        public void FlameRetardantPartitionBelowHalfAnHourFails()
        {
            Assert.Equal(new[] { "2306 " }, Verdicts("GB 50016-2014-5.1.6"));
            Assert.Contains("耐火极限为0.25h，低于0.5h", Description("GB 50016-2014-5.1.6", "2306"));
        }

        [Fact]
        public void FirePumpRoomWithoutWaterThresholdFails()
        {
            Assert.Equal(new[] { "201 " }, Verdicts("GB 50016-2014-8.1.8"));
            Assert.Contains("未设置挡水门槛", Description("GB 50016-2014-8.1.8", "201"));
        }

        [Fact]
        public void CorridorDoorOnAFireCompartmentEdgeMustBeClassA()
        {
            Assert.Equal(new[] { "154 " }, Verdicts("GB 50016-2014-6.4.10"));
        }

        [Fact]
        public void FireLiftSumpIsTooSmallButItsPumpIsStrongEnough()
        {
            Assert.Equal(new[] { "521 Issue", "522 Pass" }, Verdicts("GB 50016-2014-7.3.7"));
            Assert.Contains("排水井的容量为1.5m³", Description("GB 50016-2014-7.3.7", "521"));
        }

        [Fact]
        public void BuildingsOfAPlotKeepTheirFireSeparation()
        {
            // Building 20 passes, while 12 is reported without a verdict.
            Assert.Equal(new[] { "20 PASS", "12 " }, Verdicts("GB 50016-2014-5.2.2"));
            // Two grade Two buildings 4 m apart fall short of the 6 m quoted.
            Assert.Contains("(Two vs Two)间防火间距 4.00m < 6m", Description("GB 50016-2014-5.2.2", "12"));
            Assert.Contains("最小防火间距 12.00m", Description("GB 50016-2014-5.2.2", "20"));
        }

        [Fact]
        public void OutdoorStairWithARailingBelow1100mmFails()
        {
            Assert.Equal(new[] { "172 " }, Verdicts("GB 50016-2014-6.4.5"));
            Assert.Contains("栏杆扶手的高度为1.05m", Description("GB 50016-2014-6.4.5", "172"));
        }

        [Fact]
        public void FlatDoorWhoseOutlineMeetsItsNeighboursObstructsIt()
        {
            Assert.Equal(new[] { "151 NotIssue", "152 NotIssue", "251 Issue", "252 NotIssue" }, Verdicts("GB 50096-2011-5.8.5"));
        }

        [Fact]
        public void MidRiseResidenceWithOneStaircaseNeedsClassBFlatDoorsAndTwoExits()
        {
            // The tower gives null here; the findings come from the separate 36 m model
            // `residential-tall.json`.
            Assert.Null(ClauseRun.Inspect(Model, "GB 50016-2014-5.5.26"));

            // The 36 m residence: its unit's one staircase reaches the roof but meets no other unit there.
            // Of its flat doors only 12F's unrated second door fails; 1F has two exits, 2F to 12F one.
            var findings = ClauseRun.Findings(ClauseRun.Inspect("residential-tall.json", "GB 50016-2014-5.5.26"));
            Assert.Equal(new[] { "1253 ", "107 " }, findings.Select(f => $"{f.Finding.Id} {f.Finding.Result}"));
            Assert.Contains("36m的住宅建筑，单元设置一座疏散楼梯时，户门未采用乙级防火门", findings[0].Finding.Description);
            // `Enumerable.Range(2, 11)` yields 2 through 12, the storeys 2F to 12F that have only
            // one exit.
            Assert.Equal(Enumerable.Range(2, 11).Select(n => n.ToString()), findings[1].Finding.RelatedComponents.Select(c => c.Id));
        }

        [Fact]
        public void WorkshopInACivilBuildingIsReported()
        {
            Assert.Equal(new[] { "202 " }, Verdicts("GB 50016-2014-5.4.2"));
        }

        [Fact]
        public void SafetyExitWithoutASignAboveItFails()
        {
            // Above the exterior door 154 is an evacuation sign light, not an exit light; the fire lift's door 255 has none.
            Assert.Equal(new[] { "154 ", "255 " }, Verdicts("GB 50016-2014-10.3.5"));
            // Door 255 has no exit light above it, which this description records.
            Assert.Contains("出口指示灯未设置在疏散门的正上方", Description("GB 50016-2014-10.3.5", "255"));
        }

        [Fact]
        public void ExitLightAboveASafetyExitPasses()
        {
            // Changing light 506 to an exit light is expected to leave only door 255 reported, so
            // door 154 now passes.
            Assert.Equal(new[] { "255 " }, Verdicts("GB 50016-2014-10.3.5", j => j["Lighting"].First(l => (long)l["Id"] == 506)["LightingType"] = "疏散口指示灯"));
        }

        [Fact]
        public void EvacuationDoorsOfARoomMustBeAtLeast5mApart()
        {
            // Doors exactly 5 m apart pass: the clause asks for no less than 5 m.
            Assert.Equal(new[] { "103 PASS", "103 FAIL", "103 PASS", "201 FAIL", "203 PASS", "203 FAIL", "203 FAIL" }, Verdicts("GB 50016-2014-5.5.2"));
            var findings = ClauseRun.Findings(ClauseRun.Inspect(Model, "GB 50016-2014-5.5.2"));
            // `findings[1]`, a failing pair of 103's doors, is 2.405 m apart.
            Assert.Contains("水平距离为2.405m", findings[1].Finding.Description);
            // `findings[2]`, a passing pair, is 8.401 m apart.
            Assert.Contains("水平距离为8.401m", findings[2].Finding.Description);
        }

        [Fact]
        public void ResidenceOver33mFailsOnlyWithoutItsFireElevator()
        {
            Assert.Empty(ClauseRun.Findings(ClauseRun.Inspect(Model, "GB 50016-2014-7.3.1")));
            // Removing space 205, the fire lift, from the JSON before loading is what makes the
            // clause report.
            var withoutLift = ClauseRun.Load(Model, m => m["Space"].First(s => (long)s["Id"] == 205).Remove());
            var finding = Assert.Single(ClauseRun.Findings(ClauseRun.Inspect(withoutLift, "GB 50016-2014-7.3.1")));
            Assert.Contains("建筑高度为101m的住宅建筑未设置消防电梯", finding.Finding.Description);
        }

        [Fact]
        public void StoreysWithoutExtinguishersInTheirPublicPartFail()
        {
            Assert.Equal(new[] { "1 InvalidMeasure", "2 OK" }, Verdicts("GB 50016-2014-8.1.10"));
        }

        [Fact]
        public void ExtinguisherInTheSpaceMarkedPublicAreaCounts()
        {
            Assert.Equal(new[] { "1 InvalidMeasure", "2 OK" }, Verdicts("GB 50016-2014-8.1.10", m => ((Newtonsoft.Json.Linq.JArray)m["Space"].First(s => (long)s["Id"] == 203)["SpaceCategories"]).Add("PubicArea")));
        }

        [Fact]
        public void ResidenceOver100mNeedsSprinklersOnEveryStorey()
        {
            Assert.Equal(new[] { "1 " }, Verdicts("GB 50016-2014-8.3.3"));
        }

        [Fact]
        public void ResidenceOver100mNeedsAlarmsAndSensorsOnEveryStorey()
        {
            // Each storey is reported twice, and in both pairs storey 1 fails while storey 2
            // passes.
            Assert.Equal(new[] { "1 NotPass", "2 Pass", "1 NotPass", "2 Pass" }, Verdicts("GB 50016-2014-8.4.2"));
        }
    }

    /// <summary>The building gates of the GB 50016-2014 clauses, on the two-storey office of example/models/building.json.</summary>
    public class GB50016GateTests
    {
        /// <summary>
        /// The theory runs once for each clause number listed below.
        /// </summary>
        [Theory]
        [InlineData("GB 50016-2014-5.5.32")]
        [InlineData("GB 50016-2014-8.4.2")]
        [InlineData("GB 50016-2014-8.3.3")]
        [InlineData("GB 50016-2014-5.5.28")]
        public void ClausesForHighRisesOrResidencesHaveNothingToCheckOnALowOffice(string number)
        {
            // Each of these clauses is expected to return null on the two-storey office.
            Assert.Null(ClauseRun.Inspect("building.json", number));
        }

        [Fact]
        public void PublicBuildingOfAnyHeightNeedsEvacuationSigns()
        {
            // `Assert.Single` fails unless exactly one finding is reported.
            var finding = Assert.Single(ClauseRun.Findings(ClauseRun.Inspect("building.json", "GB 50016-2014-10.3.5")));
            Assert.Equal("10 该建筑未设置疏散指示灯", $"{finding.Finding.Id} {finding.Finding.Description}");
        }

        [Fact]
        public void PublicBuildingIsCheckedForExtinguishersOnEveryStorey()
        {
            var findings = ClauseRun.Findings(ClauseRun.Inspect("building.json", "GB 50016-2014-8.1.10"));
            // `Distinct().Single()` requires every finding to come from one case with this text.
            Assert.Equal("公共建筑内应设置灭火器", findings.Select(f => f.Case).Distinct().Single());
            // Each storey's finding must be `InvalidMeasure`.
            Assert.All(findings, f => Assert.Equal(ComponentResult.InvalidMeasure, f.Finding.Result));
        }
    }
}
