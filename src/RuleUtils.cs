/*
 * Evaluates design-rule clauses against building-model elements and returns a CheckResult holding
 * a pass flag, a description sentence and related model objects. CheckLOR sorts a clause by the
 * kinds of its left and right values, and only two pairs do real work. CheckEAOpAV reads one
 * element property, found by display name after the rule's wording is remapped, and compares it as
 * text or as a number with unit conversion. CheckEOSOpAV branches on the EOS operator word and
 * finds related objects through GetModels and its storey, space and unit filters. All lookups read
 * the shared static _data model.
 */
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// Holds only static helpers. The _data model used throughout is not declared here and comes
    /// through the GlobalDataFilter base, so every method works on that one shared model.
    /// </summary>
    internal class RuleUtils : GlobalDataFilter
    {
        /// <summary>
        /// Answers two questions at once. The out flag isBuilding says whether the name is one of
        /// the building-category words listed below. The return value says whether the default
        /// building info matches that category. A name not listed gives false for both. GetModels
        /// uses this pair: for example "住宅" on a non-residential building gives isBuilding true and
        /// a false result, and GetModels then returns an empty list instead of looking the name up
        /// in the model.
        /// </summary>
        public static bool IsRequireBuilding(string buildingName, out bool isBuilding)
        {
            isBuilding = false;
            // The default building info is fetched before the switch, even for names that match no
            // case, and the cases read its fields without a null check.
            var buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            var result = false;
            switch (buildingName)
            {
                case "建筑":
                case "建筑单体":
                    isBuilding = true;
                    result = true;
                    break;
                case "住宅":
                case "住宅建筑":
                    isBuilding = true;
                    result = BuildingInfoUtils.IsResidence(buildingInfo);
                    break;
                case "民用建筑":
                    isBuilding = true;
                    result = BuildingInfoUtils.IsCivil(buildingInfo);
                    break;
                case "公共建筑":
                    isBuilding = true;
                    result = BuildingInfoUtils.IsPublic(buildingInfo);
                    break;
                case "一类高层公共建筑":
                    isBuilding = true;
                    // Compares the civil rating only, so the main function category plays no part
                    // in this case.
                    result = (buildingInfo.CivilRating == CivilBuildingCategory.HighClass1);
                    break;
                case "二类高层公共建筑":
                    isBuilding = true;
                    result = (buildingInfo.CivilRating == CivilBuildingCategory.HighClass2);
                    break;
                case "高层民用建筑": 
                    isBuilding = true;
                    result = BuildingInfoUtils.IsHighCivil(buildingInfo);
                    break; 
                case "高层公共建筑": 
                    isBuilding = true;
                    // Either high-rise class satisfies this case; it does not call
                    // BuildingInfoUtils.IsHighCivil as the "高层民用建筑" case does.
                    result = (buildingInfo.CivilRating == CivilBuildingCategory.HighClass1 || buildingInfo.CivilRating == CivilBuildingCategory.HighClass2);
                    break;
                case "医疗建筑":
                    isBuilding = true;
                    result = buildingInfo.MainFunctionCategory == MainFunctionCategory.ClinicBuilding;
                    break;
                case "高层医疗建筑":
                    isBuilding = true;
                    // Needs both class 1 high-rise and the clinic main function, so a class 2
                    // high-rise clinic building gives false here.
                    result = buildingInfo.CivilRating == CivilBuildingCategory.HighClass1 && buildingInfo.MainFunctionCategory == MainFunctionCategory.ClinicBuilding;
                    break;
                case "一类高层民用建筑":
                    isBuilding = true;
                    result = BuildingInfoUtils.IsOneHighCivil(buildingInfo);
                    break; 
                case "二类高层民用建筑":
                    isBuilding = true;
                    result = BuildingInfoUtils.IsTwoHighCivil(buildingInfo);
                    break;
                case "单、多层公共建筑":
                    isBuilding = true;
                    result = buildingInfo.CivilRating == CivilBuildingCategory.Public;
                    break;
                case "单、多层重要公共建筑":
                    isBuilding = true;
                    // Needs both the Public civil rating and the IsImportantPublicBuilding flag; a
                    // public building without the flag gives false.
                    result = buildingInfo.CivilRating == CivilBuildingCategory.Public && buildingInfo.IsImportantPublicBuilding;
                    break;
                case "单、多层民用建筑":
                    isBuilding = true;
                    result = BuildingInfoUtils.IsLowRiseCivil(buildingInfo);
                    break;
                case "单、多层住宅建筑":
                case "单、多层民用住宅建筑":
                    isBuilding = true;
                    result = buildingInfo.CivilRating == CivilBuildingCategory.Residence;
                    break;
                case "裙房":
                    isBuilding = true;
                    // The name is recognised as a building category but its result is fixed at
                    // false, so GetModels returns an empty list for it and a "属于" check matches
                    // only a false expectation.
                    result = false;
                    break;
                case "木结构建筑":
                    isBuilding = true;
                    // Same as the case above: recognised, with a result fixed at false.
                    result = false;
                    break;
                case "地下或半地下建筑":
                    isBuilding = true;
                    result = BuildingInfoUtils.IsUndergroundBuilding(buildingInfo);
                    break;
                case "老年人照料设施":
                    isBuilding = true;
                    result = buildingInfo.MainFunctionCategory == MainFunctionCategory.FireTruck;
                    break;
                case "独立老年人照料设施建筑":
                    isBuilding = true;
                    result = buildingInfo.MainFunctionCategory == MainFunctionCategory.FireTruck && buildingInfo.SubFunctionCategory == SubFunctionCategory.AccommodationAndMedicalTreatment;
                    break;
                case "托儿所":
                    isBuilding = true;
                    result = buildingInfo.MainFunctionCategory == MainFunctionCategory.SchoolBuilding && buildingInfo.SubFunctionCategory == SubFunctionCategory.Nursery;
                    break;
                case "幼儿园":
                    isBuilding = true;
                    result = buildingInfo.MainFunctionCategory == MainFunctionCategory.SchoolBuilding && buildingInfo.SubFunctionCategory == SubFunctionCategory.Kindergarden;
                    break;
                case "教学建筑":
                    isBuilding = true;
                    result = buildingInfo.MainFunctionCategory == MainFunctionCategory.SchoolBuilding;
                    break;
                case "办公建筑":
                    isBuilding = true;
                    result = buildingInfo.MainFunctionCategory == MainFunctionCategory.OfficeBuilding;
                    break;
                case "旅馆":
                    isBuilding = true;
                    result = buildingInfo.MainFunctionCategory == MainFunctionCategory.Hotel && buildingInfo.SubFunctionCategory == SubFunctionCategory.Hotel;
                    break;
                case "展览建筑":
                    isBuilding = true;
                    result = buildingInfo.MainFunctionCategory == MainFunctionCategory.PublicFacilities && buildingInfo.SubFunctionCategory == SubFunctionCategory.ExhibitionBuildings;
                    break;
                case "歌舞娱乐放映游艺场所":
                    isBuilding = true;
                    result = buildingInfo.MainFunctionCategory == MainFunctionCategory.Hotel && buildingInfo.SubFunctionCategory == SubFunctionCategory.EntertainmentCinemaRecreationalAmusementLocations;
                    break;
            }
            // Any name not matched by a case leaves both outputs false, and GetModels then looks
            // it up as an ordinary model class name.
            return result;
        }

        /// <summary>
        /// Only "首层" counts as a storey name. This must stay in step with IsRequireStorey, which
        /// handles exactly the same single name.
        /// </summary>
        public static bool IsStoreyString(string storeyName)
        {
            var storeyNames = new List<string> { "首层" };
            return storeyNames.Any(x => x == storeyName);
        }

        public static bool IsEqualString(string opName)
        {
            // Both "=" and "==" count as equality. Every other operator name, "!=" included,
            // returns false, and CheckEOSOpAV builds its matchResult and several pass flags on
            // this test.
            return opName == "=" || opName == "==";
        }

        /// <summary>
        /// 需要指定名称的楼层
        /// </summary>
        /// <param name="storeyName"></param>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool IsRequireStorey(string storeyName, GraphicElement element)
        {
            // Any name other than "首层" yields false, even for elements that are on some storey.
            bool result = false;
            if (storeyName == "首层")
            {
                var firstStorey = StoreyUtils.GetFirstStorey();
                result = StoreyUtils.IsOnStorey(element, firstStorey);
            }
            return result;
        }

        /// <summary>
        /// 根据名称获取全局对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static IEnumerable<object> GetModels(string name)
        {
            // Building category names are handled before the model lookup. A name that matches the
            // current building is replaced by "建筑单体", so the building information objects are
            // returned. A building name that does not match returns an empty list. Every other
            // name goes straight to ModelUtility.GetModels.
            var className = name;
            bool isBuilding;
            if (IsRequireBuilding(className, out isBuilding))
            {
                className = "建筑单体";
            }
            else if (isBuilding)
            {
                return new List<BuildingInformation>();
            }
            var models = ModelUtility.GetModels(className, _data);
            // A null from the lookup means the name is unknown to the model. It is reported with
            // the name as the rule gave it, not the replaced class name.
            if (models == null)
            {
                throw new Exception($"实体({name})在模型中不存在！");
            }
            return models;
        }

        public static IEnumerable<object> GetModelsByUnit(string name, Space buildingUnit)
        {
            // The type of the first model decides how the whole sequence is filtered. Graphic
            // components are filtered by IsBelongUnit. VirtualElevators are filtered through their
            // first elevator room. Any other kind is returned unfiltered.
            var models = GetModels(name);
            if (!models.Any())
            {
                return models;
            }
            var element = models.First() as GraphicComponent;
            if (element != null)
            {
                // The filter is lazy and runs each time the result is enumerated. Items that are
                // not GraphicComponent are dropped, even if the first item was one.
                return models.Where(x => x is GraphicComponent component && CheckUtils.IsBelongUnit(component, buildingUnit));
            }
            else if (models.First() is VirtualElevator)
            {
                var ves = new List<object>();
                foreach (var item in models)
                {
                    var ve = item as VirtualElevator;
                    // Relies on each VirtualElevator having at least one elevator room, because
                    // First throws on an empty collection.
                    if (ve != null && CheckUtils.IsBelongUnit(ve.ElevatorRooms.First(), buildingUnit))
                    {
                        ves.Add(item);
                    }
                }
                return ves;
            }
            return models;
        }

        public static IEnumerable<object> GetModelsByStorey(string name, Storey storey)
        {
            // The filter is lazy: the storey test runs on each enumeration, and objects that are
            // not GraphicElement are dropped.
            return GetModels(name).Where(x=> {
                var element = x as GraphicElement;
                return element != null && StoreyUtils.IsOnStorey(element, storey);
            });
        }
        
        public static IEnumerable<object> GetModelsBySpace(string name, Space space)
        {
            // Same lazy pattern as GetModelsByStorey, with the test being whether the element lies
            // in the given space.
            return GetModels(name).Where(x=> {
                var element = x as GraphicElement;
                return element != null && SpaceUtils.IsInSpace(element, space);
            });
        }

        public static IEnumerable<object> GetStandbyStabilizedPressurePump(Pump pump)
        {
            // Returns the other stabilized pressure pumps that CheckUtils.CheckEqual judges equal
            // to this pump, leaving out the pump itself.
            return PumpUtils.GetStabilizedPressurePump().Where(x=> x != pump && CheckUtils.CheckEqual(pump, x));
        }

        /// <summary>
        /// Maps the wording a rule uses to the display name the model property carries, depending
        /// on the element type. The first matching pair wins and unmatched names pass through
        /// unchanged. For example, a Step with "宽度" becomes "梯段净宽", while an Opening with "宽度"
        /// stays "宽度", because only "净宽" is remapped for openings.
        /// </summary>
        private static string EnsureValidDisplayName(object element, string displayName)
        {
            //规则的显示名称与原始数据可能不一致，需要进行转换
            if (element is BuildingInformation && displayName == "高度")
            {
                displayName = "建筑高度";
            }
            else if (element is LandBlock && displayName == "停车数")
            {
                displayName = "停车位数量";
            }
            else if (element is Opening && displayName == "净宽")
            {
                displayName = "宽度";
            }
            else if (element is Step && displayName == "踏步宽度")
            {
                displayName = "踏步深度";
            }
            else if (element is Step && displayName == "踏步数")
            {
                displayName = "踏步级数";
            }
            else if (element is Step && displayName == "宽度")
            {
                displayName = "梯段净宽";
            }
            return displayName;
        }

        public static PropertyInfo GetPropertyInfoByDisplayName(object element, string displayName)
        {
            // The remapping happens only in this public overload; the private three-argument
            // overload compares the name exactly as given.
            displayName = EnsureValidDisplayName(element, displayName);
            // Passing false selects an ordinal, case-sensitive comparison.
            return GetPropertyInfoByDisplayName(element, displayName, false);
        }

        /// <summary>
        /// The element's property named displayName, a property being named by its [DisplayName],
        /// else by its own name; null when there is none.
        /// </summary>
        private static PropertyInfo GetPropertyInfoByDisplayName(object element, string displayName, bool ignoreCase)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            // A property that has a DisplayName attribute is matched only by that text and no
            // longer by its own name. If several properties share a name, the first one in
            // GetProperties order wins, and that order is not guaranteed by reflection.
            return element.GetType().GetProperties().FirstOrDefault(x =>
                string.Equals(x.GetCustomAttribute<System.ComponentModel.DisplayNameAttribute>()?.DisplayName ?? x.Name, displayName, comparison));
        }

        /// <summary>
        /// The value of the element's property named propName; null when it has none.
        /// </summary>
        private static object GetPropertyValue(object element, string propName)
        {
            // Returns null when the type has no public property of that name, and also when the
            // property's own value is null.
            return element.GetType().GetProperty(propName)?.GetValue(element);
        }

        //公共出入口位于的最大层高
        public static double GetEntranceStoreyHeight()
        {
            // Starting from 0 means that a model with no entrance spaces, or with only negative
            // storey elevations, yields 0. Entrance spaces with no resolvable storey are skipped.
            var maxHeight = 0.0;
            foreach (var space in _data.GetSpaces(SpaceCategory.Entrance))
            {
                var storey = StoreyUtils.GetStorey(space);
                if (storey != null)
                {
                    maxHeight = Math.Max(storey.Elevation, maxHeight);
                }
            }
            // The largest elevation is divided by 1000, so for example 4500 becomes 4.5. The
            // 距...高度 branch subtracts the ground elevation from this value.
            return maxHeight / 1000;
        }

        public static bool CheckLOR(object element, LOR lor, CheckOptions options, out CheckResult ckResult)
        {
            // A null from the three-argument CheckLOR is replaced by a new CheckResult, so callers
            // of this overload always get a non-null out value.
            ckResult = CheckLOR(element, lor, options);
            ckResult = ckResult ?? new CheckResult();
            return ckResult.Result;
        }

        /// <summary>
        /// Dispatches on the runtime kinds of the clause's left and right values. An
        /// EntityAttribute or EOS on the left, paired with an EntityAttribute, EOS or
        /// AttributeValue on the right, goes to the matching Check method. Any other left kind, or
        /// an unexpected right kind, throws NotImplementedException.
        /// </summary>
        public static CheckResult CheckLOR(object element, LOR lor, CheckOptions options)
        {
            var result = new CheckResult();
            ILeftValue left = lor.Left;
            IRightValue right = lor.Right;
            Op op = lor.Op;
            var ea0 = left as EntityAttribute;
            if (ea0 != null)
            {
                var eaRight = right as EntityAttribute;
                if (eaRight != null)
                {
                    //RULE: EA OP EA
                    result = CheckEAOpEA(element, ea0, eaRight, op, options);
                    return result;
                }
                var eos = right as EOS;
                if (eos != null)
                {
                    //RULE: EA OP EOS
                    result = CheckEAOpEOS(element, ea0, eos, op, options);
                    return result;
                }
                var av = right as AttributeValue;
                if (av != null)
                {
                    //RULE: EA OP AV
                    result = CheckEAOpAV(element, ea0, av, op, options);
                    return result;
                }
                // The left side is an EntityAttribute but the right side is none of the three
                // known kinds.
                throw new NotImplementedException();
            }
            var eos0 = left as EOS;
            if (eos0 != null)
            {
                var eaRight = right as EntityAttribute;
                if (eaRight != null)
                {
                    //RULE: EOS OP EA
                    result = CheckEOSOpEA(element, eos0, eaRight, op, options);
                    return result;
                }
                var eos = right as EOS;
                if (eos != null)
                {
                    //RULE: EOS OP EOS
                    result = CheckEOSOpEOS(element, eos0, eos, op, options);
                    return result;
                }
                var av = right as AttributeValue;
                if (av != null)
                {
                    //RULE: EOS OP AV
                    result = CheckEOSOpAV(element, eos0, av, op, options);
                    return result;
                }
                throw new NotImplementedException();
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns a fresh CheckResult with nothing set; the comparison is not evaluated.
        /// </summary>
        public static CheckResult CheckEAOpEA(object element, EntityAttribute eaLeft, EntityAttribute eaRight, Op op, CheckOptions options)
        {
            var ckResult = new CheckResult();
            // 不应该出现
            return ckResult;
        }

        /// <summary>
        /// Returns a fresh CheckResult with nothing set, like CheckEAOpEA.
        /// </summary>
        public static CheckResult CheckEAOpEOS(object element, EntityAttribute ea, EOS eos, Op op, CheckOptions options)
        {
            var ckResult = new CheckResult();
            // 不应该出现
            return ckResult;
        }

        /// <summary>
        /// Compares one attribute of the element with a literal value. av.Type chooses between a
        /// text comparison and a numeric comparison; any other type throws at the end. Only the
        /// numeric path writes a description and can attach issue components.
        /// </summary>
        public static CheckResult CheckEAOpAV(object element, EntityAttribute ea, AttributeValue av, Op op, CheckOptions options)
        {
            var ckResult = new CheckResult();
            var entity = ea.Entity;
            var attributeName = ea.Attribute;
            // expectedValue starts as the literal text of the rule value. In the building "类别"
            // case it is rewritten before the generic comparison below.
            var expectedValue = av.Name;

            if (av.Type == "string")
            {
                #region 属性值是字符串类型
                // For building entities, two attributes are decided from the default building info
                // before the generic property lookup. For "类别", "建筑" is removed from the expected
                // text and a substring test is used, so "一类高层公共建筑" becomes "一类高层公共" and passes if
                // the rating's description contains it. For "耐火等级" the fire-rating description
                // must equal the text. Both cases ignore op. A miss falls through to the generic
                // comparison.
                if (entity == "建筑" || entity == "建筑单体")
                {
                    //RPT1_CSGF-BC-R18 根据建筑物的高度和层数，确定外墙、屋顶、吊顶、内墙、隔墙、房间的建筑构造特征及相关构件的耐火等级
                    var building = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
                    if (attributeName == "类别")
                    {
                        var str = building.CivilRating.ToDescription();
                        // 判断相等时，将规则文本中的‘建筑’去掉
                        expectedValue = expectedValue.Replace("建筑", "");
                        if (str.Contains(expectedValue))
                        {
                            ckResult.Result = true;
                            return ckResult;
                        }
                    }
                    else if (attributeName == "耐火等级" && building.OvergroundFireRating.ToDescription() == expectedValue)
                    {
                        ckResult.Result = true;
                        return ckResult;
                    }
                }
                // Uses the three-argument lookup, so "层数" on a graphic element is read as its
                // storey number instead of through reflection.
                var entityValue = GetPropertyValue(element, attributeName, out PropertyInfo propertyInfo);
                if (entityValue != null)
                {
                    var actualValue = entityValue.ToString();
                    // Enum values are compared by their description text, not by the member name
                    // that ToString would give.
                    var enm = entityValue as Enum;
                    if (enm != null)
                    {
                        actualValue = enm.ToDescription();
                    }
                    ckResult.Result = DoubleExtend.Compare(actualValue, expectedValue, op);
                }
                // A missing property or a null value returns without setting Result or
                // Description.
                return ckResult;
                #endregion
            }
            else if (av.Type == "number")
            {
                var value = GetPropertyValue(element, attributeName, out PropertyInfo propInfo);
                if (value == null)
                {
                    return ckResult;
                }
                double actual = 0;
                double? expectedSI = null;
                double? actualSI = null;
                var unit = string.Empty;
                // Fire-resistance levels are compared by their underlying integer value with the
                // operator reversed. For example, a rule ">= 2" against a level whose value is 1
                // becomes Compare(1, 2, "<="), which is true. Operator names other than the four
                // inequalities are passed through unchanged.
                if (value is FireResistantLevel)
                {
                    var level = (FireResistantLevel)value;
                    if (!double.TryParse(expectedValue, out actual))
                    {
                        return ckResult;
                    }
                    expectedSI = actual;

                    unit = av.Unit;

                    // An Unknown level returns before Result is set, although the expected value
                    // has already been parsed.
                    if (level == FireResistantLevel.Unknown)
                    {
                        return ckResult;
                    }
                    var valueNum = (int)level;
                    actualSI = valueNum;
                    var operand = op.Name;
                    switch (op.Name)//反转操作判断符,方法传入实际值进行比较.
                    {
                        case ">":
                            operand = "<";
                            break;
                        case ">=":
                            operand = "<=";
                            break;
                        case "<":
                            operand = ">";
                            break;
                        case "<=":
                            operand = ">=";
                            break;
                    }
                    ckResult.Result = DoubleExtend.Compare(valueNum, actual, operand);
                }
                else
                {
                    double valueSI;
                    // Enum values are taken as their underlying number. Any other value must parse
                    // from its ToString text, which double.TryParse reads in the current culture,
                    // or the check returns without a result.
                    if (value.GetType().IsEnum)
                    {
                        valueSI = Convert.ToDouble(value);
                    }
                    else if (!double.TryParse(value.ToString(), out valueSI))
                    {
                        return ckResult;
                    }
                    ParameterType ptype = ParameterType.Undefined;
                    MeasureUnit measureUnit = null;
                    // Fills in the property's parameter type and the model's unit from its
                    // PropertyInfo. These decide whether the comparison is done with units.
                    DataFilter.GetParameterType(propInfo, ref ptype, ref measureUnit);
                    // With a known parameter type, the rule's number and unit are parsed as a
                    // measure, and the model value is converted into the rule's unit before
                    // comparing. For example, a model value of 1200 in millimetres against a rule
                    // of "1.1" with unit "m" is converted to 1.2, then compared as 1.2 against
                    // 1.1.
                    if (ptype != ParameterType.Undefined) //转换为相同单位再进行比较判断
                    {
                        var type = ptype.ToMeasureType();
                        if (!TextValueParser.Instance.TryParse(expectedValue + av.Unit, type.Value, out MeasureValue parsedVal))
                        {
                            return ckResult;
                        }
                        // The description shows the English text of the rule's parsed unit.
                        unit = parsedVal.Unit.EN;
                        expectedSI = parsedVal.Value;
                        var mvalue = new MeasureValue
                        {
                            Unit = measureUnit,
                            Value = valueSI
                        };
                        if (!mvalue.Convert(parsedVal.Unit, out double target))
                        {
                            return ckResult;
                        }
                        // actual is reused to hold the rule's number, while actualSI holds the
                        // converted model value. Compare below takes the model value first and the
                        // rule value second.
                        actual = expectedSI.Value;
                        actualSI = target;
                    }
                    else
                    {
                        // Without a parameter type no conversion is done, so the model value and
                        // the rule number are compared as raw numbers in whatever units they
                        // carry.
                        if (!double.TryParse(expectedValue, out actual))
                        {
                            return ckResult;
                        }
                        actualSI = valueSI;
                        expectedSI = actual;
                        unit = av.Unit;
                    }
                    ckResult.Result = DoubleExtend.Compare(actualSI.Value, actual, op.Name);
                }
                #region 检查异常
                //检查规则长度单位与模型长度单位是否匹配
                if (actualSI == null || expectedSI == null)
                {
                    return ckResult;
                }
                #endregion
                var result = ckResult.Result ? "满足" : "不满足";
                // Produces text such as "...的...为1.2m，满足>=1.1m的要求". The model value is formatted
                // with at most two decimals and the expected value with default formatting.
                ckResult.Description = $"{entity}的{attributeName}为{actualSI.Value:0.##}{unit}，{result}{op.Name}{expectedSI}{unit}的要求";

                if (options.NeedComponent)
                {
                    IssueAnnotation annotation = null;
                    // Only failing checks ask for an annotation, so only they add an issue
                    // component. A null annotation adds nothing.
                    if (!ckResult.Result)
                    {
                        annotation = AnnotationUtils.GetAnnotation(element, ea, av);
                    }
                    if (annotation != null)
                    {
                        Component issueComponent = IssueModelUtils.GetComponent(ckResult.Result ? ComponentResult.Meet : ComponentResult.Nomeet, element as IDBObject, ckResult.Description, null, annotation);
                        ckResult.Components.Add(issueComponent);
                    }
                }
                return ckResult;
            }
            // Any av.Type other than "string" or "number" is unsupported.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Resolves a rule attribute to a value. For a graphic element, "层数" returns its storey
        /// number and leaves propertyInfo null. Otherwise the property is found by its remapped
        /// display name and read through its real name, so propertyInfo is non-null whenever a
        /// property exists.
        /// </summary>
        private static object GetPropertyValue(object element, string propName, out PropertyInfo propertyInfo)
        {
            object value = null;
            propertyInfo = null;
            var graphicElement = element as GraphicElement;
            if (graphicElement != null && propName == "层数")
            {
                value = StoreyUtils.GetStoreyNo(graphicElement);
            }
            else
            {
                propertyInfo = GetPropertyInfoByDisplayName(element, propName);
                if (propertyInfo != null)
                {
                    value = GetPropertyValue(element, propertyInfo.Name);
                }
            }
            return value;
        }

        /// <summary>
        /// Returns a fresh CheckResult with nothing set.
        /// </summary>
        public static CheckResult CheckEOSOpEA(object element, EOS eos, EntityAttribute ea, Op op, CheckOptions options)
        {
            var ckResult = new CheckResult();
            // 不应该出现
            return ckResult;
        }

        /// <summary>
        /// Returns a fresh CheckResult with nothing set.
        /// </summary>
        public static CheckResult CheckEOSOpEOS(object element, EOS eosLeft, EOS eosRight, Op op, CheckOptions options)
        {
            var ckResult = new CheckResult();
            // 不应该出现
            return ckResult;
        }

        /// <summary>
        /// EOS有AV操作
        /// </summary>
        /// <param name="element"></param>
        /// <param name="eos"></param>
        /// <param name="av"></param>
        /// <param name="op"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static CheckResult CheckEOSOpAV(object element, EOS eos, AttributeValue av, Op op, CheckOptions options)
        {
            var ckResult = new CheckResult();

            #region 布尔值类型判断
            // isRequire marks a boolean rule value. matchResult is what such a rule expects the
            // relation to be. "=" with "true" gives true, "=" with "false" gives false, "!=" with
            // "true" gives false, and "!=" with "false" gives true.
            var isRequire = av.Type == "bool";
            var matchResult = IsEqualString(op.Name) == (av.Name == "true");
            #endregion

            // subEntity and mainEntity are plain names compared against fixed words below, and
            // passed to GetModels.
            var subEntity = eos.SubEntity.GetMainEntity();
            var mainEntity = eos.Entity.GetMainEntity();
            // The EOS operator word picks one branch below. An operator with no branch, or a
            // branch that finds nothing to decide, falls through to the final return with the
            // result untouched.
            var opName = eos.Op.Name;

            #region 属于
            // "属于" tests whether the element belongs to the sub entity. It requires a boolean rule
            // value and a sub entity, and throws otherwise. The sections below are tried in order,
            // and most return as soon as the element or sub entity matches theirs.
            if (opName == "属于")
            {
                if (!isRequire)
                {
                    throw new NotImplementedException();
                }
                if (subEntity == null)
                {
                    throw new NotImplementedException();
                }

                #region 子对象是建筑单体
                //存在子对象是建筑类型的情况，要判断是否是建筑单体类型
                bool isBuilding;
                // When the sub entity is a building category, the check passes if the building's
                // match equals the expected boolean, with every BuildingInformation as related
                // objects. For example, "属于 住宅 = false" on a non-residential building has false
                // equal false and passes.
                var isRequireBuilding = IsRequireBuilding(subEntity, out isBuilding);
                if (isBuilding)
                {
                    if (matchResult == isRequireBuilding)
                    {
                        ckResult.RelatedObjects.AddRange(_data.Get<BuildingInformation>());
                        ckResult.Result = true;
                    }
                    return ckResult;
                }
                #endregion

                #region 子对象是上人平屋顶
                if (subEntity == "上人平屋顶")
                {
                    var roof = element as Roof;
                    if (roof != null)
                    {
                        // The result comes from the roof's name containing the text, without using
                        // matchResult. Non-roof elements return untouched.
                        ckResult.Result = roof.Name.Contains("上人平屋顶");
                    }
                    return ckResult;
                }
                #endregion

                #region 子对象是公共出入口：共通
                if (subEntity == "公共出入口")
                {
                    var entrances = GetModels(subEntity);
                    var stair1 = element as Step;
                    if (stair1 != null)
                    {
                        // Only entrances of the PublicEntrance category are kept and cast to
                        // Space. The stair's position is tested against them, and the raw result
                        // is used without matchResult.
                        var entranceRooms = entrances.Where(e => SpaceUtils.IsGivenSpace(e, SpaceCategory.PublicEntrance)).Cast<Space>().ToList();
                        var result = StairUtils.IsInEntranceExit(stair1, entranceRooms);
                        var not = result ? "" : "不";
                        ckResult.Description = $"{mainEntity}{not}{eos.Op.Name}{subEntity}";
                        ckResult.Result = result;
                    }
                    return ckResult;
                }
                #endregion

                #region 子对象是单面布房、双面布房
                if (subEntity == "单面布房" || subEntity == "双面布房")
                {
                    //RPT1_CS-R9_015 不应采用单面布房的单走道型平面布置形式，可采用双面布房； 
                    var space = element as Space;
                    if (space != null && space.Is(SpaceCategory.GeneralRoom))
                    {
                        // C# evaluates this as (subEntity == "单面布房") == IsAisleOneSideRoom(space).
                        // So "单面布房" passes for a one-sided aisle room, and "双面布房" passes when the
                        // room is not one.
                        ckResult.Result = subEntity == "单面布房" == CheckUtils.IsAisleOneSideRoom(space);
                    }
                    return ckResult;
                }
                #endregion

                #region 子对象是台阶：楼梯的扶手栏杆
                if (subEntity == "台阶")
                {
                    var railingOfStep = element as Railing;
                    if (railingOfStep != null)
                    {
                        //每个楼梯对象都有自己的扶手列表
                        var stepRailings = _data.Get<Step>().FindAll(o => (railingOfStep as HostedElement).HostId == (o as HostedElement).HostId);
                        if (stepRailings.Any())
                        {
                            stepRailings.ForEach(o =>
                            {
                                ckResult.RelatedObjects.Add(o);
                            });
                            ckResult.Result = true;
                        }
                    }
                    return ckResult;
                }
                #endregion

                #region 子对象是阶梯
                var stepOfStair = element as Step;
                if (stepOfStair != null)
                {
                    #region 踏步所在楼梯对象
                    if (subEntity == "阶梯" || subEntity == "楼梯")
                    {
                        // The step's HostId is matched against stair Ids, so a step passes when
                        // its host stair exists in the model.
                        var stairs = _data.Get<Stair>().FindAll(x => x.Id == (stepOfStair as HostedElement).HostId);
                        if (stairs.Any())
                        {
                            ckResult.RelatedObjects.AddRange(stairs);
                            ckResult.Result = true;
                        }
                    }
                    #endregion
                    #region 踏步是否为扇形踏步
                    else if (subEntity == "扇形踏步")
                    {
                        ckResult.Result = StairUtils.CheckScallopedStep(stepOfStair);
                    }
                    #endregion
                    // Any Step element that reaches this point returns here. A Step with a sub
                    // entity other than the three handled stays untouched and never reaches the
                    // sections below.
                    return ckResult;
                }
                #endregion

                #region 子对象是楼梯：踏步/栏杆所在的楼梯
                var railingOfStair = element as Railing;
                if (railingOfStair != null && subEntity == "楼梯")
                {
                    // Same host lookup as for steps, used for railings whose host is a stair.
                    var stairs = _data.Get<Stair>().FindAll(x => x.Id == (railingOfStair as HostedElement).HostId);
                    if (stairs.Any())
                    {
                        ckResult.RelatedObjects.AddRange(stairs);
                        ckResult.Result = true;
                    }
                    return ckResult;
                }
                #endregion

                #region 子对象是楼梯：平台所在的楼梯
                var platform = element as Platform;
                if (platform != null && subEntity == "楼梯")
                {
                    // Same host lookup again, for stair platforms.
                    var stairs = _data.Get<Stair>().FindAll(x => x.Id == (platform as HostedElement).HostId);
                    if (stairs.Any())
                    {
                        ckResult.RelatedObjects.AddRange(stairs);
                        ckResult.Result = true;
                    }
                    return ckResult;
                }
                #endregion

                #region 子对象是剪刀梯
                var stair = element as Stair;
                if (stair != null && subEntity == "剪刀梯")
                {
                    // Only a true IsScissorStair sets Result; matchResult is not consulted.
                    if (StaircaseUtils.IsScissorStair(stair))
                    {
                        ckResult.Result = true;
                    }
                    return ckResult;
                }
                #endregion
                #region 子对象是可容纳担架的电梯
                if (subEntity == "可容纳担架的电梯")
                {//电梯井、电梯间、候梯厅、轿厢、电梯门
                    // Looks through each VirtualElevator for one whose part list holds the
                    // element, picking the list from the main entity's name. Both spellings "侯梯厅"
                    // and "候梯厅" are accepted, and the first hit passes.
                    var veList = GetModels(subEntity);
                    #region 电梯
                    foreach (var item in veList)
                    {
                        VirtualElevator v = item as VirtualElevator;
                        if (v != null)
                        {
                            if (mainEntity == "电梯井" || mainEntity == "电梯间")
                            {
                                if (v.ElevatorRooms.Contains<object>(element))
                                {
                                    ckResult.Result = true;
                                    return ckResult;
                                }
                            }
                            if (mainEntity == "侯梯厅" || mainEntity == "候梯厅")
                            {
                                if (v.LiftHalls.Contains<object>(element))
                                {
                                    ckResult.Result = true;
                                    return ckResult;
                                }
                            }
                            if (mainEntity == "轿厢")
                            {
                                if (v.Elevator == element)
                                {
                                    ckResult.Result = true;
                                    return ckResult;
                                }
                            }
                            if (mainEntity == "电梯门")
                            {
                                if (v.Opening.Contains<object>(element))
                                {
                                    ckResult.Result = true;
                                    return ckResult;
                                }
                            }
                        }
                    }
                    #endregion
                    return ckResult;
                }
                #endregion

                #region 子对象是空间：房间/区域
                //RPT1_CS-R3_016 儿童、老年人全护理型老年人照料设施内每个照料单元的生活用房和公共活动用房之和大于等于300m2时，应分隔成多个不大于300m2的区域 
                //RPT1_CS-R2_053 消防控制室、消防水泵房、裙房及以上部分建筑面积大于1000m2的楼层、消防水泵房宜在地下二层及以上楼层布置
                //RPT1_CS-R9_024 每部楼梯的服务面积不应超过1000m2。
                //RPT1_CS-R4_007 下方含商业的住宅类建筑的汽车库与住宅库之间、汽车库与商业之间均应设置耐火极限大于等于1.5h的防火隔墙和甲级防火门，汽车库部分可不设置自动灭火系统
                var ObjInLeftList = GetModels(subEntity);
                var gc0 = element as GraphicComponent;
                if (gc0 != null)
                {
                    #region 房间边界构件
                    var roomcomp1 = element as RoomSideGraphicElement;
                    if (roomcomp1 != null)
                    {
                        //构件与对象只允许一方的左值或右值为空间，因此以构件为主进行判断：
                        //以左值（传的）对象为主进行遍历：
                        foreach (var item in ObjInLeftList)
                        {
                            Space space0 = item as Space;
                            //如果对象在左值（传的）对象内就返回true
                            if (space0 != null && roomcomp1.ConnectToSpace(space0) == matchResult)
                            {
                                ckResult.RelatedObjects.Add(space0);
                                ckResult.Result = true;
                                return ckResult;
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    #endregion
                    #region 普通构件
                    else
                    {
                        foreach (var item in ObjInLeftList)
                        {
                            Space space0 = item as Space;
                            //如果对象在左值（传的）对象内就返回true
                            if (space0 != null && SpaceUtils.IsInSpace(gc0, space0) == matchResult)
                            {
                                ckResult.RelatedObjects.Add(space0);
                                ckResult.Result = true;
                                return ckResult;
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    #endregion
                }

                #endregion

            }
            #endregion

            #region 位于
            else if (opName == "位于")
            {
                //需要置顶层位置
                if (isRequire)
                {
                    //RPT1_CS-R8_004 每层商业建筑内主要人员使用场所的安全出口不应少于两个
                    if (IsStoreyString(subEntity))
                    {
                        // A boolean "位于" is handled only for the storey name recognised by
                        // IsStoreyString. Any other sub entity falls out untouched. The
                        // description names the actual placement, and Result compares that
                        // placement with the expectation.
                        var ckMeet = IsRequireStorey(subEntity, element as GraphicElement);
                        var not = ckMeet ? "" : "不";
                        ckResult.Description = $"{mainEntity}{not}{eos.Op.Name}{subEntity}";
                        ckResult.Result = matchResult == ckMeet;
                        return ckResult;
                    }
                }
                else
                {
                    #region 房间上下层关系
                    // Non-boolean values naming above or below mean the element must be a room,
                    // otherwise this throws. Its boundary loops and storey number are used to
                    // search the sub entity's rooms on the adjacent storey in the chosen
                    // direction.
                    if (new List<string> { "上方", "上层", "下方", "下层" }.Contains(av.Name))
                    {
                        Space space;

                        if (!SpaceUtils.IsRoom(element, out space))
                        {
                            throw new NotImplementedException();
                        }
                        Storey storey = StoreyUtils.GetStorey(space);
                        if (storey == null)
                        {
                            return ckResult;
                        }
                        // The room's storey number appears in the description as a prefix such as
                        // "3F".
                        int roomStoreyNo = StoreyUtils.GetStoreyNo(storey);
                        List<List<Segment3d>> roomLoops;

                        // The boundary loops are stored as JSON. A parse failure or a room without
                        // a storey returns the result untouched.
                        if (!CurveUtils.ParseBoundLine(JsonConverter.ConvertJsonToBoundaryLoops3d(space.BoundaryLoops), out roomLoops))
                        {
                            return ckResult;
                        }//当前房间轮廓环信息

                        var roomList = GetModels(subEntity);
                        List<Space> roomList2 = new List<Space>();
                        foreach (var room in roomList)
                        {
                            Space room2;
                            if (SpaceUtils.IsRoom(room, out room2))
                            {
                                roomList2.Add(room2);
                            }
                        }//获取所有Space对象

                        bool isUpper = av.Name == "上方" || av.Name == "上层";
                        List<Space> RelatedObjects;
                        var result = CheckUtils.FindDownUpRoomsInRoomLoops(roomLoops, roomStoreyNo, roomList2, out RelatedObjects, isUpper);
                        var entityText = mainEntity;
                        if (result)
                        {
                            ckResult.RelatedObjects.AddRange(RelatedObjects);
                            ckResult.Description = $"{roomStoreyNo}F的{entityText}{eos.Op.Name}{subEntity}的{av.Name}";
                        }
                        else
                        {
                            ckResult.Description = $"{roomStoreyNo}F的{entityText}不{eos.Op.Name}{subEntity}的{av.Name}";
                        }
                        // For non-boolean values the expectation comes from the operator alone:
                        // "=" wants a room found, any other operator wants none.
                        ckResult.Result = result == IsEqualString(op.Name);
                        return ckResult;
                    }
                    #endregion

                    #region 房间内构件
                    //RPT1_CS-R3_024  小型机房、中型机房内设置二氧化碳自动灭火系统
                    //RPT1_CS-R3_025  甲、乙、丙类储藏间设置防火墙
                    //RPT1_CS-R3_026  配电间、弱电间设置防火墙
                    //RPT1_CS-R3_027  经常上人屋面内的水箱、水泵等机房应设喷淋保护

                    if (av.Name == "内部")
                    {
                        // "内部" requires a hosted element and at least one room among the sub
                        // entity's models. The element is inside when one of those rooms has the
                        // element's RoomId. Otherwise this throws below.
                        var innerList = GetModels(subEntity);
                        var host = element as HostedElement;
                        if (host != null)
                        {
                            var isInnerRoom = innerList.Any(x =>
                            {
                                Space space;
                                return SpaceUtils.IsRoom(x, out space);
                            });
                            //指定le对象一定是房间
                            if (isInnerRoom)
                            {
                                var rooms =
                                    innerList.Where(x =>
                                    {
                                        Space space;
                                        return SpaceUtils.IsRoom(x, out space);
                                    }).Cast<Space>().Where(x => x.Id == host.RoomId);
                                var actual = rooms.Any();
                                var entityText = mainEntity;
                                ckResult.Result = actual == IsEqualString(op.Name);
                                if (actual)
                                {
                                    ckResult.RelatedObjects.AddRange(rooms);
                                    ckResult.Description = entityText + eos.Op.Name + subEntity + "的" +
                                                           av.Name;
                                }
                                else
                                {
                                    // When the element is not in a matching room, its actual room
                                    // is still attached as a related object so the report shows
                                    // where it is.
                                    var allRooms = _data.GetRooms();
                                    if (allRooms.Any(x => x.Id == host.RoomId))
                                    {
                                        ckResult.RelatedObjects.AddRange(
                                            allRooms.Where(x => x.Id == host.RoomId));
                                    }
                                    ckResult.Description = entityText + "不" + eos.Op.Name + subEntity + "的" + av.Name;
                                }
                                return ckResult;
                            }
                        }
                        throw new NotImplementedException();
                    }
                    #endregion
                    #region 其他
                    // Any other non-boolean value under "位于" is unsupported.
                    throw new NotImplementedException();
                    #endregion
                }
            }
            #endregion

            #region 设置
            else if (opName == "设置")
            {
                // RPT1_CS-R9_016 宿舍中每4层设置1处公共活动空间
                string setObjectName = mainEntity;
                // "设置" gathers the objects of the sub entity that belong to the element. Element
                // kinds are tried in a fixed order: storey, room, land parcel, pump, suite, step,
                // MEP system, virtual elevator, and then all models. The description uses
                // setObjectName, which starts as the main entity name.
                IEnumerable<object> relatedObjects = Enumerable.Empty<object>();

                var storey = element as Storey;
                if (storey != null)
                {
                    #region 楼层
                    relatedObjects = GetModelsByStorey(subEntity, storey);
                    #endregion
                }
                else
                {
                    Space room;
                    if (SpaceUtils.IsRoom(element, out room))
                    {
                        #region 房间
                        relatedObjects = GetModelsBySpace(subEntity, room);
                        #endregion
                    }
                    else
                    {
                        #region 地块
                        Space landParcel;
                        if (SpaceUtils.IsGivenSpace(element, SpaceCategory.LandParcel, out landParcel))
                        {
                            relatedObjects = GetModelsByUnit(subEntity, landParcel);
                            // For land parcels the models are filtered by GetModelsByUnit, and the
                            // description names the parcel.
                            setObjectName = landParcel.Name;
                        }
                        #endregion
                        else
                        {
                            #region 备用泵：泵
                            var pump = element as Pump;
                            // A pressurizing pump with "备用泵" looks for standby pumps. A matching
                            // pump of another type leaves the list empty, while any other sub
                            // entity moves on to the later element kinds.
                            if (pump != null && subEntity == "备用泵")
                            {
                                if (pump.PumpType == PumpType.Pressurizing)
                                {
                                    relatedObjects = GetStandbyStabilizedPressurePump(pump);
                                }
                            }
                            #endregion
                            else
                            {
                                #region 户型
                                Space suitTypeSpace;
                                if (SpaceUtils.IsGivenSpace(element, SpaceCategory.Suite, out suitTypeSpace))
                                {
                                    relatedObjects = GetModelsBySpace(subEntity, suitTypeSpace);
                                    // For suites the description uses the suite type name instead
                                    // of the main entity.
                                    setObjectName = SuiteTypeUtils.GetSuiteTypeName(suitTypeSpace);
                                }
                                #endregion
                                else
                                {
                                    #region 直跑楼梯的扶手栏杆
                                    var step = element as Step;
                                    // A Step with any sub entity other than "栏杆" keeps the empty
                                    // list, as does an MEP system or a virtual elevator with an
                                    // unhandled sub entity.
                                    if (step != null)
                                    {
                                        if (subEntity == "栏杆")
                                        {
                                            // The "as" conversion turns any model that is not a
                                            // Railing into a null entry in the list passed to
                                            // GetRailings.
                                            var railings = GetModels(subEntity).ToList().ConvertAll(o => o as Railing);
                                            relatedObjects = StairUtils.GetRailings(step, railings);
                                        }
                                    }
                                    #endregion
                                    else
                                    {
                                        #region 消防系统的水泵接合器
                                        var mepSystem = element as MepSystem;
                                        if (mepSystem != null)
                                        {
                                            if (subEntity == "消防水泵接合器")
                                            {
                                                relatedObjects = _data.Get<FirePumpAdapter>().FindAll(x => x.MepSystemId == mepSystem.Id);
                                            }
                                        }
                                        #endregion
                                        else
                                        {
                                            #region 电梯
                                            var virtualElevator = element as VirtualElevator;
                                            if (virtualElevator != null)
                                            {
                                                if (subEntity == "电梯门")
                                                {
                                                    relatedObjects = virtualElevator.Opening;
                                                }
                                                else if (subEntity == "侯梯厅" || subEntity == "候梯厅")
                                                {
                                                    relatedObjects = virtualElevator.LiftHalls;
                                                }
                                                else if (subEntity == "电梯井" || subEntity == "电梯间" || subEntity == "井道")
                                                {
                                                    relatedObjects = virtualElevator.ElevatorRooms;
                                                }
                                                else if (subEntity == "轿厢")
                                                {
                                                    var elevators = new List<Elevator>();
                                                    if (virtualElevator.Elevator != null)
                                                    {
                                                        elevators.Add(virtualElevator.Elevator);
                                                    }
                                                    relatedObjects = elevators;
                                                }
                                            }
                                            #endregion
                                            else
                                            {
                                                relatedObjects = GetModels(subEntity);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (isRequire)
                {
                    //正向描述判断：找到引擎指定的对象的集合是否存在
                    var ckMeet = relatedObjects.Any();
                    var exist = ckMeet ? "有" : "没有";
                    var tipInfo = string.Empty;
                    if (!ckMeet && subEntity == "信报箱")
                    {
                        tipInfo = "，请到总图中查看";
                    }
                    ckResult.Description = $"{setObjectName}{exist}{eos.Op.Name}{subEntity}{tipInfo}";
                    ckResult.RelatedObjects.AddRange(relatedObjects);
                    ckResult.Result = ckMeet == matchResult;
                    return ckResult;
                }
                #region 数目对比
                else if (av.Type == "number")
                {
                    // For a numeric value the objects are counted and compared with the rule
                    // number. For example, 1 object found against ">= 1" passes. A value that does
                    // not parse returns untouched.
                    double num = relatedObjects.Count();
                    double expectNum;

                    if (!double.TryParse(av.Name, out expectNum))
                    {
                        return ckResult;
                    }

                    var ckMeet = DoubleExtend.Compare(num, expectNum, op.Name);
                    var result = ckMeet ? "满足" : "不满足";
                    ckResult.Description = $"{setObjectName}{eos.Op.Name}{num}{av.Unit}{subEntity}，{result}{opName}{op.Name}{expectNum}{av.Unit}{subEntity}的要求";
                    ckResult.RelatedObjects.AddRange(relatedObjects);
                    ckResult.Result = ckMeet;
                    return ckResult;
                }
                #endregion
                #region 其他
                // Other value types under "设置" are unsupported.
                throw new NotImplementedException();
                #endregion
            }
            #endregion

            #region 采用
            else if (opName == "采用")
            {
                // "采用" is handled only for boolean values and stair elements; anything else
                // returns untouched. A sub entity that matches none of the three checks leaves
                // resultBool false and is reported as "没有".
                if (isRequire)
                {
                    var relations = new List<object>();
                    var resultBool = false;

                    #region 螺旋楼梯
                    // RPT1_CS-R9_026 剧场建筑顶部空调机房的设备检修宜采用电梯或螺旋楼梯
                    var stair = element as Stair;
                    if (stair != null)
                    {
                        if (subEntity == "防烟楼梯间" || subEntity == "封闭楼梯间")
                        {
                            // The rooms around the stair are searched for ones that are not of the
                            // required staircase kind, and these are collected as relations. The
                            // check holds when none are found, so an empty room list also counts
                            // as holding.
                            List<Space> stairInRooms;
                            if (!CheckUtils.GetStairInRooms(stair, out stairInRooms))
                            {
                                return ckResult;
                            }

                            if (subEntity == "防烟楼梯间")
                            {
                                relations.AddRange(stairInRooms.FindAll(x => !StaircaseUtils.IsSmokeProofStairCase(x)));
                            }
                            else if (subEntity == "封闭楼梯间")
                            {
                                relations.AddRange(
                                    stairInRooms.FindAll(x => !StaircaseUtils.IsEnclosedStaircase(x)));
                            }
                            resultBool = !relations.Any();
                        }
                        // 螺旋楼梯算法
                        else if (subEntity == "螺旋楼梯")
                        {
                            resultBool = StairUtils.CheckSpiralStair(stair);
                        }
                        else if (subEntity == "扇形踏步")
                        {
                            var scallopedSteps = StairUtils.GetScallopedSteps(stair);

                            // The check holds when any scalloped step exists, and those steps
                            // become related objects.
                            resultBool = scallopedSteps.Any();
                            relations.AddRange(scallopedSteps);
                        }
                    }
                    else
                    {
                        return ckResult;
                    }
                    #endregion
                    var result = resultBool ? "有" : "没有";
                    ckResult.RelatedObjects.AddRange(relations);
                    ckResult.Description = $"{mainEntity}{result}{eos.Op.Name}{subEntity}";
                    ckResult.Result = resultBool == matchResult;
                    return ckResult;
                }
            }
            #endregion

            #region 距../与..高差
            else if (opName == "距...高度" || opName == "与..高差")
            {
                // Because && binds tighter than ||, exactly three main/sub name pairs are
                // accepted. Other pairs fall out untouched.
                if (mainEntity == "住户入口层楼面" && subEntity == "室外设计地面" ||
                    mainEntity == "室外设计地面" && subEntity == "住户入口层楼面" ||
                    mainEntity == "入口处地坪" && subEntity == "室外地面")
                {
                    var groundElevation = BuildingInfoUtils.GetDefaultBuildingInfo(_data).GroundElevation;
                    // The entrance storey height, already divided by 1000, minus the building's
                    // ground elevation gives the height compared against the rule.
                    var height = GetEntranceStoreyHeight() - groundElevation;
                    double result;
                    if (!TextValueParser.Instance.TryParse(av.Name + av.Unit, MeasureType.Length, 1, out result))
                    {
                        return ckResult;
                    }
                    var matched = DoubleExtend.Compare(height, result, op.Name);
                    var isMatched = matched ? "满足" : "不满足";
                    // For example, "距...高度" splits into "距" and "高度", which gives "距" + sub entity
                    // + "的" + "高度" in the description.
                    var eosOpName = SplitEOSOpName(opName, eos.SubEntity.GetMainEntity(), "的");
                    ckResult.Description = $"{mainEntity}{eosOpName}为{UnitUtils.ToMString(height)}，{isMatched}{op.Name}{UnitUtils.ToMString(result)}的要求";
                    ckResult.Result = matched;
                    return ckResult;
                }
            }
            #endregion

            #region 紧邻
            else if (opName == "紧邻")
            {
                Space mainRoom;
                // "紧邻" needs a room element and looks for candidate rooms of the sub entity on the
                // same storey that share a wall with it. Non-room elements return untouched, as
                // does a main room with no walls recorded.
                if (SpaceUtils.IsRoom(element, out mainRoom))
                {
                    var subRooms = GetModels(subEntity).Where(x =>
                    {
                        Space subRoom;
                        return SpaceUtils.IsRoom(x, out subRoom) && StoreyUtils.IsSameStorey(subRoom, mainRoom);
                    }).Cast<Space>();
                    if (!subRooms.Any())
                    {
                        return ckResult;
                    }
                    // ToDictionary throws on duplicate Ids, so room and wall Ids must be unique
                    // here.
                    var roomDic = subRooms.ToDictionary(x => x.Id);
                    var wallDic = _data.Get<Wall>().ToDictionary(x => x.Id);
                    var room2wallDic = CheckUtils.GetWallToSpaceDic();
                    // As used below, wall2roomDic maps a room Id to its wall Ids, and room2wallDic
                    // maps a wall Id to the room Ids on it.
                    var wall2roomDic = CheckUtils.GetSpaceToWallDic();
                    var roomList = new List<Space>();
                    if (!wall2roomDic.ContainsKey(mainRoom.Id))
                    {
                        return ckResult;
                    }
                    foreach (var wallId in wall2roomDic[mainRoom.Id])
                    {
                        if (room2wallDic.ContainsKey(wallId))
                        {
                            // Every wall Id found in the maps must also be a wall in _data, or the
                            // indexer throws.
                            var wall = wallDic[wallId];
                            foreach (var roomId in room2wallDic[wallId])
                            {
                                if (roomDic.ContainsKey(roomId) && CheckUtils.CheckRoomNearby(roomDic[roomId], mainRoom, wall))
                                {
                                    // A room that shares several walls with the main room is added
                                    // once per wall, so roomList may hold duplicates.
                                    roomList.Add(roomDic[roomId]);
                                }
                            }
                        }
                    }
                    if (roomList.Any())
                    {
                        ckResult.Description = $"{mainEntity}紧邻{subEntity}";
                        // The pass flag comes from op.BoolValue instead of matchResult. Found
                        // rooms pass only when it equals true, and no rooms pass only when it
                        // equals false.
                        ckResult.Result = op.BoolValue == true;
                        ckResult.RelatedObjects.AddRange(roomList);
                    }
                    else
                    {
                        ckResult.Description = $"{mainEntity}未紧邻{subEntity}";
                        ckResult.Result = op.BoolValue == false;
                    }
                    return ckResult;
                }
            }
            #endregion

            #region 满足/通至
            //RPT1_CS-R6_001 满足需要连通民用建筑和厂房时，可以连通
            //RPT1_CS-R7_004 自动扶梯或电梯通行至地面层
            else if (opName == "满足" ||
                     opName == "通至" ||
                     opName == "通向")
            {
                //PreSpaceObjects看成左值对象，后面的看成右值对象
                var opList = new List<object>();
                // For "满足" the target word and every "的" are removed from the sub entity before
                // lookup. Find returns the first word in the list that the text contains, so
                // "通向屋面" looks up "屋面".
                if (opName == "满足")
                {
                    //存在通向数目多于一个的情况，需要遍历配置规则中最后一个通向。
                    var targetStrings = new List<string> { "通向", "通至" };
                    var targetString = targetStrings.Find(o => subEntity.Contains(o));
                    var value = targetString == null ? subEntity.Replace("的", "") : subEntity.Replace("的", "").Replace(targetString, "");
                    opList = GetModels(value).ToList();
                }
                else
                {
                    opList = GetModels(subEntity).ToList();

                }

                // Roofs are turned into the spaces that contain them, and lists of spaces are used
                // directly. All is true for an empty list, so an empty list takes the roof branch
                // and yields no rooms, while mixed lists leave preRooms empty.
                var preRooms = new List<Space>();
                //遍历寻找满足的右值对象
                if (opList.All(o => o is Roof))
                {
                    #region opObjects均为屋顶
                    preRooms = _data.Get<Space>().FindAll(o => opList.Any(x => SpaceUtils.IsInSpace(x as Roof, o)));
                    #endregion
                }
                else if (opList.All(o => o is Space))
                {
                    #region opObjects均为Space对象
                    preRooms = opList.ConvertAll(o => o as Space);
                    #endregion
                }
                var ckMeet = false;

                #region 空间对比
                Space room;
                // A staircase space passes when it is among the staircases connected to the target
                // rooms. For "屋面" it must also be on the roof storey or the storey below,
                // otherwise the result is untouched.
                if (SpaceUtils.IsGivenSpace(element, SpaceCategory.Staircase, out room))
                {
                    if (subEntity == "屋面")
                    {
                        var roofStorey = StoreyUtils.GetRoofStorey();
                        var belowStorey = StoreyUtils.GetBelowStorey(roofStorey);
                        if (!StoreyUtils.IsOnStorey(room, roofStorey) && !StoreyUtils.IsOnStorey(room, belowStorey))
                        {
                            return ckResult;
                        }
                    }
                    var ckRooms = StaircaseUtils.IsToSpace(preRooms);

                    var checkStaircases = new List<Space>();
                    ckRooms.ForEach(o => { checkStaircases.AddRange(StaircaseUtils.GetConnectStaircases(o)); });
                    ckMeet = checkStaircases.Contains(room);
                }
                #endregion

                #region 构件对比
                var gc = element as RoomSideGraphicElement;
                if (gc != null)
                {
                    // This runs after the staircase test, so for an element that is also a
                    // RoomSideGraphicElement, this connection test decides ckMeet.
                    ckMeet = preRooms.Any(o => gc.ConnectToSpace(o));
                }
                #endregion
                // Here "不" marks a failed check, not an absent relation, unlike the entrance
                // branch of "属于".
                var result = ckMeet == matchResult ? "" : "不";
                ckResult.Description = $"{mainEntity}{result}{eos.Op.Name}{subEntity}";
                ckResult.Result = ckMeet == matchResult;
                return ckResult;
            }
            #endregion

            #region 向..开启
            else if (opName == "向..开启")
            {
                var opList = GetModels(subEntity);

                var preRooms = new List<Space>();
                var ckMeet = false;

                // The door side is tested only when every model is a Space. Models of another kind
                // leave ckMeet false, and so does an empty model list.
                if (opList.All(o => o is Space))
                {
                    var spaces = opList.ToList().ConvertAll(o => o as Space);
                    var gc0 = element as RoomSideGraphicElement;
                    if (gc0 != null)
                    {
                        preRooms = spaces.FindAll(o => gc0.IsToSpace(o));
                        if (preRooms.Any())
                        {
                            ckMeet = true; //左值对象（房门）与房间有关系；
                        }
                    }
                }

                var ckStatus = ckMeet == matchResult ? "满足" : "不满足";
                // For example, "向..开启" with sub entity X becomes "向X开启", since no text is
                // inserted.
                var eosOpName = SplitEOSOpName(opName, subEntity, string.Empty);
                //ckStatus--满足or不满足；
                //mainEntity--对象
                //eosOpName--向**开启（eos.op.name）；
                ckResult.Description = $"{mainEntity}{ckStatus}{eosOpName}";
                ckResult.Result = ckMeet == matchResult;
                ckResult.RelatedObjects.AddRange(preRooms);
                return ckResult;
            }
            #endregion
            // Reached by operator words with no branch, and by branches that find nothing to
            // decide. The CheckResult comes back as created.
            return ckResult;
        }

        /// <summary>
        /// 将操作符按"."拆分，并在两段之间插入子对象名称
        /// </summary>
        /// <param name="eosOpName"></param>
        /// <param name="eosSubEntity"></param>
        /// <param name="insertStr"></param>
        /// <returns></returns>
        public static string SplitEOSOpName(string eosOpName, string eosSubEntity, string insertStr)
        {
            var eosOpNameString = string.Empty;
            // Splits on ".", dropping empty pieces, so "距...高度" gives exactly "距" and "高度".
            var strArray = eosOpName.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            // Any operator that does not split into exactly two pieces, such as one without dots,
            // yields an empty string.
            if (strArray.Count() == 2)
            {
                eosOpNameString = strArray[0] + eosSubEntity + insertStr + strArray[1];
            }
            return eosOpNameString;
        }
    }
}
