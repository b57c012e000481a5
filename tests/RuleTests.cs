/*
 * Runs design rules against the example rules model through ClauseRun and CheckByRule and checks
 * their findings and descriptions. Rules come either from JSON files, found by walking up to the
 * solution directory and narrowed to one sub-item, or from JSON text built inline around a Then
 * and an optional If. Run inspects the model for one clause and flattens the findings to
 * name:verdict strings. Element reads objects from the global data filter, so every test calls Run
 * or ClauseRun.Load before it.
 */
using System;
using System.IO;
using System.Linq;
using FENBEVO.DesignRule;
using FENBEVO.IDBAlgorithm.Example;
using FENBEVO.IDBAlgorithm.LORChecker;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.Utils;
using Newtonsoft.Json;
using Xunit;

namespace FENBEVO.IDBAlgorithm.Tests
{
    /// <summary>Clauses written as rules (CheckByRule) on example/models/rules.json, with the rules of example/rules/.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Model file every test here inspects or loads.
        /// </summary>
        private const string Model = "rules.json";

        /// <summary>
        /// Clause number passed with every inspection; the rule under test is supplied separately.
        /// </summary>
        private const string Clause = "GB 50096-2011-5.4.4";

        /// <summary>The sub-item of example/rules/<paramref name="file"/> whose content is <paramref name="content"/>, as a rule of its own.</summary>
        private static InspectRule Rules(string file, string content)
        {
            // Walks up from the test binary's directory to the folder holding IDBAlgorithm.sln, so
            // example/rules is found wherever the tests are built; if no ancestor has it, Parent
            // becomes null at the root and reading FullName throws.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "IDBAlgorithm.sln")))
            {
                dir = dir.Parent;
            }
            var rule = JsonConvert.DeserializeObject<InspectRule>(File.ReadAllText(Path.Combine(dir.FullName, "example", "rules", file)));
            // Keeps only the sub-item whose Content equals the given text; Assert.Single fails the
            // test when the text matches none or several.
            rule.SubItems = rule.SubItems.Where(s => s.Content == content).ToList();
            Assert.Single(rule.SubItems);
            return rule;
        }

        /// <summary>A rule of one sub-item from its JSON text (Then, and If when given).</summary>
        private static InspectRule Rule(string then, string ifClause = null)
        {
            // Builds one rule item with If only when given; for example, Then alone gives
            // {"Then":X}, and with an If gives {"If":Y,"Then":X}.
            var item = ifClause == null ? $"{{\"Then\":{then}}}" : $"{{\"If\":{ifClause},\"Then\":{then}}}";
            // Wraps the item in a single sub-item with Content rule and IssueLevel 1, so
            // SubItems[0].RuleItems[0] reaches it just as for rules read from files.
            return JsonConvert.DeserializeObject<InspectRule>($"{{\"SubItems\":[{{\"Content\":\"rule\",\"IssueLevel\":\"1\",\"RuleItems\":[{item}]}}]}}");
        }

        /// <summary>The findings of the rule on the model, as "name:verdict".</summary>
        private static string[] Run(InspectRule rule)
        {
            // A finding whose Result is null is shown as fail, which is how 楼梯间 appears in the
            // storey-height case.
            return ClauseRun.Findings(ClauseRun.Inspect(Model, Clause, rule)).Select(f => $"{f.Finding.Name}:{f.Finding.Result?.ToString() ?? "fail"}").ToArray();
        }

        private static IDBObject Element(long id)
        {
            // Casts the global data filter to ModelDataFilter and requires exactly one IDBObject
            // with the id.
            return ((ModelDataFilter)GlobalDataFilter._data).Objects.OfType<IDBObject>().Single(o => o.Id == id);
        }

        /// <summary>
        /// Then shared by the If tests: tread depth at least 0.26, with the unit m given so it can
        /// be set against the model's millimetre depths.
        /// </summary>
        private const string TreadDepthAtLeast26 = "{\"Values\":[{\"Left\":{\"Entity\":\"踏步\",\"Attribute\":\"踏步深度\"},\"Op\":\">=\",\"Right\":{\"Name\":\"0.26\",\"Type\":\"number\",\"Unit\":\"m\"}}]}";

