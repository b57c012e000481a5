/*
 * Checks a storey's clear height against a numeric minimum. First, the storey's Height is compared
 * with the converted value, and a component is added when it is lower. Then every room on that
 * storey is checked by CheckUtils.CheckSpacesLimitHeight against the beams and slabs that reduce
 * clear height, using surface vertices prepared once before the loop. Room issues are gathered in
 * an IssueDic and copied into the result. Any failure, of the storey or of a room, makes the
 * result fail.
 */
using System;
using System.Collections.Generic;
using FENBEVO.DesignRule;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;

namespace FENBEVO.IDBAlgorithm
{
    public class StoreyHeightChecker : EAOpAVChecker
    {
        public override List<string> Entities { get; } = new List<string> {"楼层"};

        public override List<string> Attributes { get; } = new List<string> {"净高"};

        public override Type ParentType => typeof(Storey);

        protected override bool Match(object element, EntityAttribute ea, AttributeValue av)
        {
            var res = element is Storey && ea.Attribute == "净高";
            res = res && av.Type == "number";
            return res;
        }

        protected override CheckResult Check(object element, EntityAttribute ea, AttributeValue av, Op op,
            CheckOptions options)
        {
            var res = new CheckResult();
            double value;
            var isParseSuccess = double.TryParse(av.Name, out value);
            if (!isParseSuccess)
            {
                return res;
            }

            MeasureUnit mu = MeasureUnitFactory.GetUnit(MeasureType.Length, av.Unit);
            double originHeight;
            // The rule value is converted with 2 as the target argument. An unknown unit or failed
            // conversion returns the result without Result set.
            if (mu == null ||!MeasureValue.Convert(mu, value, 2, out originHeight))
            {
                return res;
            }
            // 净高是要减去梁/板几何投影面积重叠的部分（与层高不同）
            
            var netHeightBeamsAndSlabs = CheckUtils.GetNetHeightRelatedElements();
            var allBeamsAndSlabs = CheckUtils.GetAllHorizontalObjs();

            // Vertices are gathered once, the net-height set with a -Z direction and the full set
            // with +Z, and then reused for every room.
            CheckUtils.GetObjsSurfaceVertices3ds(netHeightBeamsAndSlabs, Vector3d.BasisZ * -1d, out var netAllSurfaceVertices3ds);
            CheckUtils.GetObjsSurfaceVertices3ds(allBeamsAndSlabs, Vector3d.BasisZ, out var allDownSurfaceVertices3ds);

            var isMatch = false;
            var targetStorey = element as Storey;
            // If the element is not a Storey, isMatch stays false and the result fails with only
            // the summary description.
            if (targetStorey != null) 
            {
                isMatch = true;
                // The storey's own height is compared only with "<", whatever op.Name says.
                if (targetStorey.Height < originHeight)
                {
                    isMatch = false;
                    Description storeyDesc = new Description($"{ea.Entity}的楼层标高差为{UnitUtils.Mm2MString(targetStorey.Height, 1)}，小于规范规定的{UnitUtils.Mm2MString(originHeight, 1)}", false);
                    var component = IssueModelUtils.GetComponent(targetStorey, storeyDesc);
                    res.Components.Add(component);
                }

                var storeyIssueDic = new IssueDic();
                
                Description desc = new Description($"{ea.Entity}的{ea.Attribute}应{op.Name}{UnitUtils.Mm2MString(originHeight, 1)}", false);
                var rooms = DataFilterExtension4Space.GetRooms(GlobalDataFilter._data);
                var checkSpaces = rooms.FindAll(o => o.StoreyId == targetStorey.Id);
                foreach (var checkSpace in checkSpaces)
                {
                    // isMatch sits on the right of &&, so every room is still checked and records
                    // its issues after an earlier failure. A room fails when
                    // CheckSpacesLimitHeight returns true.
                    isMatch = !CheckUtils.CheckSpacesLimitHeight(checkSpace, allBeamsAndSlabs, netHeightBeamsAndSlabs, allDownSurfaceVertices3ds, netAllSurfaceVertices3ds, originHeight, (int)UnitDecimalLength.DecimalMillimeter, desc, ea.Entity, ref storeyIssueDic) && isMatch;
                }
                // The issue cases of all of the storey's rooms are flattened into the result's
                // components.
                foreach (var issueCase in storeyIssueDic.GetIssueCases(null))
                {
                    res.Components.AddRange(issueCase.Components);
                }
            }

            var flag = isMatch ? "满足" : "不满足";
            // The summary description is written for both outcomes.
            res.Description = $"{ea.Entity}的{ea.Attribute}{flag}{op.Name}{UnitUtils.Mm2MString(originHeight, 1)}的要求";
            res.Result = isMatch;
            return res;
        }
    }
}
