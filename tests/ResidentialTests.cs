/*
 * Checks residential clauses on a low model and a tall model by the ids, verdicts and fragments of
 * description in their findings. Found maps each reported id to its description, and Single
 * returns a clause's only finding. Where a clause also reports passing elements, tests key
 * findings by id and compare their Result values. Some tests edit the JSON through ClauseRun.Load
 * before inspecting, to turn a failing case into a passing one or change what a clause sees. The
 * theory tests show that the model's storey count decides whether a clause applies at all.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FENBEVO.IDBAlgorithm.Tests
{
    /// <summary>GB 50096-2011 and GB 50368-2005 clauses on example/models/residential.json and residential-tall.json.</summary>
    public class ResidentialTests
    {
        /// <summary>
        /// The two models differ in storey count, and that decides which clauses return a result.
        /// </summary>
        private const string Model = "residential.json";
        private const string Tall = "residential-tall.json";

        /// <summary>The ids of the elements the clause reports, with what it says of each.</summary>
        private static Dictionary<string, string> Found(string clause)
        {
            // Inspect gives null for a clause that does not apply, so the helper fails rather than
            // returning an empty map.
            var result = ClauseRun.Inspect(Model, clause);
            Assert.NotNull(result);
            // ToDictionary throws on a repeated id, so Found suits only clauses that report each
            // element once. Clause 6.2.7 reports 107 twice and uses a list instead.
            return ClauseRun.Findings(result).ToDictionary(f => f.Finding.Id, f => f.Finding.Description);
        }

        /// <summary>The clause's one finding on the model.</summary>
        private static Component Single(string clause, string model)
        {
            // Assert.Single fails on zero findings or on more than one, and otherwise returns that
            // finding's component.
            return Assert.Single(ClauseRun.Findings(ClauseRun.Inspect(model, clause))).Finding;
        }

        [Fact]
        public void KitchenWithoutItsEquipmentFails()
        {
            var found = Found("GB 50096-2011-5.3.3");
            // With a single key, the dictionary's enumeration order cannot matter.
            Assert.Equal(new[] { "204" }, found.Keys);
            Assert.Contains("洗涤池、案台、炉灶、排油烟机、热水器、排烟井", found["204"]);
        }

        [Fact]
        public void BalconyRailingWithoutClimbGuardOrWithWideBarsFails()
        {
            var found = Found("GB 50096-2011-5.6.2");
            Assert.Equal(new[] { "191" }, found.Keys);
            Assert.Contains("0.13m", found["191"]);
        }

        [Fact]
        public void RoomsBelowGroundAreReportedAsBasementOrSemiBasement()
        {
            var found = Found("GB 50096-2011-6.9.1");
            // Keys are sorted so the comparison does not depend on the dictionary's enumeration
            // order.
            Assert.Equal(new[] { "301", "302" }, found.Keys.OrderBy(k => k));
            Assert.Contains("布置在地下室", found["301"]);
            Assert.Contains("布置在半地下室", found["302"]);
        }

        [Fact]
        public void BasementLiftLobbyDoorBelowClassBFails()
        {
            Assert.Equal(new[] { "351" }, Found("GB 50096-2011-6.9.6").Keys);
        }

        [Fact]
        public void RoomsWithoutOutsideWindowHaveNoDaylight()
        {
            var found = Found("GB 50096-2011-7.1.3");
            Assert.Equal(new[] { "202", "203", "204" }, found.Keys.OrderBy(k => k));
        }

        [Fact]
        public void WindowToFloorRatioBelowOneSeventhFails()
        {
            var found = Found("GB 50096-2011-7.1.5");
            Assert.Contains("106", found.Keys);
            // 1/14.694 is below the one-seventh limit named in the test.
            Assert.Contains("1/14.694", found["106"]);
            // Rooms 102 and 104 meet the ratio and are not reported.
            Assert.DoesNotContain("102", found.Keys);
            Assert.DoesNotContain("104", found.Keys);
        }

        [Fact]
        public void RoomWhoseOnlyWindowDoesNotOpenHasNoVentilation()
        {
            var found = Found("GB 50096-2011-7.2.1");
            Assert.Contains("106", found.Keys);
            Assert.Contains("202", found.Keys);
            Assert.DoesNotContain("102", found.Keys);
        }

        [Fact]
        public void ShowerAndWashingMachineNeedAFloorDrain()
        {
            var found = Found("GB 50096-2011-8.2.9");
            Assert.Equal(new[] { "107", "212" }, found.Keys.OrderBy(k => k));
        }

        [Fact]
        public void WaterSealBelow50mmOrDrainWithoutTrapFails()
        {
            var found = Found("GB 50096-2011-8.2.10");
            Assert.Equal(new[] { "212", "231" }, found.Keys.OrderBy(k => k));
            Assert.Contains("40mm", found["231"]);
        }

        [Fact]
        public void DarkBathroomWithoutExtractFanFails()
        {
            Assert.Equal(new[] { "205" }, Found("GB 50096-2011-8.5.3").Keys);
        }

        [Fact]
        public void SocketCountsPerRoom()
        {
            var result = ClauseRun.Inspect(Model, "GB 50096-2011-8.7.6");
            // This clause reports passing rooms too, so Result is checked rather than mere
            // presence.
            var byId = ClauseRun.Findings(result).Select(f => f.Finding).ToDictionary(f => f.Id);
            Assert.Equal(ComponentResult.Ok, byId["102"].Result);
            Assert.Contains("个数为2", byId["102"].Description);
            // Both 106 and 101 fall short of their socket counts.
            Assert.Equal(ComponentResult.Ng, byId["106"].Result);
            Assert.Equal(ComponentResult.Ng, byId["101"].Result);
        }

        [Fact]
        public void LowBeamMakesTheBedroomTooLowAndTheLivingRoomPasses()
        {
            var found = Found("GB 50096-2011-5.5.2");
            Assert.Equal(new[] { "102" }, found.Keys);
            Assert.Contains("室内净高为2m", found["102"]);
        }

        [Fact]
        public void EntrancePlatformShallowerThan1_5mFails()
        {
            var found = Found("GB 50096-2011-6.6.3");
            Assert.Equal(new[] { "121" }, found.Keys);
            Assert.Contains("宽度为1.2m", found["121"]);
        }

        [Fact]
        public void HazardousAndNoisyRoomsAreReported()
        {
            Assert.Equal(new[] { "307", "308" }, Found("GB 50096-2011-6.10.1").Keys.OrderBy(k => k));
        }

        [Fact]
        public void DoorBetweenShopAndResidentsHallIsReported()
        {
            Assert.Equal(new[] { "361" }, Found("GB 50096-2011-6.10.4").Keys);
        }

        [Fact]
        public void SocketsBelow1_8mMustBeSafetySockets()
        {
            var result = ClauseRun.Inspect(Model, "GB 50096-2011-8.7.4");
            var byId = ClauseRun.Findings(result).Select(f => f.Finding).ToDictionary(f => f.Id);
            // Verdict names vary by clause: here Error marks the socket that fails and Right the
            // one that passes.
            Assert.Equal(ComponentResult.Error, byId["181"].Result);
            Assert.Equal(ComponentResult.Right, byId["182"].Result);
        }

        [Fact]
        public void BalconyRailingWithBarsWiderThan0_1mFails()
        {
            var found = Found("GB 50096-2011-6.1.3");
            Assert.Equal(new[] { "191" }, found.Keys);
            Assert.Contains("垂直杆件净间距为0.13m", found["191"]);
        }

        [Fact]
        public void FirstFloorStaircaseNearAnExteriorDoorPassesAndOneFarFromItFails()
        {
            // On the low model the stair is 1.77 m from an exterior door and complies.
            var near = Single("GB 50368-2005-9.5.3", Model);
            Assert.Equal("109", near.Id);
            Assert.Equal(ComponentResult.Compliant, near.Result);
            Assert.Contains("1.77m", near.Description);
            // On the tall model the same clause finds 17.59 m and reports non-compliance.
            var far = Single("GB 50368-2005-9.5.3", Tall);
            Assert.Equal("102", far.Id);
            Assert.Equal(ComponentResult.NonCompliant, far.Result);
            Assert.Contains("17.59m", far.Description);
        }

        [Fact]
        public void ExitsFarApartAlongTheCorridorPassAndExitsCloseTogetherFail()
        {
            // Exits 11 m apart pass.
            var apart = Single("GB 50096-2011-6.2.4", Model);
            Assert.Equal("382", apart.Id);
            Assert.Equal(ComponentResult.Pass, apart.Result);
            Assert.Contains("11m", apart.Description);
            // In the tall model two exits 1.91 m apart draw a Warning.
            var close = Single("GB 50096-2011-6.2.4", Tall);
            Assert.Equal("160", close.Id);
            Assert.Equal(ComponentResult.Warning, close.Result);
            Assert.Contains("1.91m", close.Description);
        }

        [Fact]
        public void TallBuildingWithoutARampAtTheEntranceFails()
        {
            Assert.Equal("1", Single("GB 50096-2011-6.6.1", Tall).Id);
        }

        [Fact]
        public void SuiteDoorFarFromTheStaircaseCallsForTwoExitsOnEveryStorey()
        {
            var byId = ClauseRun.Findings(ClauseRun.Inspect(Tall, "GB 50096-2011-6.2.2")).Select(f => f.Finding).ToDictionary(f => f.Id);
            // Twelve findings, one per storey; ids 1 and 12 carry the 1F and 12F descriptions.
            Assert.Equal(12, byId.Count);
            Assert.Equal(ComponentResult.Pass, byId["1"].Result);
            Assert.Contains("1F安全出口数量为2个", byId["1"].Description);
            Assert.Equal(ComponentResult.Issue, byId["12"].Result);
            Assert.Contains("12F安全出口数量为1个", byId["12"].Description);
        }

        [Fact]
        public void RoofDoorsMustOpenOntoTheRoofAndTheUnitsStaircaseReachesIt()
        {
            // A list rather than a dictionary, because 107 appears twice with different verdicts;
            // the order is as Findings returns it, unsorted.
            var found = ClauseRun.Findings(ClauseRun.Inspect(Tall, "GB 50096-2011-6.2.7")).Select(f => $"{f.Finding.Id} {f.Finding.Result}");
            Assert.Equal(new[] { "1301 Pass", "1350 Pass", "1351 Warning", "107 Pass", "107 Warning" }, found);
        }

        [Theory]
        [InlineData(Model, "GB 50096-2011-6.6.1")]
        [InlineData(Model, "GB 50096-2011-6.2.7")]
        [InlineData(Model, "GB 50096-2011-6.2.2")]
        [InlineData(Tall, "GB 50096-2011-6.2.1")]
        public void StoreyCountDecidesWhichClausesApply(string model, string clause)
        {
            // Null means the clause does not apply to that model's storey count.
            Assert.Null(ClauseRun.Inspect(model, clause));
        }

        [Theory]
        [InlineData("GB 50096-2011-5.8.1")]
        [InlineData("GB 50096-2011-6.1.1")]
        public void LowWindowSillWithoutGuardFailsAndGuardedOnePasses(string clause)
        {
            // Both clauses report the same unguarded window 261 and quote the same 0.3 m height.
            var found = Found(clause);
            Assert.Equal(new[] { "261" }, found.Keys);
            Assert.Contains("净高为0.3m", found["261"]);
        }

        [Fact]
        public void CorridorWidthIsMeasuredBetweenItsDoors()
        {
            var result = ClauseRun.Inspect(Model, "GB 50096-2011-6.6.4");
            var byId = ClauseRun.Findings(result).Select(f => f.Finding).ToDictionary(f => f.Id);
            // Yet another verdict name for a pass; corridor 108 measures 1.3 m between its doors.
            Assert.Equal(ComponentResult.LEGEND_COMPONENT_RESULT_VALID, byId["108"].Result);
            Assert.Contains("最小净宽为1.3m", byId["108"].Description);
            // Corridor 208 is reported as well, but its verdict is not checked.
            Assert.Contains("208", byId.Keys);
        }

        [Fact]
        public void BedroomUnderALowPitchedRoofFailsAndTheLivingRoomUnderAHighOnePasses()
        {
            var found = Found("GB 50096-2011-5.5.3");
            // Only bedroom 202 is reported; the living room under the higher roof passes.
            Assert.Equal(new[] { "202" }, found.Keys);
            Assert.Contains("低于2.1m的面积为8.4平方米", found["202"]);
        }

        [Fact]
        public void BedroomUnderTheLowHipEndOfARoofOverTwoRoomsFails()
        {
            // one hip roof over bedroom 202 and living room 203 (eaves 4000, ridge 6500 from x 4000 to 7000):
            // its part above 2.1 m (z 4900) is x 1440..8280, y 720..3280, larger than 202 but mostly over 203
            var model = ClauseRun.Load(Model, j =>
            {
                // P writes one point in the model's JSON form.
                string P(double x, double y, double z) => $"{{\"X\":{x},\"Y\":{y},\"Z\":{z}}}";
                // Loop writes a closed chain of line curves, with the wrap-around index joining
                // the last point back to the first.
                string Loop(params string[] pts) => "[" + string.Join(",", pts.Select((p, i) => $"{{\"CurveType\":\"IDBLine\",\"StartPoint\":{p},\"EndPoint\":{pts[(i + 1) % pts.Length]}}}")) + "]";
                string a = P(0, 0, 4000), b = P(9000, 0, 4000), c = P(9000, 4000, 4000), d = P(0, 4000, 4000), r1 = P(4000, 2000, 6500), r2 = P(7000, 2000, 6500);
                var roofs = (JArray)j["Roof"];
                // Roof 272 is removed, so the roof left at index 0 takes the new outline.
                roofs.Remove(roofs.Single(r => (int)r["Id"] == 272));
                // Four faces: the front and back trapezoids run from the eaves to the ridge r1–r2,
                // and the two ends are triangles up to r1 and r2.
                roofs[0]["BoundaryLoops"] = "[" + string.Join(",", Loop(a, b, r2, r1), Loop(b, c, r2), Loop(c, d, r1, r2), Loop(d, a, r1)) + "]";
                // The mesh vertices become the eight corners of the box 0..9000 by 0..4000 from z
                // 4000 to 6500, which encloses the new roof.
                j["Geometry"].Single(g => (int)g["Id"] == 900068)["Vertices"] = "[0, 0, 4000, 9000, 0, 4000, 9000, 4000, 4000, 0, 4000, 4000, 0, 0, 6500, 9000, 0, 6500, 9000, 4000, 6500, 0, 4000, 6500]";
            });
            // bedroom 206 beside the roof is not under it
            Assert.Equal(new[] { "202" }, ClauseRun.Findings(ClauseRun.Inspect(model, "GB 50096-2011-5.5.3")).Select(f => f.Finding.Id));
        }

        [Fact]
        public void DrainPipeThroughABedroomFails()
        {
            Assert.Equal(new[] { "281" }, Found("GB 50096-2011-8.2.6").Keys);
        }

        [Fact]
        public void ToiletBranchJoiningTheKitchenStackFailsBesideAnUnjoinedDrainPipe()
        {
            // the waste pipes made drain pipes: the bathroom's first pipe is then drain pipe 282, which joins no kitchen pipe
            var model = ClauseRun.Load(Model, j =>
            {
                // Every pipe typed WASTE is retyped as a drain pipe before the model is built.
                foreach (var pipe in j["WaterPipe"].Where(p => (string)p["MepSystemType"] == "WASTE"))
                {
                    pipe["MepSystemType"] = "PipeDrain";
                }
            });
            var findings = ClauseRun.Findings(ClauseRun.Inspect(model, "GB 50096-2011-8.2.6"));
            // The finding is matched on both id and exact description, since other findings of
            // this clause remain.
            Assert.Contains(findings, f => f.Finding.Id == "2802" && f.Finding.Description == "1F层厨房和卫生间共用排水立管");
        }

        [Fact]
        public void VentStackLessThan2mAboveTheRoofFails()
        {
            var found = Found("GB 50096-2011-8.2.13");
            Assert.Equal(new[] { "283" }, found.Keys);
            // The vent stack rises only 0.7 m above the roof.
            Assert.Contains("高度为0.7m", found["283"]);
        }

        [Fact]
        public void StairWellWiderThan0_11mWithoutClimbGuardFails()
        {
            var found = Found("GB 50096-2011-6.3.5");
            Assert.Equal(new[] { "410" }, found.Keys);
            Assert.Contains("楼梯井净宽为0.2m", found["410"]);
        }

        [Fact]
        public void HighEntranceStepsOpenAtTheSidesWithoutRailsFail()
        {
            Assert.Equal(new[] { "431" }, Found("GB 50096-2011-6.1.2").Keys);
        }

        [Fact]
        public void SteepRampWithoutRailAndNarrowWheelchairDoorFail()
        {
            var found = Found("GB 50096-2011-6.6.2");
            // Keys are sorted: 373 is the narrow door and 443 the steep ramp.
            Assert.Equal(new[] { "373", "443" }, found.Keys.OrderBy(k => k));
            Assert.Contains("坡道坡度为0.125", found["443"]);
            Assert.Contains("门宽度为0.7m", found["373"]);
        }

        [Fact]
        public void StoreyWithoutAStaircaseDoorHasTooFewExits()
        {
            var result = ClauseRun.Inspect(Model, "GB 50096-2011-6.2.1");
            var byId = ClauseRun.Findings(result).Select(f => f.Finding).ToDictionary(f => f.Id);
            // Storey 1 has two exits and passes.
            Assert.Equal(ComponentResult.Pass, byId["1"].Result);
            Assert.Contains("安全出口数量为2个", byId["1"].Description);
            // Storey 2 has no staircase door and so counts zero exits.
            Assert.Equal(ComponentResult.Issue, byId["2"].Result);
            Assert.Contains("安全出口数量为0个", byId["2"].Description);
        }

        [Fact]
        public void FrontRoomDoorOpeningIntoTheCorridorIsAgainstEvacuation()
        {
            var result = ClauseRun.Inspect(Model, "GB 50096-2011-6.2.5");
            var byId = ClauseRun.Findings(result).Select(f => f.Finding).ToDictionary(f => f.Id);
            // Door 381 passes, while 393 opens into the corridor and draws a Warning.
            Assert.Equal(ComponentResult.Pass, byId["381"].Result);
            Assert.Equal(ComponentResult.Warning, byId["393"].Result);
        }

        [Fact]
        public void EntranceUnderAnExternalCorridorWithoutCanopyFails()
        {
            Assert.Equal(new[] { "371" }, Found("GB 50096-2011-6.5.2").Keys);
        }

        [Fact]
        public void EntranceUnderACanopyAboveTheDoorPasses()
        {
            // a canopy 2.7-2.8 m high over the spot outside entrance 371
            var model = ClauseRun.Load(Model, j => ((JArray)j["Proxy"]).Add(new JObject
            {
                ["Id"] = 374, ["Name"] = "雨棚", ["StoreyId"] = 1, ["StrLocation"] = "(7000,8600,2800)",
                ["BoundaryLoops"] = "[[{\"CurveType\":\"IDBLine\",\"StartPoint\":{\"X\":6000,\"Y\":8000,\"Z\":2700},\"EndPoint\":{\"X\":8000,\"Y\":8000,\"Z\":2700}},"
                    + "{\"CurveType\":\"IDBLine\",\"StartPoint\":{\"X\":8000,\"Y\":8000,\"Z\":2700},\"EndPoint\":{\"X\":8000,\"Y\":9200,\"Z\":2700}},"
                    + "{\"CurveType\":\"IDBLine\",\"StartPoint\":{\"X\":8000,\"Y\":9200,\"Z\":2700},\"EndPoint\":{\"X\":6000,\"Y\":9200,\"Z\":2700}},"
                    + "{\"CurveType\":\"IDBLine\",\"StartPoint\":{\"X\":6000,\"Y\":9200,\"Z\":2700},\"EndPoint\":{\"X\":6000,\"Y\":8000,\"Z\":2700}}]]",
            }));
            // With the canopy in place the clause reports nothing.
            Assert.Empty(ClauseRun.Findings(ClauseRun.Inspect(model, "GB 50096-2011-6.5.2")));
        }
    }
}