        /// <summary>
        /// Builds a single LOR on the tread count, not a Values list, so callers can place several
        /// in one If's Values; count goes into Name as a number-typed value.
        /// </summary>
        private static string TreadNumberAtLeast(int count) => $"{{\"Left\":{{\"Entity\":\"踏步\",\"Attribute\":\"踏步级数\"}},\"Op\":\">=\",\"Right\":{{\"Name\":\"{count}\",\"Type\":\"number\"}}}}";

        /// <summary>A LOR that RuleUtils cannot evaluate (it throws): reached only when the If does not short-circuit.</summary>
        private const string Unevaluable = "{\"Left\":{\"Entity\":\"踏步\",\"Attribute\":\"踏步深度\"},\"Op\":\">=\",\"Right\":{\"Entity\":\"楼梯\"}}";

        /// <summary>
        /// Each case names a rule file and sub-item content, the checker type expected to claim its
        /// first Then LOR, an element it must match, one it must reject (0 skips that check), and
        /// the expected findings in order.
        /// </summary>
        [Theory]
        [InlineData("site.json", "地块道路宽度不应小于4m", typeof(RoadWidthChecker), 31, 20, "地块B:Error")]
        [InlineData("site.json", "地块道路转弯半径不应小于9m", typeof(RoadRadiusChecker), 31, 20, "地块B:Error")]
        [InlineData("site.json", "道路坡度不应大于8%", typeof(RoadSlopeChecker), 30, 0, "坡度9%:Error")]
        [InlineData("site.json", "回车场面积不应小于12m×12m", typeof(TurnaroundChecker), 51, 20, "回车场1:Pass", "回车场2:Error")]
        [InlineData("site.json", "地块应设置不少于2个出入口", typeof(LandEntranceChecker), 20, 30, "地块A:Hit", "地块B:Miss")]
        [InlineData("fire.json", "建筑应设置自动喷水灭火系统", typeof(SprinklerSystemsChecker), 10, 1, "1F:Pass", "2F:Error")]
        [InlineData("fire.json", "建筑应设置火灾自动报警系统", typeof(FireAlarmSystemChecker), 10, 1, "1F:Compliant", "2F:Violated")]
        [InlineData("fire.json", "建筑应设置消防给水设施", typeof(FireServiceChecker), 10, 1, "住宅楼:False")]
        [InlineData("fire.json", "建筑应设置室内消火栓系统", typeof(HydrantSystemChecker), 10, 1, "住宅楼:False")]
        [InlineData("fire.json", "建筑应设置消防电梯", typeof(FireElevatorChecker), 10, 1, "住宅楼:False")]
        [InlineData("fire.json", "火灾声警报器应具有语音提示功能", typeof(SoundAlarmChecker), 631, 10, "声光警报器1:True", "声光警报器2:False")]
        [InlineData("fire.json", "屋顶的耐火极限不应低于1.00h", typeof(FireResistanceLimitChecker), 801, 10, "屋顶A:True", "屋顶B:False")]
        [InlineData("fire.json", "建筑体积不应大于3000m3", typeof(VolumeChecker), 10, 1, "住宅楼:False")]
        [InlineData("stairs.json", "套型内的楼梯不应作为疏散用楼梯", typeof(StairInSuiteTypeChecker), 172, 1711, "楼梯1:True", "套内楼梯:False", "弧形楼梯:True")]
        [InlineData("stairs.json", "台阶两侧应设置栏杆扶手，扶手高度不应小于0.9m", typeof(StepRailingHeightChecker), 1711, 171, "梯段1:True", "梯段2:False", "扇形梯段9级:False", "扇形梯段6级:False")]
        [InlineData("stairs.json", "栏杆净高不应小于1.05m", typeof(RailingHeightChecker), 1716, 1711, "栏杆1050:Hit", "栏杆1100:Hit", "栏杆850:Miss")]
        [InlineData("stairs.json", "楼层净高不应低于2.8m", typeof(StoreyHeightChecker), 1, 10, "楼梯间:fail", "2F:True")]
        [InlineData("stairs.json", "扇形踏步上下两级所形成的平面角度不应大于10°", typeof(ScallopedStepCentralAngleChecker), 1731, 171, "扇形梯段9级:True", "扇形梯段6级:False")]
        [InlineData("stairs.json", "扇形踏步离扶手0.25m处的踏步深度不应小于0.22m", typeof(ScallopedStepWidthChecker), 1732, 171, "扇形梯段9级:False", "扇形梯段6级:True")]
        [InlineData("stairs.json", "楼梯平台净宽不应小于1.2m", typeof(PlatformWidthChecker), 1715, 1711, "平台1:True", "平台2:False")]
        [InlineData("stairs.json", "楼梯平台净宽不应小于梯段净宽", typeof(PlatformCompareStepWidthChecker), 1725, 1711, "平台1:True", "平台2:False")]
        [InlineData("stairs.json", "楼梯平台上部及下部过道处的净高不应小于2m", typeof(PlatformDownHeightChecker), 1715, 1711, "平台1:False")]
        [InlineData("spaces.json", "楼梯不应跨越起居室（厅）", typeof(ThroughSpaceCheckers), 172, 5, "楼梯1:True", "套内楼梯:False", "弧形楼梯:True")]
        [InlineData("spaces.json", "电梯轿厢短边净尺寸不应小于1.1m", typeof(ElevatorWidthChecker), 701, 1711, "电梯1:True", "电梯2:False")]
        [InlineData("spaces.json", "疏散走道净宽度不应小于1.1m", typeof(EvacuationAisleWidthChecker), 105, 301, "走道1:Compliant", "走道2:Violated")]
        [InlineData("spaces.json", "入口平台宽度不应小于2m", typeof(EntranceExitWidthChecker), 301, 0, "入口平台A:True", "入口平台B:False")]
        [InlineData("exits.json", "户门至最近安全出口的距离不应大于15m", typeof(EntranceDoorToSafteyExitDistanceChecker), 1071, 107, "户门B:True", "户门C:False")]
        public void APredefinedCheckerTakesItsLorAndJudgesTheModel(string file, string content, Type checkerType, long matchedId, long otherId, params string[] findings)
        {
            // Run comes first; Element below reads the model that this inspection left in the
            // global data filter.
            var rule = Rules(file, content);
            Assert.Equal(findings, Run(rule));

            // The first Then value of the sole sub-item is the LOR the predefined checkers are
            // tried against.
            var lor = rule.SubItems[0].RuleItems[0].Then.Values[0];
            Assert.True(PredefLORChecker.Match(Element(matchedId), lor, out var checker));
            Assert.IsType(checkerType, checker);
            // 0: the checker matches by the rule's entity and attribute alone
            Assert.True(otherId == 0 || !checker.Match(Element(otherId), lor));
        }

