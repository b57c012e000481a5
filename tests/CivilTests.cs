/*
 * Tests that run single inspection clauses on the civil, smoke-control and electrical example
 * model and check which element ids each clause reports, with what verdict, and what the
 * description says. The Civil helper chains ClauseRun.Inspect and ClauseRun.Findings into a
 * dictionary keyed by element id, and Expect compares those keys and verdicts against a list. Some
 * tests pass ClauseRun.Load a callback that edits the model JSON first, adding ducts, fittings,
 * dampers or a fan, or turning storey 1 into a basement, and then inspect the edited model.
 * Verdict strings vary by clause, for example "Passed", "PASS", "Satisfy" or "ADOPT", and a
 * finding with no result counts as "fail".
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FENBEVO.IDBAlgorithm.Tests
{
    /// <summary>Runs a clause on example/models/civil-smoke-electric.json and gives its findings by element id.</summary>
    internal static class Civil
    {
        /// <summary>Each finding's element id with its verdict ("fail" when it has none) and description.</summary>
        public static Dictionary<string, (string Verdict, string Text)> Findings(string clauseNumber)
        {
            // A null result stops the test here with a clear assertion, before ClauseRun.Findings
            // is handed it.
            var result = ClauseRun.Inspect("civil-smoke-electric.json", clauseNumber);
            Assert.NotNull(result);
            // ToDictionary throws on a repeated id, so this helper only suits clauses that report
            // each element once. Tests whose clause reports one element several times, such as
            // 6.7.2 and 4.2.1, call ClauseRun.Findings directly.
            return ClauseRun.Findings(result)
                .ToDictionary(f => f.Finding.Id, f => (f.Finding.Result?.ToString() ?? "fail", f.Finding.Description));
        }

        /// <summary>Asserts that exactly these elements are found, each with its verdict, and returns the findings.</summary>
        public static Dictionary<string, (string Verdict, string Text)> Expect(string clauseNumber, params (long Id, string Verdict)[] expected)
        {
            // Findings already asserts that the inspection produced a result, so only the id and
            // verdict comparison is left here.
            var findings = Findings(clauseNumber);
            // Each pair becomes text such as "302:Passed", and both sides are sorted, so finding
            // order is ignored. A missing element, an extra one or a different verdict all make
            // the sequences differ.
            Assert.Equal(
                expected.Select(e => $"{e.Id}:{e.Verdict}").OrderBy(s => s),
                findings.Select(f => $"{f.Key}:{f.Value.Verdict}").OrderBy(s => s));
            return findings;
        }
    }

    /// <summary>GB 50352-2019 (civil buildings) and GB 50763-2012 (accessibility).</summary>
    public class CivilBuildingTests
    {
        [Fact]
        public void SteepLongIndoorRampWithoutRailingsFailsAndTheGuardedOutdoorRampPasses()
        {
            // This test calls ClauseRun directly because ramp 1401 yields three findings, which
            // would clash as keys in Civil.Findings.
            var findings = ClauseRun.Findings(ClauseRun.Inspect("civil-smoke-electric.json", "GB 50352-2019-6.7.2"));
            // three faults of ramp 1401 (slope 1:6.67, 18 m without landing, 2.7 m high without guard); none of 1402
            Assert.Equal(3, findings.Count(f => f.Finding.Id == "1401"));
            // Guarded ramp 1402 passes by producing no finding at all, not by producing a passing
            // verdict.
            Assert.DoesNotContain(findings, f => f.Finding.Id == "1402");
            // The slope is matched using the full-width colon that appears in the clause's
            // description text.
            Assert.Contains(findings, f => f.Finding.Description.Contains("1：6.67"));
            Assert.Contains(findings, f => f.Finding.Description.Contains("18m"));
        }

        [Fact]
        public void KindergartenRailingWithBarsWiderThan011mFails()
        {
            var findings = Civil.Expect("GB 50352-2019-6.7.4", (1412, "fail"));
            Assert.Contains("0.12m", findings["1412"].Text);
        }

        [Fact]
        public void StraightStairLandingShallowerThan09mFails()
        {
            // 0.8 m landing plus the 20 mm riser; the 1.2 m landing of stair 1511 passes
            var findings = Civil.Expect("GB 50352-2019-6.8.4", (1506, "fail"));
            // 0.82 is the 0.8 m landing plus 0.02 m for the riser.
            Assert.Contains("最小宽度为0.82m", findings["1506"].Text);
        }

        [Fact]
        public void BuildingWithLiftsButNoAccessibleLiftFails()
        {
            // The finding is keyed by id 10, the building rather than a lift, because the fault is
            // a missing accessible lift.
            var findings = Civil.Expect("GB 50763-2012-8.1.4", (10, "fail"));
            Assert.Contains("未设置无障碍电梯", findings["10"].Text);
        }
    }

    /// <summary>GB 51251-2017 (smoke control).</summary>
    public class SmokeControlTests
    {
        [Fact]
        public void FrontRoomWithoutAPressurizationOutletOnItsShaftWallFails()
        {
            // Each clause has its own verdict words, so the expected verdict strings change from
            // test to test.
            Civil.Expect("GB 51251-2017-3.1.2", (213, "fail"));
        }

        [Fact]
        public void StaircaseWithoutATopWindowFailsAndTheOtherPasses()
        {
            // Staircases 302 and 1301 pass and 312 does not, which shows this clause reports
            // passing elements as well as failing ones.
            var findings = Civil.Expect("GB 51251-2017-3.2.1", (302, "Passed"), (312, "NotPassed"), (1301, "Passed"));
            Assert.Contains("间隔为0层", findings["1301"].Text);
        }

        [Fact]
        public void PressurizationSystemSpanningMoreThan100mFails()
        {
            var findings = Civil.Expect("GB 51251-2017-3.3.1", (1200, "Passed"), (1201, "NotPassed"));
            // The text reports each system's height in metres: 8m for the passing system and 120m
            // for the failing one.
            Assert.Contains("其高度为8m", findings["1200"].Text);
            Assert.Contains("其高度为120m", findings["1201"].Text);
        }

        [Fact]
        public void PressurizationFanMustBeAxialOrLowOrMediumPressureCentrifugal()
        {
            // This clause writes its verdicts as Chinese text rather than as enum names.
            Civil.Expect("GB 51251-2017-3.3.5", (1261, "符合规范"), (1262, "不符合规范"));
        }

        [Fact]
        public void PressurizationDuctsBelowTheirFireResistanceFailByWhereTheyRun()
        {
            // 1121 stands alone in its shaft and 1123 runs above a ceiling with 0.56 h: both pass
            var findings = Civil.Expect("GB 51251-2017-3.3.8", (1122, "fail"), (1124, "fail"), (1125, "fail"));
            Assert.Contains("未设置在管道井内", findings["1122"].Text);
            Assert.Contains("低于规范规定的0.50h", findings["1124"].Text);
            Assert.Contains("未设置在吊顶内", findings["1125"].Text);
        }

        [Fact]
        public void PressurizationShaftWallAndInspectionDoorBelowTheirLevelsFail()
        {
            var findings = Civil.Expect("GB 51251-2017-3.3.9", (1302, "fail"), (1071, "fail"));
            Assert.Contains("耐火极限为0.5h", findings["1302"].Text);
        }

        [Fact]
        public void LouvreInAPressurizedRoomFails()
        {
            // the showroom's louvre 1092 lies under the pressurization ducts of 3.3.8
            Civil.Expect("GB 51251-2017-3.3.10", (1091, "fail"), (1092, "fail"));
        }

        [Fact]
        public void SmokeAreaAcrossTwoFireAreasAndWithoutDividingWallsFails()
        {
            // Both findings are for smoke area 204, so the ordered list of ids is checked instead
            // of a dictionary.
            var findings = ClauseRun.Findings(ClauseRun.Inspect("civil-smoke-electric.json", "GB 51251-2017-4.2.1"));
            Assert.Equal(new[] { "204", "204" }, findings.Select(f => f.Finding.Id));
            // findings[0] must name both fire areas, so this also relies on the order in which the
            // clause reports its two faults.
            Assert.Contains("跨越防火分区1,防火分区2", findings[0].Finding.Description);
        }

        [Fact]
        public void SmokeExhaustFanOutsideADedicatedRoomFails()
        {
            Civil.Expect("GB 51251-2017-4.4.5", (1211, "PASS"), (1212, "UNPASS"));
        }

        [Fact]
        public void SmokeDuctCrossingAFireCompartmentWithoutADamperFails()
        {
            Civil.Expect("GB 51251-2017-4.4.10", (1221, "fail"));
        }

        [Fact]
        public void SmokeBranchReachingItsStoreysFanThroughTwoFittingsNeedsNoDamper()
        {
            // The callback edits the model JSON before it is parsed, and the returned model goes
            // to the Inspect overload that takes a model.
            var model = ClauseRun.Load("civil-smoke-electric.json", AddFansRiserAndBranch);
            var findings = ClauseRun.Findings(ClauseRun.Inspect(model, "GB 51251-2017-4.4.10"));
            // Only damper-less duct 1221 from the base model is reported. Branch 1244, which
            // reaches the fans through tee 1251 and elbow 1252, is not.
            Assert.Equal(new[] { "1221" }, findings.Select(f => f.Finding.Id));
        }

        [Fact]
        public void SmokeFanWithoutADuctDoesNotStopTheBranchCheck()
        {
            // fan 1213 on 1F has no duct; listed first, it is tried before fans 1211 and 1212
            var model = ClauseRun.Load("civil-smoke-electric.json", j =>
            {
                // The base edits are applied first, then Insert(0) puts fan 1213 at the head of
                // the Ventilator array.
                AddFansRiserAndBranch(j);
                ((JArray)j["Ventilator"]).Insert(0, JObject.Parse("{ Id: 1213, Name: '排烟风机3', StoreyId: 1, StrLocation: '(35000,3000,500)', MepSystemId: 1210 }"));
            });
            var findings = ClauseRun.Findings(ClauseRun.Inspect(model, "GB 51251-2017-4.4.10"));
            Assert.Equal(new[] { "1221" }, findings.Select(f => f.Finding.Id));
        }

        /// <summary>
        /// The two damper positions give a damper near the junction and one far from it. Only the
        /// far one adds branch 1244 to the findings.
        /// </summary>
        [Theory]
        [InlineData(3200, new[] { "1221" })]
        [InlineData(11800, new[] { "1244", "1221" })]
        public void SmokeBranchDamperMustLieNearTheRiserJunction(int damperY, string[] expected)
        {
            // 2F has no smoke fans: riser 1243 meets the 9 m branch 1244 at (29500,3000) through
            // elbow 1252, and damper 1245 on the branch lies 200 mm or 8800 mm from there
            var model = ClauseRun.Load("civil-smoke-electric.json", j =>
            {
                // These storey 2 ducts are appended with Add, unlike AddFansRiserAndBranch, which
                // inserts its ducts at the front.
                foreach (var duct in JArray.Parse(@"[
                    { Id: 1243, Name: '排烟竖管', StoreyId: 2, StrLocation: '(29500,3000,4500),(29500,3000,7500)' },
                    { Id: 1244, Name: '排烟支管', StoreyId: 2, StrLocation: '(29500,3000,7500),(29500,12000,7500)', FromId: 1245 }]"))
                {
                    // The system type and id are set on each duct so that they join smoke exhaust
                    // system 1210, the same system as the fans in the file.
                    duct["MepSystemType"] = "MechanismSmokeExhaustSystem";
                    duct["MepSystemId"] = 1210;
                    ((JArray)j["AirDuct"]).Add(duct);
                }
                // This assignment replaces any fittings the model file had with the single elbow.
                j["DuctFitting"] = JArray.Parse("[{ Id: 1252, StoreyId: 2, MepSystemType: 'MechanismSmokeExhaustSystem', ConnectedIds: [1243, 1244] }]");
                ((JArray)j["Damper"]).Add(JObject.Parse($"{{ Id: 1245, Name: '排烟防火阀2', StoreyId: 2, StrLocation: '(29500,{damperY},7500)', DamperType: 'FireDamper' }}"));
            });
            var findings = ClauseRun.Findings(ClauseRun.Inspect(model, "GB 51251-2017-4.4.10"));
            // The expected order matters: when the damper is at y 11800, 11800 − 3000 = 8800 mm
            // from the junction, and branch 1244 is listed before 1221.
            Assert.Equal(expected, findings.Select(f => f.Finding.Id));
        }

        /// <summary>
        /// 1F: fans 1211 and 1212 blow into ducts 1241 and 1242, which tee 1251 joins to riser 1243;
        /// elbow 1252 turns the riser into branch 1244, which has no damper; listed first, as the
        /// clause takes the fans of the first smoke duct's system.
        /// </summary>
        private static void AddFansRiserAndBranch(JObject j)
        {
            // Because each duct is inserted at index 0, the block ends up reversed at the head of
            // AirDuct: 1244, 1243, 1242, 1241.
            foreach (var duct in JArray.Parse(@"[
                { Id: 1241, Name: '排烟风机出风管1', StoreyId: 1, StrLocation: '(27000,3000,500),(29500,3000,500)', FromId: 1211 },
                { Id: 1242, Name: '排烟风机出风管2', StoreyId: 1, StrLocation: '(32000,3000,500),(29500,3000,500)', FromId: 1212 },
                { Id: 1243, Name: '排烟竖管', StoreyId: 1, StrLocation: '(29500,3000,500),(29500,3000,3500)' },
                { Id: 1244, Name: '排烟支管', StoreyId: 1, StrLocation: '(29500,3000,3500),(29500,12000,3500)' }]"))
            {
                // Every added duct is put in system 1210, so the clause finds fans 1211 and 1212
                // through the first smoke duct.
                duct["MepSystemType"] = "MechanismSmokeExhaustSystem";
                duct["MepSystemId"] = 1210;
                ((JArray)j["AirDuct"]).Insert(0, duct);
            }
            // This assignment replaces, rather than adds to, the file's DuctFitting array. The tee
            // joins three ducts and the elbow joins two.
            j["DuctFitting"] = JArray.Parse(@"[
                { Id: 1251, StoreyId: 1, MepSystemType: 'MechanismSmokeExhaustSystem', ConnectedIds: [1241, 1242, 1243] },
                { Id: 1252, StoreyId: 1, MepSystemType: 'MechanismSmokeExhaustSystem', ConnectedIds: [1243, 1244] }]");
        }

        [Fact]
        public void SmokeDuctShaftWallBelow1hFailsAndItsClassBDoorPasses()
        {
            var findings = Civil.Expect("GB 51251-2017-4.4.11", (1308, "fail"));
            Assert.Contains("耐火极限为0.75h", findings["1308"].Text);
        }

        [Fact]
        public void LargeRoomWithSmokeExhaustButNoMakeUpAirFails()
        {
            // 112 has make-up air; 113 is under 500 m²
            Civil.Expect("GB 51251-2017-4.5.1", (109, "fail"));
        }

        [Fact]
        public void UndergroundRoomUnder500m2WithSmokeExhaustButNoMakeUpAirFails()
        {
            // storey 1 as a basement: only above-ground rooms under 500 m² are exempt, so 113 fails too
            var model = ClauseRun.Load("civil-smoke-electric.json", m => m["Storey"].First(s => (long)s["Id"] == 1)["StoreyNo"] = -1);
            var findings = ClauseRun.Findings(ClauseRun.Inspect(model, "GB 51251-2017-4.5.1"));
            // The ids are sorted as strings before the comparison, so the clause's reporting order
            // is not tested.
            Assert.Equal(new[] { "109", "113" }, findings.Select(f => f.Finding.Id).OrderBy(id => id));
        }
    }

    /// <summary>GB 51348-2019 (electrical) and GB 50054-2011 (low-voltage distribution).</summary>
    public class ElectricalTests
    {
        [Fact]
        public void OnlyDryGasOrNonFlammableTransformersPass()
        {
            Civil.Expect("GB 51348-2019-4.3.5", (1011, "Satisfy"), (1012, "NotSatisfy"));
        }

        [Fact]
        public void HorizontalCableTrayLowerThan22mFails()
        {
            // Tray 1025 also appears in the 8.5.12 test, where it fails for crossing a wall even
            // though it passes the height check here.
            var findings = Civil.Expect("GB 51348-2019-8.5.3", (1021, "ADOPT"), (1022, "DEFECT"), (1025, "ADOPT"));
            Assert.Contains("高度为1.8m", findings["1022"].Text);
        }

        [Fact]
        public void CableTraysCrossingAWallOrASlabFail()
        {
            var findings = Civil.Expect("GB 51348-2019-8.5.12", (1025, "fail"), (1026, "fail"));
            Assert.Contains("穿过墙体", findings["1025"].Text);
            Assert.Contains("穿过楼板", findings["1026"].Text);
        }

        [Fact]
        public void BusbarTrunkingLowerThan22mFails()
        {
            var findings = Civil.Expect("GB 51348-2019-8.10.2", (1023, "Satisfy"), (1024, "NotSatisfy"));
            Assert.Contains("高度为2.5m", findings["1023"].Text);
        }

        [Fact]
        public void ShaftWithoutWallLightAndThreePinSocketFails()
        {
            var findings = Civil.Expect("GB 51348-2019-8.11.11", (102, "fail"));
            Assert.Contains("电气照明，单相三孔电源插座", findings["102"].Text);
        }

        [Fact]
        public void ShaftCrossedByAWaterPipeIsFlagged()
        {
            // src marks a shaft holding foreign pipes Right and a clear shaft Wrong
            var findings = Civil.Expect("GB 51348-2019-8.11.13", (102, "Right"), (103, "Wrong"));
            // The description names the shaft and says that an unrelated pipe passes through it.
            Assert.Contains("电井1内有与其无关的管道通过", findings["102"].Text);
        }

        [Fact]
        public void ElectricalShaftCrossedByAWaterPipeIsFlagged()
        {
            Civil.Expect("GB 50054-2011-7.7.9", (102, "Right"), (103, "Wrong"));
        }

        [Fact]
        public void PipeInFrontOfADistributionBoxCloserThan08mFails()
        {
            var findings = Civil.Expect("GB 50054-2011-7.7.8", (1251, "fail"));
            // The text gives the 0.5m gap and names the water riser in front of the box.
            Assert.Contains("前0.5m设置有障碍物给水立管1", findings["1251"].Text);
        }
    }

    /// <summary>GB 50370-2005 (gas fire suppression).</summary>
    public class GasSuppressionTests
    {
        [Fact]
        public void HeptafluoropropaneDischargeLimitIs8sInAComputerRoomAnd10sElsewhere()
        {
            var findings = Civil.Expect("GB 50370-2005-3.3.7", (1051, "fail"));
            // Room 1051's discharge time of 9 s is over the 8 s limit, which is the limit the test
            // name gives for a computer room.
            Assert.Contains("9s，大于8s", findings["1051"].Text);
        }

        [Fact]
        public void AerosolDischargeTimeAndVentTemperatureLimitsDependOnTheRoom()
        {
            var findings = Civil.Expect("GB 50370-2005-3.5.5", (1061, "fail"), (1062, "fail"));
            Assert.Contains("160℃，大于150℃", findings["1061"].Text);
            // Room 1062's text contains no ℃, so its failure is not reported as a vent
            // temperature.
            Assert.DoesNotContain("℃", findings["1062"].Text);
        }
    }

    /// <summary>src's helpers that the clauses above rest on, on the civil model.</summary>
    public class CivilHelpersTests
    {
        [Fact]
        public void EnclosedStaircasesAreStackedByPlanFromTheLowestStorey()
        {
            // The returned model is discarded. The call is made before the StaircaseUtils queries,
            // which take no model argument.
            ClauseRun.Load("civil-smoke-electric.json");
            var stacks = StaircaseUtils.GetStaircasesConnectingList(StaircaseUtils.GetEnclosedStaircase());
            // Each stack is joined by id in its own order, and only the list of stacks is sorted,
            // so the lower staircase must come first within each stack.
            Assert.Equal(new[] { "301,302", "311,312" }, stacks.Select(s => string.Join(",", s.Select(x => x.Id))).OrderBy(s => s));
        }
    }
}
