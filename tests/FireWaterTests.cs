/*
 * Runs fire water, sprinkler, emergency lighting, stair sign and pump room clauses on
 * firewater.json and checks their findings as "id: result: description" strings. Some tests first
 * edit the parsed JSON to build a variant model. Run loads a fresh copy of the file, applies any
 * edit, makes that model the current one, inspects one clause and flattens the findings in report
 * order. Only then picks the one finding of a component id. TurnInPlan rotates every coordinate
 * string so a clause can be rerun on a turned model. FireWaterHelperTests calls the pipe network
 * and suite helpers directly after the same load.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FENBEVO.IDBAlgorithm.Tests
{
    /// <summary>Fire water supply, sprinkler, emergency lighting and garage clauses on example/models/firewater.json.</summary>
    public class FireWaterTests
    {
        /// <summary>
        /// File name only; ClauseRun.Load finds it under example/models of the first parent folder
        /// holding IDBAlgorithm.sln.
        /// </summary>
        private const string Model = "firewater.json";

        /// <summary>The findings of the clause (on the variant <paramref name="edit"/> makes, if given) as "id: result: description", in report order.</summary>
        private static string[] Run(string clause, System.Action<JObject> edit = null)
        {
            // The file is read and parsed anew on each call, so an edit made by one test never
            // reaches another.
            var result = ClauseRun.Inspect(ClauseRun.Load(Model, edit), clause);
            // Inspect returns null when the clause had nothing to check, so a clause that skipped
            // the model fails here instead of yielding an empty array.
            Assert.NotNull(result);
            // The case description is dropped; result words differ per clause (pass/notpass,
            // Yes/No, OK/NG, Ok/Ng, Right/Wrong), so tests match them literally.
            return ClauseRun.Findings(result).Select(f => $"{f.Finding.Id}: {f.Finding.Result}: {f.Finding.Description}").ToArray();
        }

        /// <summary>
        /// Returns the single finding of one component and fails the test if there is none or more
        /// than one.
        /// </summary>
        private static string Only(string[] findings, string id)
        {
            // The ": " suffix keeps a shorter id from matching a longer one, e.g. "141" does not
            // match "1411: Issue: ...".
            return Assert.Single(findings, f => f.StartsWith(id + ": "));
        }

        [Fact]
        public void PoolVolumeAgainstTheWaterNeededInTheFireDuration()
        {
            var findings = Run("GB 50974-2014-3.6.1");
            Assert.Contains("实际值为90m³，理论值为126m³", Assert.Single(findings));
            // The clause reports the shortfall under component 302 and nothing else.
            Assert.StartsWith("302: ", findings[0]);
        }

        [Fact]
        public void PoolRefillTimeAndInletDiameters()
        {
            var findings = Run("GB 50974-2014-4.3.3");
            Assert.Contains("补水时间为100h", Only(findings, "301"));
            Assert.Contains("实际值为80mm，小于100mm", Only(findings, "601"));
            Assert.Contains("计算值为101.6mm，实际值为100mm，小于计算值", Only(findings, "603"));
            // No finding for inlet 604 means the clause passed it.
            Assert.DoesNotContain(findings, f => f.StartsWith("604: "));
        }

        [Fact]
        public void PoolVolumeAtLeast100WhenTheWaterServesMoreThanHydrants()
        {
            var findings = Run("GB 50974-2014-4.3.4");
            Assert.Contains("有效容积实际值为90m³，小于100m³", Only(findings, "302"));
            Assert.Single(findings);
        }

        [Fact]
        public void PoolVentAndOverflowPipes()
        {
            var findings = Run("GB 50974-2014-4.3.10");
            Assert.Contains("溢流水管未采取", Only(findings, "612"));
            Assert.Contains("未设置通气管", Only(findings, "302"));
            Assert.Equal(2, findings.Length);
        }

        [Fact]
        public void HighTankVolumeOfASecondClassHighRisePublicBuilding()
        {
            var findings = Run("GB 50974-2014-5.2.1");
            Assert.Contains("二类高层公共建筑", Only(findings, "901"));
            Assert.StartsWith("901: pass: ", Only(findings, "901"));
            Assert.Contains("有效容积为12m3", Only(findings, "902"));
            Assert.StartsWith("902: notpass: ", Only(findings, "902"));
        }

        [Fact]
        public void JockeyPumpValves()
        {
            var findings = Run("GB 50974-2014-5.3.5");
            Assert.Contains("吸水管未设置明杆闸阀", Only(findings, "634"));
            Assert.Contains("出水管未设置明杆闸阀", Only(findings, "635"));
            Assert.Equal(2, findings.Length);
        }

        [Fact]
        public void HydrantSystemsNeedPumpAdapters()
        {
            var findings = Run("GB 50974-2014-5.4.1");
            Assert.StartsWith("802: Yes: ", Only(findings, "802"));
            Assert.StartsWith("803: No: ", Only(findings, "803"));
        }

        [Fact]
        public void DrainageOfTheBasementAndTheFireLiftPits()
        {
            var findings = Run("GB 50974-2014-9.2.1");
            Assert.Contains("缺少排水沟", Only(findings, "321"));
            // The finding for 321 names the missing drain but not a missing sump.
            Assert.DoesNotContain("集水井", Only(findings, "321"));
            Assert.Contains("缺少集水井 缺少排水泵", Only(findings, "362"));
            Assert.Equal(2, findings.Length);
        }

        [Fact]
        public void FireLiftPitSumpAndPump()
        {
            var findings = Run("GB 50974-2014-9.2.3");
            Assert.Contains("容量为1.5m³", Only(findings, "1411"));
            Assert.StartsWith("1411: Issue: ", Only(findings, "1411"));
            Assert.StartsWith("1412: Pass: ", Only(findings, "1412"));
        }

        [Fact]
        public void EachFireLiftHasItsOwnPitBottom()
        {
            // a sump in the pit of fire lift 2, which starts on 1F beside the shaft of fire lift 1
            var findings = Run("GB 50974-2014-9.2.3", j =>
            {
                // The clone keeps every other property of sump 1411; the new Id and Guid keep it a
                // distinct element.
                var well = (JObject)j["CollectingWell"].First(w => (long)w["Id"] == 1411).DeepClone();
                well["Id"] = 1413;
                well["Guid"] = "collectingwell-1413";
                // StoreyId 2 is the storey named 1F in this model; B1 is 1 and 2F is 3.
                well["StoreyId"] = 2;
                well["StoreyName"] = "1F";
                well["StrLocation"] = "(37000,23000,0)";
                ((JArray)j["CollectingWell"]).Add(well);
            });
            // The added sump gets its own finding, so it is judged against the pit it sits in and
            // not merged with sump 1411.
            Assert.StartsWith("1413: Issue: ", Only(findings, "1413"));
        }

        [Fact]
        public void FireLiftLobbiesNeedAHydrant()
        {
            var findings = Run("GB 50974-2014-7.4.5");
            Assert.Contains("2层消防电梯前室未布置消火栓", Only(findings, "343"));
            Assert.Single(findings);
        }

        [Fact]
        public void TestHydrantsOnTheRoofNeedAPressureGauge()
        {
            var findings = Run("GB 50974-2014-7.4.9");
            Assert.Contains("试验消火栓未设置压力表", Only(findings, "1504"));
            Assert.Single(findings);
        }

        [Fact]
        public void PumpCabinetProtectionClass()
        {
            var findings = Run("GB 50974-2014-11.0.9");
            Assert.Contains("IP20，低于规范要求的IP30", Only(findings, "1001"));
            Assert.StartsWith("1002: 合规: ", Only(findings, "1002"));
        }

        [Fact]
        public void IndoorPoolFireDurations()
        {
            var findings = Run("GB 50067-2014-7.1.16");
            Assert.Contains("泡沫灭火系统火灾延续时间为1 h,未按0.5h计算", Assert.Single(findings));
        }

        [Fact]
        public void HighTankOutletCheckValveAndDiameter()
        {
            var findings = Run("GB 50084-2017-10.3.4");
            Assert.StartsWith("901: Ok: ", Only(findings, "901"));
            Assert.StartsWith("902: Ng: ", Only(findings, "902"));
            Assert.Contains("设置在了报警阀入口之前", Only(findings, "1311"));
            Assert.Contains("管径为80mm，小于", Only(findings, "622"));
        }

        [Fact]
        public void RoomsWorkingInAFireNeedAllThreeKindsOfLighting()
        {
            var findings = Run("GB 51309-2018-3.8.1");
            // Compared whole: the room name is followed by the two missing kinds of lighting,
            // joined by the separators the clause uses.
            Assert.Equal("304: NG: Fire control room没有设置疏散照明灯；疏散指示标志；不满足要求", Only(findings, "304"));
            Assert.StartsWith("303: OK: ", Only(findings, "303"));
        }
        [Fact]
        public void FirePumpSuctionAndDischargeValves()
        {
            var findings = Run("GB 50974-2014-5.1.13");
            Assert.Contains("吸水管上的蝶阀未设置自锁装置", Only(findings, "1321"));
            Assert.Contains("出水管上未设明杆闸阀或带自锁装置的蝶阀", Only(findings, "642"));
            // No finding may mention a missing check valve.
            Assert.DoesNotContain(findings, f => f.Contains("未设止回阀"));
        }

        [Fact]
        public void HydrantSpacingAlongTheWalkingPath()
        {
            var findings = Run("GB 50974-2014-7.4.10");
            Assert.StartsWith("1503: Pass: ", Only(findings, "1503"));
            Assert.Contains("距最近消火栓的距离为35, 大于30m", Only(findings, "1505"));
            Assert.StartsWith("1505: NotPass: ", Only(findings, "1505"));
        }

        [Fact]
        public void EveryPartOfARoomReachedByTwoJets()
        {
            var findings = Run("GB 50974-2014-7.4.6");
            // 1F has one hydrant, so its fire lift (332) and lobby (342) are reached by one jet at most;
            // no hydrant path reaches the rooms without doors (305, 362, 363, 372, 374)
            Assert.All(findings, f => Assert.Matches("^(37[1-4]|305|332|342|36[23]): ", f));
            // Room 371 may have several findings, so Contains is used and not Only.
            Assert.Contains(findings, f => f.StartsWith("371: ") && f.Contains("仅有1支消防水枪的1股充实水柱能够到达"));
            Assert.Contains("仅有0支消防水枪的0股充实水柱能够到达", Only(findings, "373"));
            // The finding lists the distances to the hydrants it measured.
            Assert.Contains("距离分别为29.83m，31.8m", Only(findings, "373"));
        }

        [Fact]
        public void WithOneHydrantOnTheStoreyNoPointIsReachedByTwoJets()
        {
            // only hydrant 1503 is left on 2F
            var findings = Run("GB 50974-2014-7.4.6", j => j["Hydrant"].Where(h => (long)h["Id"] == 1504 || (long)h["Id"] == 1505).ToList().ForEach(h => h.Remove()));
            // With hydrant 1503 left alone, the near rooms are reached by one jet and the far ones
            // by none.
            Assert.Contains(findings, f => f.Contains("仅有1支消防水枪的1股充实水柱能够到达") && f.Contains("最近的消火栓距离为10.05m"));
            Assert.Contains(findings, f => f.Contains("仅有0支消防水枪的0股充实水柱能够到达") && f.Contains("最近的消火栓距离为50.01m"));
        }

        [Fact]
        public void APointReachedByNoHydrantIsReported()
        {
            // a closed store room without doors on 2F, which has three hydrants
            var findings = Run("GB 50974-2014-7.4.6", j =>
            {
                // The clone of room 343 keeps its other properties and gets a new Id and name.
                var store = (JObject)j["Space"].First(s => (long)s["Id"] == 343).DeepClone();
                store["Id"] = 344;
                store["Name"] = "Store";
                // Every occurrence of the two coordinate texts is replaced, which shifts the
                // outline; the result stays a closed room with no door.
                store["BoundaryLoops"] = ((string)store["BoundaryLoops"]).Replace("30000", "40000").Replace("33000", "43000");
                // Removed so the clone does not point at 343's geometry record.
                store.Remove("GeometryId");
                ((JArray)j["Space"]).Add(store);
                ((JArray)j["RoomGroup"]).Add(JObject.Parse("{ Id: 20344, StoreyId: 3, RoomIds: [344] }"));
            });
            // Every finding of room 344 reports that no jet reaches it.
            Assert.All(findings.Where(f => f.StartsWith("344: ")), f => Assert.EndsWith("仅有0支消防水枪的0股充实水柱能够到达，不满足规范要求的2支消防水枪的2股充实水柱", f));
            // The test expects four findings for the added room.
            Assert.Equal(4, findings.Count(f => f.StartsWith("344: ")));
        }

        [Fact]
        public void AlarmValveEndTestDeviceAndTestValves()
        {
            var findings = Run("GB 50084-2017-6.5.1");
            Assert.Contains("最不利点洒水喷头处未设置末端试水装置", Only(findings, "1701"));
            Assert.Contains("直径实际为20mm，不为25mm", Only(findings, "1332"));
            Assert.Contains("B1层非最不利处的防火分区未设置试水阀", Only(findings, "1702"));
            Assert.Equal(3, findings.Length);
        }

        [Fact]
        public void TheWorstSprinklerWeighsItsRootHeightInMetresLikeItsPipeLength()
        {
            // the branch to sprinkler 1701 lowered 100 mm: still 18 m longer than the one to test valve 1332
            var findings = Run("GB 50084-2017-6.5.1", j =>
            {
                // Pipe 652 is the branch that ends at sprinkler 1701.
                var branch = j["WaterPipe"].First(p => (long)p["Id"] == 652);
                // Only the z value that closes a tuple changes, from 7500 to 7400 mm; x and y stay
                // as they were.
                branch["StrLocation"] = ((string)branch["StrLocation"]).Replace(",7500)", ",7400)");
            });
            // If the 100 mm drop were weighed as 100 against a margin of 18 m, the worst point
            // would move; the test expects it to stay at sprinkler 1701.
            Assert.Contains("最不利点洒水喷头处未设置末端试水装置", Only(findings, "1701"));
        }

        [Fact]
        public void SprinklersUnderWideDucts()
        {
            var findings = Run("GB 50084-2017-7.2.3");
            Assert.Contains("宽度大于1.2m的风管下方未设置喷头", Only(findings, "1802"));
            Assert.DoesNotContain(findings, f => f.StartsWith("1801: "));
        }

        [Fact]
        public void ASprinklerOfAnotherStoreyDoesNotServeTheDuct()
        {
            // B1's sprinkler 1702 moved under duct 1802 of 2F, in plan
            var findings = Run("GB 50084-2017-7.2.3", j => j["Sprinkler"].First(s => (long)s["Id"] == 1702)["StrLocation"] = "(50000,29000,-1000)");
            Assert.Contains("宽度大于1.2m的风管下方未设置喷头", Only(findings, "1802"));
        }

        [Fact]
        public void SprinklerPipesSplitByFlanges()
        {
            var findings = Run("GB 50084-2017-8.0.6");
            // Pipe 656 is reported for its length and 654 for spanning storeys; pipe 655 passes.
            Assert.Contains("长度为25m,大于20m", Only(findings, "656"));
            Assert.Contains("跨越3个及以上楼层", Only(findings, "654"));
            Assert.DoesNotContain(findings, f => f.StartsWith("655: "));
        }

        [Fact]
        public void PumpRoomPassages()
        {
            var findings = Run("GB 50974-2014-5.5.2");
            Assert.Contains("水泵机组一侧的通道不满足宽度要求", Only(findings, "1901"));
            Assert.Contains("主要通道宽度为0.8m，小于1.2m", Only(findings, "305"));
            Assert.DoesNotContain(findings, f => f.StartsWith("1903: "));
        }

        [Fact]
        public void DieselPumpSetsAtLeast1200Apart()
        {
            var findings = Run("GB 50974-2014-5.5.3");
            Assert.Contains("净距为1m，小于1.2m", Only(findings, "1105"));
            Assert.Single(findings);
        }

        [Fact]
        public void BuiltInPumpRoomWallsAndExit()
        {
            var findings = Run("GB 50974-2014-5.5.12");
            Assert.Contains("墙耐火极限为1h，低于2.0h", Only(findings, "11313"));
            Assert.Contains("未设置疏散门", Only(findings, "305"));
            Assert.Equal(2, findings.Length);
        }

        [Fact]
        public void StairFloorSignsFaceTheFlightAt2200To2500()
        {
            var findings = Run("GB 51309-2018-4.5.12");
            // IndexOf starts at 6, past a four-digit id and ": ", so the cut keeps "id: result";
            // "2201: Right: ..." finds ": " at 11 and gives "2201: Right".
            Assert.Equal(new[] { "2201: Right", "2202: Wrong", "2201: Right", "2202: Wrong" }, findings.Select(f => f.Substring(0, f.IndexOf(": ", 6))));
            Assert.Contains(findings, f => f.Contains("底边距地面高度为2.4m，满足"));
            Assert.Contains(findings, f => f.Contains("底边距地面高度为3m，不满足"));
        }

        [Fact]
        public void AFloorSignFacesTheFlightInAModelTurnedInPlan()
        {
            // turned by 30 degrees, the wall axis and the flight direction meet at a dot product that is not exactly 0
            var findings = Run("GB 51309-2018-4.5.12", m => TurnInPlan(m, 30));
            // The same pairs in the same order must come back after the model is turned.
            Assert.Equal(new[] { "2201: Right", "2202: Wrong", "2201: Right", "2202: Wrong" }, findings.Select(f => f.Substring(0, f.IndexOf(": ", 6))));
        }

        /// <summary>Turns the whole model by <paramref name="degrees"/> in plan about the origin: locations, facings, outlines and meshes.</summary>
        private static void TurnInPlan(JObject model, double degrees)
        {
            // Degrees are converted to radians once for every point; at 30 the point (1000,0) maps
            // to about (866.03, 500).
            double cos = System.Math.Cos(degrees * System.Math.PI / 180), sin = System.Math.Sin(degrees * System.Math.PI / 180);
            // Rotates x and y of each xyz triple in place and leaves z untouched; a trailing x,y
            // pair without z is still turned.
            double[] Turn(double[] xyz)
            {
                for (int i = 0; i + 1 < xyz.Length; i += 3)
                {
                    (xyz[i], xyz[i + 1]) = (xyz[i] * cos - xyz[i + 1] * sin, xyz[i] * sin + xyz[i + 1] * cos);
                }
                // Returns the same array it was given, now changed.
                return xyz;
            }
            // Coordinates are stored as text, so only string properties are visited; ToList lets
            // values be replaced during the loop.
            foreach (var p in model.Descendants().OfType<JProperty>().Where(p => p.Value.Type == JTokenType.String).ToList())
            {
                // Properties with other names are left as they are.
                var text = (string)p.Value;
                // These hold one or more "(x,y,z)" tuples, written one after another and joined by
                // commas.
                if (p.Name == "StrLocation" || p.Name == "FacingOrientation")
                {
                    // Splitting on ')' yields each tuple with its leading comma and '('; these are
                    // trimmed, parsed, rotated and rejoined with ",(" between tuples.
                    p.Value = string.Concat(text.Split(')', System.StringSplitOptions.RemoveEmptyEntries).Select((t, i) =>
                        (i > 0 ? ",(" : "(") + string.Join(",", Turn(t.Trim(',', '(').Split(',').Select(double.Parse).ToArray()).Select(v => v.ToString("R"))) + ")"));
                }
                else if (p.Name == "Vertices" || p.Name == "Normals")
                {
                    // These hold a flat JSON array of xyz triples; normals are turned like
                    // vertices, since a rotation about z keeps their length.
                    p.Value = new JArray(Turn(JArray.Parse(text).Select(v => (double)v).ToArray())).ToString(Newtonsoft.Json.Formatting.None);
                }
                else if (p.Name == "BoundaryLoops")
                {
                    // BoundaryLoops is JSON text with nested arrays of point objects that have X
                    // and Y.
                    var loops = JArray.Parse(text);
                    // Every object with an X at any depth is treated as a point.
                    foreach (var point in loops.Descendants().OfType<JObject>().Where(o => o["X"] != null))
                    {
                        // z is passed as 0 only to fill the triple; it is dropped again.
                        var xy = Turn(new[] { (double)point["X"], (double)point["Y"], 0 });
                        (point["X"], point["Y"]) = (xy[0], xy[1]);
                    }
                    // Written back as compact text in the same form it was read.
                    p.Value = loops.ToString(Newtonsoft.Json.Formatting.None);
                }
            }
        }

        [Fact]
        public void DuplexFlatReachedByOneJetAndHydrantsNearItsDoor()
        {
            var findings = Run("GB 50974-2014-7.4.15");
            // The finding names the suite and room and gives the largest distance from the room to
            // its nearest hydrant.
            Assert.Contains("跃层住宅中A的Bedroom内不满足至少一股充实水柱到达任何部位，其到最近消火栓的距离最大值为29.83m", Only(findings, "373"));
            // Hydrants 1503 and 1505 get findings with straight-line distances; 1504 gets none.
            Assert.Contains("直线距离为6.07m", Only(findings, "1503"));
            Assert.Contains("直线距离为39.01m", Only(findings, "1505"));
            Assert.DoesNotContain(findings, f => f.StartsWith("1504: "));
        }

        [Fact]
        public void DuplexFlatWithAStairThroughEveryStoreyGivesTheSameFindings()
        {
            // one stair box from B1 to above 2F links all three storeys
            var findings = Run("GB 50974-2014-7.4.15", m =>
            {
                ((JArray)m["Geometry"]).Add(JObject.Parse(@"{ Id: 990001,
                    Vertices: '[1000,1000,-4500, 3000,1000,-4500, 3000,4000,-4500, 1000,4000,-4500, 1000,1000,8000, 3000,1000,8000, 3000,4000,8000, 1000,4000,8000]',
                    VertexIndexes: '[0,2,1, 0,3,2, 4,5,6, 4,6,7, 0,1,5, 0,5,4, 1,2,6, 1,6,5, 2,3,7, 2,7,6, 3,0,4, 3,4,7]' }"));
                // The stair box runs from -4500 to 8000 mm, through B1, 1F and 2F; this replaces
                // any stairs in the model.
                m["Stair"] = JArray.Parse("[{ Id: 9901, StoreyId: 1, GeometryId: 990001 }]");
            });
            // Linking every storey through one stair must not change any distance.
            Assert.Contains("其到最近消火栓的距离最大值为29.83m", Only(findings, "373"));
            Assert.Contains("直线距离为6.07m", Only(findings, "1503"));
            Assert.Contains("直线距离为39.01m", Only(findings, "1505"));
        }

        [Fact]
        public void ARoomOfTheSuiteIsReportedOnceUnderItsOwnSuite()
        {
            // a second duplex suite B (B-1 on 1F, B-2 on 2F) east of A, with no room inside it
            var findings = Run("GB 50974-2014-7.4.15", m =>
            {
                var spaces = (JArray)m["Space"];
                // Spaces 381 and 382 are the suite types named A-; ToList lets the clones be added
                // to the same array.
                foreach (var suiteType in spaces.Where(s => (long)s["Id"] == 381 || (long)s["Id"] == 382).ToList())
                {
                    var copy = (JObject)suiteType.DeepClone();
                    // The new ids are 391 and 392.
                    copy["Id"] = (long)suiteType["Id"] + 10;
                    copy["Name"] = ((string)suiteType["Name"]).Replace("A-", "B-");
                    // The texts are replaced as written in the JSON, so the clone's outline lies
                    // east of A and holds none of the model's rooms.
                    copy["BoundaryLoops"] = ((string)suiteType["BoundaryLoops"]).Replace("\"X\":0,", "\"X\":40000,").Replace("\"X\":20000,", "\"X\":55000,").Replace("\"Y\":28000,", "\"Y\":20000,");
                    // Removed so suite B does not share A's geometry.
                    copy.Remove("GeometryId");
                    spaces.Add(copy);
                }
            });
            // Room 373 is reported once, still under suite A.
            Assert.Contains("跃层住宅中A的Bedroom", Only(findings, "373"));
        }

        [Fact]
        public void ADuplexFlatWithNoHydrantOnItsStoreysIsReported()
        {
            // the hydrants of 1F and 2F removed
            var findings = Run("GB 50974-2014-7.4.15", j => j["Hydrant"].Where(h => (long)h["StoreyId"] != 1).ToList().ForEach(h => h.Remove()));
            // With no hydrant left on 1F or 2F, the finding says that none can reach the room.
            Assert.Contains("跃层住宅中A的Bedroom内不满足至少一股充实水柱到达任何部位，没有可到达的消火栓", Only(findings, "373"));
        }
    }

    /// <summary>The pipe network and suite helpers the fire water clauses rest on, on firewater.json.</summary>
    public class FireWaterHelperTests
    {
        [Fact]
        public void BranchesFromTheAlarmValveFanOutAtTheCrossAndEndAtSprinklersAndValves()
        {
            ClauseRun.Load("firewater.json");
            // Each branch is a list of element ids, starting at alarm valve 1331.
            var branches = WaterPipeMap.GetInstance().GetAllBranches(1331);

            // Only the end of each branch is checked, in any order: two sprinklers and a test
            // valve.
            Assert.Equal(new long[] { 1701, 1332, 1702 }.OrderBy(x => x), branches.Select(b => b.Last()).OrderBy(x => x));
            // All branches share the run from 1331 through pipe 651 to 703, where they part.
            Assert.All(branches, b => Assert.Equal(new long[] { 1331, 651, 703 }, b.Take(3)));
        }

        [Fact]
        public void TheValveRangeOfABranchStopsAtAJointOfMoreThanTwoPipes()
        {
            ClauseRun.Load("firewater.json");
            var map = WaterPipeMap.GetInstance();

            // The first path stops before 703, where more than two pipes meet; the second has no
            // such joint and is returned whole.
            Assert.Equal(new long[] { 1331, 651 }, FireProtectionUtils.GetValveRange(map, new List<long> { 1331, 651, 703, 652, 1701 }));
            Assert.Equal(new long[] { 1104, 641, 1321, 644 }, FireProtectionUtils.GetValveRange(map, new List<long> { 1104, 641, 1321, 644 }));
        }

        [Fact]
        public void APipeNearerTheRoomCentreThanThePumpIsItsSuctionTheFarthestOtherItsDischarge()
        {
            ClauseRun.Load("firewater.json");
            var map = WaterPipeMap.GetInstance();
            WaterPipe inPipe = null, outPipe = null;

            // Search from the point (46000, 4000) around pump 1104 with a radius of 3000; the
            // pipes are returned through the ref arguments.
            FireProtectionUtils.FindPipe(map.PipeDic, new Point2d(46000, 4000), map.CntInfo[1104], 3000, ref inPipe, ref outPipe);

            // Pipe 641 is expected as the suction pipe and 642 as the discharge.
            Assert.Equal(641, inPipe.Id);
            Assert.Equal(642, outPipe.Id);
        }

        [Fact]
        public void SuiteTypesNamedAlikeBeforeTheDashMakeOneDuplexSuiteOverTheirStoreys()
        {
            var model = ClauseRun.Load("firewater.json");
            // Suites are built from all rooms and from the spaces of category OtherLivingSpace.
            var suites = SuiteTypeUtils.GetDuplexSuite(model.GetRooms(), model.GetSpaces(SpaceCategory.OtherLivingSpace));

            var suite = Assert.Single(suites);
            Assert.Equal("A", suite.Name);
            // Storeys 2 and 3 are 1F and 2F.
            Assert.Equal(new long[] { 2, 3 }, suite.GetRelatedStoreyIds());
            Assert.Contains(suite.Rooms, r => r.Id == 373);
            Assert.Contains(suite.Rooms, r => r.Id == 374);
        }
    }
}