        [Fact]
        public void SiteFindingsShowTheModelsMillimetresInMetres()
        {
            // Takes the last finding's description, which for both site rules below belongs to the
            // failing element.
            string Text(string content) => ClauseRun.Findings(ClauseRun.Inspect(Model, Clause, Rules("site.json", content))).Last().Finding.Description;
            // The radius kept in the model's millimetres appears as 6m against the 9 m limit.
            Assert.Contains("转弯半径为6m，不满足>=9m", Text("地块道路转弯半径不应小于9m"));
            // Both sides of the turnaround are shown in metres with their product, 10×10=100,
            // below 12×12=144.
            Assert.Contains("面积为10×10=100㎡，不满足", Text("回车场面积不应小于12m×12m"));
        }

        [Fact]
        public void AnEntranceDoorIsMeasuredAlongTheCorridorToTheExteriorDoor()
        {
            // Uses the exits rule's Then LOR directly instead of running the clause.
            var lor = Rules("exits.json", "户门至最近安全出口的距离不应大于15m").SubItems[0].RuleItems[0].Then.Values[0];
            // Load is needed here because no Run precedes Element.
            ClauseRun.Load(Model);
            // 户门B: from its corner on the corridor side to the exterior door's; 户门C, 17.4 m away, fails
            Assert.True(CheckByRule.CheckLOR(Element(1071), lor, CheckOptions.Then, out var near));
            Assert.Equal("户门1071到安全出口1073的距离为2.43m，满足<=15m的要求", near.Description);
            // Both doors are measured to the same exit 1073, so only the distance decides: 17.4 is
            // more than 15 and fails.
            Assert.False(CheckByRule.CheckLOR(Element(1072), lor, CheckOptions.Then, out var far));
            Assert.Equal("户门1072到安全出口1073的距离为17.4m，不满足<=15m的要求", far.Description);
        }

