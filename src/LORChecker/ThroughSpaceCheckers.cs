/*
 * Decides whether a space passes through another kind of space (穿越), or whether a graphic element
 * crosses a named space type (跨越). The description states the measured outcome. Result compares
 * that outcome with the expectation derived from the operator and attribute value, so an expected
 * "does not" passes when nothing is found.
 */
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.LORChecker
{
    public class ThroughSpaceCheckers : EOSOpAVChecker
    {
        /// <summary>
        /// No entity relation is declared, so matching rests entirely on Match.
        /// </summary>
        public override EOSRelation EntityRelation => null;
        protected override bool Match(object element, EOS eos, AttributeValue av)
        {
            return ((element is Space) && ((OpTriple)eos).Op.Name == "穿越") || ((element is GraphicElement) && ((OpTriple)eos).Op.Name == "跨越");
        }
        protected override CheckResult Check(object element, EOS eos, AttributeValue av, Op op, CheckOptions options)
        {
            string entityName = eos.Entity.GetMainEntity();
            string subEntityName = eos.SubEntity.GetMainEntity();
            string operatorName = ((OpTriple)eos).Op.Name;
            bool opResult = RuleUtils.IsEqualString(op.Name) == (av.Name == "true");
            CheckResult result = new CheckResult();

            List<IDBObject> IDBObjects = new List<IDBObject>();

            bool checkResult = false;

            Space space = element as Space;
            if (space != null)
            {
                var spaceBoundry = BoundarySurface2dUtils.GetSpaceBoundary(space);
                if (spaceBoundry == null)
                {
                    // With no boundary, the empty CheckResult is returned unchanged.
                    return result;
                }
                var boundaryCurves = spaceBoundry.GetBoundarySurface2dCurves();

                // Candidates exclude rooms that share any category with the space, as well as any
                // space in the ROOM category. The first candidate on the same storey whose
                // boundary contains every curve of this space's boundary is taken as the
                // containing space.
                var rooms = GlobalDataFilter._data.GetRooms().FindAll(o => !o.IsOneOf(space.GetCategories().ToArray()) && !o.Is(SpaceCategory.ROOM));
                foreach (var tempSpace in rooms)
                {
                    if (!space.IsSameStorey(tempSpace)) continue;
                    var roomBoundary = BoundarySurface2dUtils.GetSpaceBoundary(tempSpace);
                    if (roomBoundary == null || !boundaryCurves.All(o => roomBoundary.Contains(o))) continue;
                    checkResult = true;
                    IDBObjects.Add(tempSpace);
                    break;
                }
            }
            else
            {
                GraphicElement graphicElement = element as GraphicElement;
                if (graphicElement != null)
                {
                    var models = RuleUtils.GetModels(subEntityName);
                    foreach (var tempSpace in models)
                    {
                        if (!(tempSpace is Space s)) continue;
                        // A space counts when the element crosses its boundary, and the first such
                        // space ends the search.
                        if (!models.Any(e => SpaceUtils.IsCrossSpaceBoundary(graphicElement, s))) continue;
                        checkResult = true;
                        IDBObjects.Add(s);
                        break;
                    }
                }
            }

            var strCheck = checkResult ? "" : "不";
            result.Description = $"{entityName}{strCheck}{operatorName}{subEntityName}";
            // For example, when nothing is found and opResult is false, Result is true.
            result.Result = checkResult == opResult;
            result.RelatedObjects.AddRange(IDBObjects);
            return result;
        }
    }
}
