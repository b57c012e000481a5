using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FENBEVO.IDBAlgorithm.Tests
{
    /// <summary>The clauses of GB 50116-2013 (fire alarm systems) on example/models/gb50116.json.</summary>
    public class GB50116Tests
    {
        /// <summary>The findings on gb50116.json, or on the variant <paramref name="edit"/> makes of it.</summary>
        private static List<(string Case, Component Finding)> Findings(string clause, System.Action<JObject> edit = null)
        {
            var model = ClauseRun.Load("gb50116.json", edit);
            return ClauseRun.Findings(ClauseRun.Inspect(model, "GB 50116-2013-" + clause));
        }

        /// <summary>Each finding as "id:verdict", in the order the clause reports them.</summary>
        private static string Verdicts(string clause, string caseText = null)
        {
            return string.Join(" ", Findings(clause)
                .Where(f => caseText == null || f.Case.Contains(caseText))
                .Select(f => f.Finding.Id + ":" + (f.Finding.Result?.ToString() ?? "fail")));
        }

        private static string Text(string clause, long id, string caseText = null)
        {
            return Findings(clause).First(f => f.Finding.Id == id.ToString() && (caseText == null || f.Case.Contains(caseText))).Finding.Description;
        }

        [Fact]
        public void FireControlRoomMissingEquipmentIsListedInTheClausesOrder()
        {
            Assert.Equal("201:fail", Verdicts("3.4.2"));
            Assert.Equal("Sub fire control room内未设置消防联动控制器，消防控制室图形显示装置，消防专用电话总机，消防应急广播控制装置，消防应急照明和疏散指示系统控制装置，消防电源监控器", Text("3.4.2", 201));
        }

        [Fact]
        public void FireControlRoomNeedsAnExternalLine()
        {
            Assert.Equal("101:Yes 201:No", Verdicts("3.4.3"));
        }

        [Fact]
        public void DuctsThroughTheFireControlRoomWallNeedADamperWithin1m()
        {
            // the fresh air duct has its damper 0.4 m from the wall, the exhaust duct none; no duct enters the 2F room
            Assert.Equal("4132:fail", Verdicts("3.4.5"));
        }

        [Fact]
        public void AFireControlRoomWithNoDuctNearItsStoreyDoesNotEndTheDamperCheck()
        {
            // without the 2F duct the 2F room is skipped, and the 1F room's finding stays
            var findings = Findings("3.4.5", j => j["AirDuct"].First(d => (long)d["Id"] == 4135).Remove());
            Assert.Equal("4132", Assert.Single(findings).Finding.Id);
        }

        [Fact]
        public void PipesCrossingTheFireControlRoomAreFound()
        {
            Assert.Equal("101:Right 201:Wrong", Verdicts("3.4.6"));
            Assert.Contains("4134", Findings("3.4.6")[0].Finding.RelatedComponents.Select(c => c.Id));
        }

        [Fact]
        public void FireControlRoomBesideADistributionRoomFails()
        {
            Assert.Equal("101:Issue 201:Pass", Verdicts("3.4.7"));
        }

        [Fact]
        public void FireControlRoomTelephones()
        {
            Assert.Equal("101:合格 201:不合格", Verdicts("6.7.2"));
            // the fire duty room is checked for the direct alarm line as well
            Assert.Equal("101:合格 201:不合格 202:合格", Verdicts("6.7.5"));
        }

        [Fact]
        public void TelephoneJacksOnWallsAreMeasuredAtTheirMiddle()
        {
            Assert.Equal("4101:合格 4102:不合格", Verdicts("6.7.4"));
            Assert.Contains("1m", Text("6.7.4", 4102));
        }

        [Fact]
        public void AModuleWhoseBoxMeetsADistributionCabinetFails()
        {
            Assert.Equal("4042:不合格 4043:合格", Verdicts("6.8.2"));
        }

        [Fact]
        public void HouseholdControllersInEverySuiteAndAtTheirHeight()
        {
            Assert.Equal("301:合格 302:不合格", Verdicts("7.4.1", "每户"));
            Assert.Equal("4121:合格 4122:不合格", Verdicts("7.4.1", "壁挂"));
            Assert.Contains("1.8m", Text("7.4.1", 4122, "壁挂"));
        }

        [Fact]
        public void GasExtinguishingPanelsMustGive24VoltsDirectCurrent()
        {
            Assert.Equal("4032:fail", Verdicts("4.1.2"));
        }

        [Fact]
        public void EveryRoomOfTheCoreTubeIsCoveredByItsDetectorsCircles()
        {
            // room A's one detector covers it (radius 6.7 m); room B's sits in a corner; room C has none
            Assert.Equal("413:fail", Verdicts("6.2.2", "至少设置"));
            Assert.Equal("412:fail", Verdicts("6.2.2", "完全覆盖"));
        }

        [Fact]
        public void IonisationSmokeDetectorsCoverAsMuchAsOpticalOnes()
        {
            // room A's detector made an ionisation smoke detector still covers it (radius 6.7 m)
            var findings = Findings("6.2.2", j => j["FireSensor"].First(f => (long)f["Id"] == 4181)["SensorDetectionType"] = "SmokeIonic");
            Assert.Equal(new[] { "412" }, findings.Where(f => f.Case.Contains("完全覆盖")).Select(f => f.Finding.Id));
        }

        [Fact]
        public void CorridorDetectorsSpacingAndCentring()
        {
            Assert.Equal("4172:fail", Verdicts("6.2.4", "间距"));
            Assert.Contains("11.002m", Text("6.2.4", 4172));
            Assert.Equal("4173:fail", Verdicts("6.2.4", "居中"));
        }

        [Fact]
        public void DetectorsOnSlopedCeilingsTiltAtMost45Degrees()
        {
            Assert.Equal("4152:fail", Verdicts("6.2.11"));
            Assert.Contains("50°", Text("6.2.11", 4152));
        }

        [Fact]
        public void ACeilingFaceWithItsTwoUpperCornersLevelGivesItsFullTilt()
        {
            // the 50° ceiling turned round: its lower face now has two corners at the top, one at the bottom
            var findings = Findings("6.2.11", j =>
            {
                var mesh = j["Geometry"].First(g => (long)g["Id"] == 900090);
                mesh["Vertices"] = "[6000.0, 9000.0, 6287.630388891315, 6000.0, 13000.0, 6287.630388891315, 7500.0, 11000.0, 4500.0, 6000.0, 9000.0, 6387.630388891315, 6000.0, 13000.0, 6387.630388891315, 7500.0, 11000.0, 4600.0]";
                mesh["Normals"] = ((string)mesh["Normals"]).Replace("[0.766044443, 0.0, -0.64278761, -0.766044443, -0.0, 0.64278761,", "[-0.766044443, 0.0, -0.64278761, 0.766044443, -0.0, 0.64278761,");
            });
            Assert.Contains("50°", Assert.Single(findings, f => f.Finding.Id == "4152").Finding.Description);
        }

        [Fact]
        public void ALiftShaftWithoutADetectorUnderTheMachineRoomIsReported()
        {
            Assert.Equal("502:fail", Verdicts("6.2.12"));
        }

        [Fact]
        public void AMachineRoomWithNoSlabNearItsFloorDoesNotEndTheShaftCheck()
        {
            // a roof machine room, listed first, 3.3 m above the 6F slab is skipped; the 6F one is still checked
            var findings = Findings("6.2.12", j =>
            {
                var roofRoom = j["Space"].First(s => (long)s["Id"] == 601).DeepClone();
                roofRoom["Id"] = 701;
                roofRoom["BoundaryLoops"] = ((string)roofRoom["BoundaryLoops"]).Replace("16500", "19800");
                ((JArray)j["Space"]).AddFirst(roofRoom);
            });
            Assert.Equal("502", Assert.Single(findings).Finding.Id);
        }

        [Fact]
        public void PointDetectorsKeepTheirDistanceToWallsObstaclesAndSupplyOutlets()
        {
            // 4181 and 4182, the point smoke detectors of 6.2.2, are point detectors too
            Assert.Equal("4141:Correct 4142:Error 4144:Correct 4151:Correct 4152:Correct 4181:Correct 4182:Correct", Verdicts("6.2.5"));
            Assert.Contains("0.3m", Text("6.2.5", 4142));
            // the ceiling light 0.3 m from detector A is an obstacle too
            Assert.Equal("4141:Error 4142:Error 4144:Correct 4151:Correct 4152:Correct 4181:Correct 4182:Correct", Verdicts("6.2.6"));
            Assert.Equal("4141:Correct 4142:Correct 4144:Error 4151:Correct 4152:Correct 4181:Correct 4182:Correct", Verdicts("6.2.8"));
            Assert.Contains("1m", Text("6.2.8", 4144));
        }

        [Fact]
        public void EveryCompartmentNeedsAManualAlarmButton()
        {
            Assert.Equal("291:fail", Verdicts("6.3.1"));
        }

        [Fact]
        public void WallMountedDevicesAreMeasuredFromTheFloorSlab()
        {
            // the button on a post (4063) is not wall-mounted and not measured
            Assert.Equal("4061:Qualified 4062:Unqualified", Verdicts("6.3.2"));
            Assert.Contains("1.65m", Text("6.3.2", 4062));
            Assert.Equal("4071:Qualified 4072:Unqualified", Verdicts("6.4.2"));
            Assert.Contains("1.7m", Text("6.4.2", 4072));
            // alarms and speakers are measured at their bottom edge
            Assert.Equal("4081:Qualified 4082:UnQualified", Verdicts("6.5.3"));
            Assert.Contains("2m", Text("6.5.3", 4082));
            Assert.Equal("4091:Qualified 4092:UnQualified 4093:Qualified", Verdicts("6.6.2"));
        }

        [Fact]
        public void AlarmAndExitSignOnTheSameFaceOfAWallAreReported()
        {
            // alarm A and the lobby's exit sign hang on opposite faces of one wall
            Assert.Equal("4082:fail", Verdicts("6.5.1"));
        }

        [Fact]
        public void SpeakersPowerAndReach()
        {
            // the speakers of 7.6.2 (4051-4053) are broadcast speakers too
            Assert.Equal("4051:Qualified 4052:Qualified 4053:Qualified 4091:Qualified 4092:UnQualified 4093:Qualified", Verdicts("6.6.1", "3W"));
            Assert.Equal("105:Qualified 204:UnQualified", Verdicts("6.6.1", "12.5m"));
            Assert.Contains("15.93m", Text("6.6.1", 204, "12.5m"));
            // the 2F compartment's two speakers reach all of it
            Assert.DoesNotContain(Findings("6.6.1"), f => f.Case.Contains("25m"));
        }

        [Fact]
        public void FireDoorMonitorOutsideTheFireControlRoomFails()
        {
            Assert.Equal("4014:fail", Verdicts("6.11.1"));
        }

        [Fact]
        public void DoorCloseSwitchesBesideTheFireDoor()
        {
            // the corridor's switch is near the fire control room's door but on its outer side
            Assert.Equal("4111:Right 4112:Right 4113:Wrong", Verdicts("6.11.2", "内侧"));
            Assert.Equal("4111:Right 4112:Wrong 4113:Right", Verdicts("6.11.2", "0.5m"));
            Assert.Contains("0.9m", Text("6.11.2", 4112, "0.5m"));
            Assert.Equal("4111:Right 4112:Wrong 4113:Right", Verdicts("6.11.2", "0.9m～1.3m"));
        }

        [Fact]
        public void ASpeakerStoreyMayNotBeMoreThanThreeStoreysBelowTheNext()
        {
            Assert.Equal("2:fail", Verdicts("7.6.2"));
            Assert.Contains("6F", Text("7.6.2", 2));
        }

        [Fact]
        public void TheLowestSpeakerStoreyIsComparedWithTheNextSpeakerStoreyUp()
        {
            // speakers on 1F and 6F only
            var finding = Assert.Single(Findings("7.6.2", j => j["Broadcast"].Where(b => (long)b["StoreyId"] == 2).ToList().ForEach(b => b.Remove()))).Finding;
            Assert.Equal("1", finding.Id);
            Assert.Contains("上方最近的扬声器楼层为6F", finding.Description);
        }

        [Fact]
        public void GasControllersWithoutAControlRoomStandInAStaffedPlace()
        {
            Assert.Equal("4034:fail", Verdicts("8.3.1"));
        }
    }
}