        [Fact]
        public void TheDefaultPathComparesAnAttributeWithAValueInTheUnitsOfBoth()
        {
            // 建筑高度 is kept in metres, 踏步深度 in the model's millimetres
            Assert.Equal(new[] { "住宅楼:False" }, Run(Rules("default.json", "建筑高度不应大于54m")));
            // The rule's 0.26 m and the model's millimetre depths must be brought to one unit;
            // only 梯段2 falls short.
            Assert.Equal(new[] { "梯段1:True", "梯段2:False", "扇形梯段9级:True", "扇形梯段6级:True" }, Run(Rules("default.json", "踏步深度不应小于0.26m")));
        }

        [Fact]
        public void TheDefaultPathCountsTheSubEntitiesThatAnEntitySets()
        {
            // Counts the 消火栓 set on each storey, giving one verdict per storey.
            Assert.Equal(new[] { "1F:True", "2F:False" }, Run(Rules("default.json", "每层应设置消火栓")));
        }

        [Fact]
        public void TheDefaultPathComparesAStringWithTheEnumsDescriptionAndABoolWithARelation()
        {
            ClauseRun.Load(Model);
            var building = Element(10);
            // Right is a string, so it is compared with the description of the building's enum
            // rating: 二级 matches, and after Name becomes 一级 it does not.
            var rule = Rule("{\"Values\":[{\"Left\":{\"Entity\":\"住宅\",\"Attribute\":\"耐火等级\"},\"Op\":\"=\",\"Right\":{\"Name\":\"二级\",\"Type\":\"string\"}}]}").SubItems[0].RuleItems[0];
            Assert.True(CheckByRule.CheckLOR(building, rule.Then.Values[0], CheckOptions.If, out _));
            ((AttributeValue)rule.Then.Values[0].Right).Name = "一级";
            Assert.False(CheckByRule.CheckLOR(building, rule.Then.Values[0], CheckOptions.If, out _));

            var hasHydrant = Rule("{\"Values\":[{\"Entity\":\"楼层\",\"Op\":\"设置\",\"SubEntity\":\"消火栓\"}]}").SubItems[0].RuleItems[0];
            // The Entity, Op and SubEntity value parsed from JSON goes through
            // ConvertClauseValue2LOR first, and CheckLOR then reads the converted Then.Values[0].
            hasHydrant.ConvertClauseValue2LOR();
            Assert.True(CheckByRule.CheckLOR(Element(1), hasHydrant.Then.Values[0], CheckOptions.If, out var first));
            Assert.Equal("楼层有设置消火栓", first.Description);
            Assert.False(CheckByRule.CheckLOR(Element(2), hasHydrant.Then.Values[0], CheckOptions.If, out _));
        }

        [Fact]
        public void AnAndIfStopsAtItsFirstFalseValueAndAnOrIfAtItsFirstTrueValue()
        {
            // With no Ops the If is an and: at least 20 treads is false for every flight, so the
            // throwing Unevaluable is never reached and no flight gets checked.
            Assert.Empty(Run(Rule(TreadDepthAtLeast26, $"{{\"Values\":[{TreadNumberAtLeast(20)},{Unevaluable}]}}")));
            // With or, at least 1 tread is true first, so Unevaluable is skipped and all four
            // flights reach the Then.
            Assert.Equal(new[] { "梯段1:True", "梯段2:False", "扇形梯段9级:True", "扇形梯段6级:True" },
                Run(Rule(TreadDepthAtLeast26, $"{{\"Values\":[{TreadNumberAtLeast(1)},{Unevaluable}],\"Ops\":[\"or\"]}}")));
        }

        [Fact]
        public void AnOrIfWhoseValuesAllFailLetsNoModelThrough()
        {
            // No flight has 20 or more treads, so neither value holds, the or is false and nothing
            // is checked.
            Assert.Empty(Run(Rule(TreadDepthAtLeast26, $"{{\"Values\":[{TreadNumberAtLeast(20)},{TreadNumberAtLeast(30)}],\"Ops\":[\"or\"]}}")));
        }

