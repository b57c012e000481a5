/*
 * Runs rule-based inspections and turns their outcomes into issue components. Inspect hands each
 * sub-item of an inspection rule to Execute, and all sub-items share one issue dictionary. For
 * every rule with a non-empty Then clause, Execute evaluates the If clause against each model of
 * the rule's main entity, either directly or through related objects that a belongs-to LOR built
 * by CreateDefaultLOR finds. Models that pass If then have their Then clause evaluated the same
 * way. Every single check goes through CheckLOR, and the resulting descriptions, related objects
 * and components are added per model under an issue case built once per sub-item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    [ClauseIndex(Number = "FENBEVO.IDBAlgorithm-CheckByRule")]
    public class CheckByRule : ClauseInspector
    {
        /// <summary>
        /// Sub-item rules are used as stored; a null or empty list is tolerated by Execute.
        /// </summary>
        private List<Rule> MapRules(SubItem item)
        {
            return item.RuleItems;
        }

        /// <summary>
        /// Sub-items are processed in order into one shared dictionary, so components from every
        /// sub-item end up in the single returned model.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();
            foreach (var subItem in _rule.SubItems)
            {
                this.Execute(subItem, _data, issueDic);
            }
            // The second argument is always null here; every result travels in the issue
            // dictionary.
            return new IssueModel(issueDic, null);
        }

        // 判断表达式的左值，是否由 "任一" 实体对象，执行 op "满足" 之动作
        // 若是，有效的左值会被回填到 entity 中，方法返回：true
        // 若不是，entity 置空，方法返回：false
        private bool IsAnyClause(LOR lor, out string entity)
        {
            // Set before any test so the out value is defined on the false path too.
            entity = string.Empty;
            var eos = lor.Left as EOS;
            // A null or non-EOS left side is never treated as an "任一" clause.
            if (eos != null && eos.SubEntity.GetMainEntity() == "任一" &&
                eos.Op.Name == "满足")
            {
                entity = eos.Entity.GetMainEntity();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Evaluates all rules of one sub-item and adds the components of every qualifying model to
        /// issueDic; models whose If clause fails add nothing.
        /// </summary>
        private void Execute(SubItem item, IDataFilter _data, IssueDic issueDic)
        {
            var rules = this.MapRules(item);
            if(rules == null || !rules.Any()) //没有构件规则仍返回空正常处理
            {
                return;
            }
            // Built once per sub-item and shared by all its rules and models; only its LegendId is
            // overwritten later, per model.
            var issueCaseInfo = this.CreateIssueCaseInfo(item);
            foreach (var rule in rules)
            {
                // Must run before If and Then are read, since all later checks treat clause values
                // as LORs.
                rule.ConvertClauseValue2LOR();
                var then = rule.Then;
                // A rule without a Then clause has nothing to report, so it is skipped entirely
                // rather than producing empty components.
                if (this.IsClauseEmpty(then))
                {
                    continue;
                }

                var If = rule.If;
                // An empty If clause leaves checkResult at true, so every model of the main entity
                // goes straight to Then.
                var isEmptyClause = this.IsClauseEmpty(If);

                string mainEntity = string.Empty;
                // Rules whose main entity cannot be resolved are skipped, because models are
                // fetched by that entity.
                if (!EntityPair.GetMainEntity(rule, ref mainEntity))
                {
                    continue;
                }

                // Collects the entities named by "任一" clauses so the related-object loop below can
                // switch from all-must-pass to any-may-pass for them.
                var anyEntityList = new List<string>();
                if (!isEmptyClause)
                {
                    foreach (var lor0 in If.Values)
                    {
                        string entity;
                        if (this.IsAnyClause(lor0, out entity))
                        {
                            anyEntityList.Add(entity); // 实体左值，将有效性判定转换到集合实体上
                        }
                    }
                }

                var modelList = RuleUtils.GetModels(mainEntity);
                foreach (var model in modelList)
                {
                    // Stays true unless an evaluated If clause fails; a clause list made only of
                    // "任一" clauses also leaves it true.
                    bool checkResult = true;
                    var isPassed = ComponentResult.True;
                    var description = new Description();
                    var relatedObjects = new List<object>();
                    if (!isEmptyClause)
                    {
                        foreach (var lor in If.Values)
                        {
                            string entity;
                            if (this.IsAnyClause(lor, out entity))
                            {
                                continue; // Skip case for any clause
                            }

                            var result = false;
                            // Clauses on the main entity are checked on the model itself; clauses
                            // on another entity are checked on the objects linked to the model.
                            var entityInLOR = EntityPair.GetMainEntity(lor);
                            if (entityInLOR == mainEntity)
                            {
                                result = CheckLOR(model, lor, CheckOptions.If, 
                                    out var checkResult0);
                                description.Append(checkResult0.Description, 
                                    description.IsValid() ? Separator.Space : Separator.None);
                            }
                            else // 查找模型单元关联的所有实体左值，如单元内的构件列表
                            {
                                // First the link itself is checked (for example whether the other
                                // entity belongs to this model), which also yields the related
                                // objects to test.
                                var defaultLor = this.CreateDefaultLOR(mainEntity, entityInLOR);
                                result = CheckLOR(model, defaultLor, CheckOptions.If, 
                                    out var checkResult0);
                                relatedObjects.AddRange(checkResult0.RelatedObjects);

                                if (result)
                                {
                                    // The break rule gives "all" semantics normally and "any"
                                    // semantics for 任一 entities. Example with related objects A,
                                    // B, C: normally A passes and B fails, so the loop stops with
                                    // false. For 任一, A fails and B passes, so it stops with true.
                                    // If no object triggers the break, the last object's result
                                    // stands.
                                    bool isAnyEntity = anyEntityList.Contains(entityInLOR);
                                    if (isAnyEntity)
                                    {
                                        // For a 任一 entity, every related object gathered so far is
                                        // discarded, including those from earlier clauses.
                                        relatedObjects.Clear();
                                    }
                                    // If the link check returns no related objects, result keeps
                                    // the true value of the link check.
                                    foreach (var relatedObj in checkResult0.RelatedObjects)
                                    {
                                        result = CheckLOR(relatedObj, lor, 
                                            CheckOptions.If, out var checkResult1);
                                        description.Append(checkResult1.Description, 
                                            description.IsValid() ? Separator.Space : Separator.None);
                                        if (isAnyEntity == result)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }

                            string op = If.GetFirstOrDefaultOp();
                            // Evaluation short-circuits on the first clause that decides the whole
                            // If under its joining op. If no clause decides it, the last clause's
                            // result stands: true for "and", false for "or".
                            checkResult = result;
                            if ((result && op == "or") || (!result && op == "and"))
                            {
                                break;
                            }
                        }
                    }

                    // shortcut to exit to save processing time
                    if (!checkResult)
                    {
                        // A failing If means the model yields no component at all, not even a
                        // failed one.
                        continue;
                    }

                    // Snapshot of the If description only, taken before Then text is appended; it
                    // later prefixes each component's own description.
                    Description commonDescription = new Description(description.ToString(), false);

                    // Then clause
                    var allComponents = new List<Component>();
                    LegendId? legendId = null;
                    if (!IsClauseEmpty(then))
                    {
                        // Declared outside the loop so that a Then clause on another entity can
                        // reuse the related objects found by an earlier main-entity Then clause.
                        CheckResult checkResult1 = new CheckResult();
                        Description commonChecktResultDecr = new Description();
                        foreach (var lor in then.Values)
                        {
                            string entity = EntityPair.GetMainEntity(lor);
                            var result = true;
                            if (entity == mainEntity)
                            {
                                result = CheckLOR(model, lor, CheckOptions.Then, 
                                    out checkResult1);
                                relatedObjects.AddRange(checkResult1.RelatedObjects);
                                commonChecktResultDecr.Append(checkResult1.Description,
                                    commonChecktResultDecr.IsValid() ? Separator.Space : Separator.None);
                            }
                            else // assignment of AE entity attribute
                            {
                                // Related objects collected so far are dropped; only the Then
                                // outcome below decides what is reported.
                                relatedObjects.Clear();

                                Description tempChecktResultDecr = new Description();
                                // Every related object must pass this If-style check. The first
                                // failure is reported alone, with its description and as the only
                                // related object.
                                foreach (var relatedModel in checkResult1.RelatedObjects)
                                {
                                    if (!CheckLOR(relatedModel, lor, CheckOptions.If, 
                                        out var checkResult2))
                                    {
                                        commonChecktResultDecr.Append(checkResult2.Description,
                                            commonChecktResultDecr.IsValid() ? Separator.Space : Separator.None);
                                        relatedObjects.Add(relatedModel);
                                        result = false;
                                        break;
                                    }
                                    tempChecktResultDecr.Append(checkResult2.Description,
                                        tempChecktResultDecr.IsValid() ? Separator.Space : Separator.None);
                                }
                                // When all objects pass, their collected descriptions and the full
                                // related-object list are kept together.
                                if (result)
                                {
                                    commonChecktResultDecr.Append(tempChecktResultDecr,
                                        commonChecktResultDecr.IsValid() ? Separator.Space : Separator.None);
                                    relatedObjects.AddRange(checkResult1.RelatedObjects);
                                }
                            }

                            // The legend and components come from the most recent main-entity
                            // check, so the last evaluated Then clause decides the legend.
                            legendId = checkResult1.LegendId;
                            var components = checkResult1.Components ?? new List<Component>();
                            if (components.Count > 0)
                            {
                                allComponents.AddRange(components);
                            }
                            // The first failing Then clause marks the model as failed and stops
                            // further Then clauses.
                            if (!result)
                            {
                                isPassed = ComponentResult.False;
                                break;
                            }
                        }
                        description.Append(commonChecktResultDecr,
                            description.IsValid() ? Separator.Space : Separator.None);

                        // Outside AutoCAD, building information objects are excluded from the
                        // related list. Entries that are not IDBObject become null through the
                        // cast.
                        bool isFromAutoCAD = CheckUtils.IsFromAutoCAD();
                        var allObjects = relatedObjects.Select(x => x as IDBObject);
                        if (!isFromAutoCAD)
                        {
                            allObjects = allObjects.Where(o => !(o is BuildingInformation)).ToList();
                        }

                        // Building info report case
                        if (!allComponents.Any())
                        {
                            // Without checker components, a single component is produced only when
                            // there is description text. It is tied to the model if that is an
                            // IDBObject, otherwise to the default building info.
                            if (description.IsValid())
                            {
                                IDBObject fakeObj = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
                                var obj = model as IDBObject;
                                if (obj != null)
                                {
                                    fakeObj = obj;
                                }
                                var component = IssueModelUtils.GetComponent(isPassed,
                                    fakeObj, description, allObjects, null);
                                allComponents.Add(component);
                            }
                        }
                        // Components list report case
                        else if (commonDescription.IsValid())
                        {
                            // Each component gets the If description prefixed to its own and, when
                            // any exist, keys for every related object.
                            foreach (var component in allComponents)
                            {
                                Description localDescription = new Description(commonDescription.ToString(), false);
                                localDescription.Append(component.Description, Separator.Space);
                                component.Description = localDescription.ToString();
                                if (allObjects.Any())
                                {
                                    // Existing related keys are kept; new keys are appended.
                                    component.RelatedComponents = component.RelatedComponents ?? new List<ComponentKey>();
                                    foreach (var obj in allObjects)
                                    {
                                        var componentKey = IssueModelUtils.GetComponentKey(obj, isFromAutoCAD);
                                        component.RelatedComponents.Add(componentKey);
                                    }
                                }
                            }
                        }

                        // Falls back to the original legend when no main-entity Then check set
                        // one.
                        issueCaseInfo.LegendId = legendId ?? LegendId.Original;
                        foreach (var component in allComponents)
                        {
                            issueDic.AddComponent(issueCaseInfo, component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the LOR "mainEntity &lt;op&gt; currentEntity = true" used to find the objects of
        /// currentEntity linked to a model of mainEntity; the default op is "属于"/belongTo.
        /// </summary>
        private LOR CreateDefaultLOR(string mainEntity, string currentEntity)
        {
            var result = new LOR();
            EOS eos = new EOS { Op = new Op { Name = "属于", Type = "belongTo" } };
            // For these entity pairs the roles are swapped, so the link is tested in the other
            // direction. After the swap the second rule below cannot match.
            if (mainEntity == "住宅" || mainEntity == "建筑单体")
            {
                //设备距出入口楼面高度
                if (currentEntity == "室外设计地面" || currentEntity == "住户入口层楼面")
                {
                    string temp = currentEntity;
                    currentEntity = mainEntity;
                    mainEntity = temp;
                }
            }
            // For a door inside a unit, the op "设置"/take is used instead of belongTo.
            if (mainEntity == "单元" || mainEntity == "楼层单元")
            {
                //3.7.3、3.7.10条文
                if (currentEntity == "户门")
                {
                    eos.Op = new Op { Name = "设置", Type = "take" };
                }
            }
            eos.Entity = new EntityObject { Entity = mainEntity };
            eos.SubEntity = new EntityObject { Entity = currentEntity };
            result.Left = eos;
            result.Op = new Op { Name = "=", Type = "compare_op" };
            // The right side is the literal "true" typed as bool, so the check passes exactly when
            // the relation holds.
            result.Right = new AttributeValue { Name = Boolean.TrueString.ToLower(), Type = "bool" };
            return result;
        }

        private bool IsClauseEmpty(Clause clause)
        {
            if (clause == null)
            {
                return true;
            }
            return !clause.HasValue();
        }

        private IssueCaseInfo CreateIssueCaseInfo(SubItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            Description description = new Description(item.Content, false);
            // A missing issue level defaults to "0"; the sub-item content becomes the case
            // description.
            return new IssueCaseInfo(item.IssueLevel ?? "0", description);
        }
        

        /// <summary>
        /// Shared entry point for every single LOR check. A null options argument throws; outResult
        /// is never null on return, so callers can read its description and related objects without
        /// testing.
        /// </summary>
        public static bool CheckLOR(object element, LOR lor, CheckOptions options, out CheckResult outResult)
        {
            if (options == null)
            {
                throw new ArgumentNullException("CheckOptions");
            }

            outResult = null;
            ILORChecker lorChecker;

            // Predefined ILOR implementation obeys specific extension rules
            if (PredefLORChecker.Match(element, lor, out lorChecker))
            {
                // A matching predefined checker fully handles the check, and the default checker
                // is then not consulted.
                outResult = lorChecker.Check(element, lor, options);
                outResult = outResult ?? new CheckResult();
                return outResult.Result;
            }

            // Default ILOR implementation handles all other cases before rules defined
            lorChecker = DefaultLORChecker.GetInstance();
            // A null checker result becomes an empty CheckResult, whose Result is what this method
            // returns.
            outResult = lorChecker.Check(element, lor, options);
            outResult = outResult ?? new CheckResult();
            return outResult.Result;
        }
    }
}