        [Fact]
        public void OnlyTheModelsThatMeetTheIfAreChecked()
        {
            // At least 12 treads lets only 梯段2 through; an empty Values list filters nothing, so
            // all four flights are checked.
            Assert.Equal(new[] { "梯段2:False" }, Run(Rule(TreadDepthAtLeast26, $"{{\"Values\":[{TreadNumberAtLeast(12)}]}}")));
            Assert.Equal(new[] { "梯段1:True", "梯段2:False", "扇形梯段9级:True", "扇形梯段6级:True" }, Run(Rule(TreadDepthAtLeast26, "{\"Values\":[]}")));
        }

        [Fact]
        public void AnAnyEntityOfTheIfNeedsOneRelatedObjectThatMeetsIt()
        {
            // only the flight of the stair inside the suite meets "楼梯 属于 套型"
            Assert.Equal(new[] { "梯段2:True" }, Run(Rules("default.json", "套内楼梯的踏步深度不应小于0.22m")));
        }

        [Fact]
        public void RuleValueMappingTurnsAnEnumValueIntoItsNumber()
        {
            ClauseRun.Load(Model);
            var rule = Rule("{\"Values\":[{\"Left\":{\"Entity\":\"建筑单体\",\"Attribute\":\"耐火等级\"},\"Op\":\"=\",\"Right\":{\"Name\":\"二级\",\"Type\":\"string\"}}]}").SubItems[0].RuleItems[0];

            // MapValue returns true and rewrites the rule in place, which is why the asserts below
            // read the new value from the same rule object.
            Assert.True(new RuleValueMapping(TypeUtility.GetModelDefInfo()).MapValue(rule));

            var value = (AttributeValue)rule.Then.Values[0].Right;
            // 二级 becomes Name 2 with Type number, which CheckLOR then compares numerically on
            // building 10.
            Assert.Equal(("2", "number"), (value.Name, value.Type));
            Assert.True(CheckByRule.CheckLOR(Element(10), rule.Then.Values[0], CheckOptions.If, out _));
        }

        [Fact]
        public void TheStartMapsAnEnumValueOfTheRuleToItsNumber()
        {
            var output = new StringWriter();
            // Program.Run gets the loaded model, the rule and the clause list, and writes each
            // finding to the writer as verdict, name, (#id) and description.
            Program.Run(ClauseRun.Load(Model), Rules("default.json", "建筑单体的耐火等级不应低于二级"), new[] { Clause }, output);
            // 二级 appears as 2 in both the value and the limit, showing it was mapped to its number
            // before the check.
            Assert.Contains("True  住宅楼 (#10): 建筑单体的耐火等级为2，满足<=2的要求", output.ToString());
        }

        [Fact]
        public void AFireResistanceRatingIsInSecondsTheModelsTimeUnit()
        {
            // a value without a unit is in the model's unit: 3600 s; 屋顶A is rated 5400 s, 屋顶B 1800 s
            Assert.Equal(new[] { "屋顶A:True", "屋顶B:False" }, Run(Rule("{\"Values\":[{\"Left\":{\"Entity\":\"屋顶\",\"Attribute\":\"耐火极限\"},\"Op\":\">=\",\"Right\":{\"Name\":\"3600\",\"Type\":\"number\"}}]}")));
        }

        [Fact]
        public void ABalconyIsABalconySpace()
        {
            // Entity 阳台 finds the balcony space 阳台1, whose area meets the 3 m2 threshold.
            Assert.Equal(new[] { "阳台1:True" }, Run(Rule("{\"Values\":[{\"Left\":{\"Entity\":\"阳台\",\"Attribute\":\"Area\"},\"Op\":\">=\",\"Right\":{\"Name\":\"3\",\"Type\":\"number\",\"Unit\":\"m2\"}}]}")));
        }

        [Fact]
        public void AMisspeltEntityIsNotInTheModel()
        {
            // Replacing 踏步 with the look-alike 踏歩 names an entity the model lacks; Assert.Throws
            // demands exactly Exception, not a subclass.
            var error = Assert.Throws<Exception>(() => Run(Rule(TreadDepthAtLeast26.Replace("\"踏步\"", "\"踏歩\""))));
            Assert.Equal("实体(踏歩)在模型中不存在！", error.Message);
        }
    }
}
