/*
 * Checks mechanical smoke-exhaust ducts for fire dampers in two independent ways and gathers every
 * failure into one issue model. First, ducts are split into vertical risers and horizontal
 * branches by their 3D location. Each branch that shares a duct fitting with a riser needs a fire
 * damper within 500 mm of that riser in plan, unless the branch is reachable through the fitting
 * graph from a duct attached to a same-storey fan. Second, each duct is intersected with the
 * boundaries of same-storey fire-protection spaces, and a damper connected to it must lie within
 * 350 mm of a crossing point.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_51251_2017
{
    //4.4.10条文
    // 排烟管道垂直风管与每层水平风管交接处的水平管段上应设置排烟防火阀。
    [ClauseIndexAttribute(Number = "GB 51251-2017-4.4.10")]
    public class Check4_4_10 : ClauseInspector
    {
        /// <summary>
        /// Returns null when the model has no mechanical smoke-exhaust ducts; otherwise it returns
        /// an IssueModel, which is empty if every check passes.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            //0 检测条目
            var airducts = _data.Get<AirDuct>().FindAll(o => o.MepSystemType == MEPSystemType.MechanismSmokeExhaustSystem);
            if (!airducts.Any())
            {
                return null;
            }

            var issueDic = new IssueDic();

            var valves = _data.Get<Damper>().FindAll(o=> o.DamperType == DamperType.FireDamper);
            // Fans are filtered to the system id of the first exhaust duct in the list, so only
            // that one system's fans can exempt branches.
            var ventilators = _data.Get<IDBModel.DataDefinition.Ventilator>().FindAll(o=> o.MepSystemId == airducts.First().MepSystemId);
            // A branch passes only if its fire damper lies within 500 mm of its junction with the
            // riser, measured in plan.
            var disLimit = 500.0;//mm
            // Connectivity is read only from fittings' connected ids, so the riser-junction check
            // is skipped entirely when there are no smoke-exhaust fittings.
            var fittings = _data.Get<DuctFitting>().FindAll(o => o.MepSystemType == MEPSystemType.MechanismSmokeExhaustSystem);
            if (fittings.Any())
            {
                CheckAirductConnectFireValve(airducts, fittings, valves, ventilators, disLimit, ref issueDic);
            }

            // A connected damper must be strictly closer than this to a boundary crossing point,
            // measured in plan.
            var intLimit = 350.0;//mm
            var spaces = _data.GetSpaces(SpaceCategory.FireProtection);
            if (spaces.Any())
            {
                foreach (var airduct in airducts)
                {
                    var fireProtects = spaces.FindAll(o => StoreyUtils.IsSameStorey(airduct, o));
                    if (fireProtects.Any())
                    {
                        // Only dampers the duct itself connects to can satisfy the crossing check
                        // for that duct.
                        var cFireValves = valves.FindAll(x => airduct.ConnectTo(x));
                        CheckFireValveInFireProtectAreaCrosss(airduct, fireProtects, cFireValves, intLimit, ref issueDic);
                    }
                }
            }

            return new IssueModel(issueDic);
        }

        //排烟管道垂直风管与每层水平风管交接处的水平管段上应设置排烟防火阀。
        private void CheckAirductConnectFireValve(List<AirDuct> airducts, List<DuctFitting> fittings, List<Damper> valves, List<Ventilator> ventilators, double disLimit, ref IssueDic issueDic)
        {
            //竖直风管、水平风管
            var verticalAirducts = new List<AirDuct>();
            var horizontalAirducts = new List<AirDuct>();

            // Ducts whose location can't be parsed are dropped, and sloped ducts land in neither
            // list, so they are never checked as branches or used as risers.
            airducts.ForEach(o =>
            {
                var pts = JsonConverter.ToSegment3d(o.StrLocation);
                if (pts == null)
                {
                    return;
                }

                if (LineUtils.IsVertical(pts))
                {
                    verticalAirducts.Add(o);
                }
                else if (LineUtils.IsHorizontal(pts))
                {
                    horizontalAirducts.Add(o);
                }
            });

            // Adjacency map from fitting id to connected element ids. It is the only graph the
            // junction search uses, so ducts joined without a fitting count as unconnected.
            var cntInfo = new Dictionary<long, List<long>>();
            foreach (var fitting in fittings)
            {
                cntInfo[fitting.Id] = fitting.GetConnectedIds();
            }

            // Example: fitting F with cntInfo[F] = [R, H], where R is vertical, counts as a riser
            // fitting, and the horizontal duct H becomes a branch to check.
            var verticalCntFittings = fittings.FindAll(o => verticalAirducts.Any(x => cntInfo[o.Id].Contains(x.Id)));
            foreach (var horiAirduct in horizontalAirducts.FindAll(o => verticalCntFittings.Any(x => cntInfo[x.Id].Contains(o.Id))))
            {
                var ventilator = ventilators.FindAll(o => StoreyUtils.IsSameStorey(o, horiAirduct));
                // The visited list is created once per branch and shared by the searches from
                // every same-storey fan for that branch.
                var checkedRefConEleIds = new List<long>();
                if (!ventilator.Any(o => {
                    // Takes the first duct connected to the fan; a fan with no connected duct
                    // does not exempt the branch.
                    var verticalAirduct = airducts.Find(x => x.ConnectTo(o));
                    return verticalAirduct != null && CheckCntInfo(verticalAirduct.Id, horiAirduct.Id, cntInfo, ref checkedRefConEleIds);
                }))
                {
                    // Only the first connected fire damper is measured, and a branch with no
                    // connected damper is flagged at once.
                    var cntValve = valves.Find(o => horiAirduct.ConnectTo(o));
                    if (cntValve == null)
                    {
                        SetIssueDic(horiAirduct, ref issueDic);
                        continue;
                    }

                    var valvePt = JsonConverter.ToPoint2d(cntValve.StrLocation).Value;
                    // The junction is the plan point of the riser that shares a fitting with this branch.
                    var cntVerticalAirduct = verticalAirducts.Find(o => verticalCntFittings.Any(x => cntInfo[x.Id].Contains(o.Id) && cntInfo[x.Id].Contains(horiAirduct.Id)));
                    var dis = valvePt.Distance(JsonConverter.ToPoint2ds(cntVerticalAirduct.StrLocation)[0]);
                    // Only distances greater than the limit are flagged. Example: a valve at (0,
                    // 400) with the riser at (0, 0) gives 400 and passes, while (0, 600) gives 600
                    // and fails.
                    if (DoubleExtend.IsGreater(dis, disLimit))
                    {
                        SetIssueDic(horiAirduct, ref issueDic);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Recursive search over the fitting graph. It collects every fitting list that contains
        /// checkId or is keyed by it, and returns true if any list holds findId. Otherwise it
        /// recurses on the unvisited ids in those lists, and returns false once no new ids remain.
        /// Example: with {F1:[A,B], F2:[B,C]}, checkId A and findId C, the first pass finds only
        /// [A,B], then recursion on B reaches [B,C] and returns true.
        /// </summary>
        private bool CheckCntInfo(long checkId, long findId, Dictionary<long, List<long>> cntInfo, ref List<long> checkedRefConEleIds)
        {
            var connectedPts = cntInfo.Select(o =>
            {
                if (o.Value.Contains(checkId) || o.Key.Equals(checkId))
                {
                    return o.Value;
                }
                else
                {
                    return null;
                }
            }).ToList().FindAll(x=> x!= null);

            if (connectedPts.Any(o => o.Contains(findId)))
            {
                return true;
            }
            
            // A lambda can't capture a ref parameter, so the list is copied to a local. It is the
            // same list, so ids marked visited here stay visited for the caller's later searches.
            var checkedIds = checkedRefConEleIds;
            var newCheckIds = new List<long>();
            connectedPts.ForEach(o => {
                var ids = o.FindAll(p => !checkedIds.Contains(p) && !p.Equals(checkId));
                newCheckIds.AddRange(ids);
            });
            if (!newCheckIds.Any())
            {
                return false;
            }
            
            checkedIds.AddRange(newCheckIds);
            return newCheckIds.Any(o => CheckCntInfo(o, findId, cntInfo, ref checkedIds));
        }

        /// <summary>
        /// Every branch failure is filed under case "0" with the same requirement text, and the
        /// branch duct is the reported component.
        /// </summary>
        private void SetIssueDic(AirDuct airduct, ref IssueDic issueDic)
        {
            var strLimit = new Description("排烟管道垂直风管与每层水平风管交接处的水平管段上应设置排烟防火阀",false);
            var strDeLimit = new Description("排烟管道垂直风管与每层水平风管交接处的水平管段上未设置排烟防火阀",false);
            var component = IssueModelUtils.GetComponent(airduct,strDeLimit);
            issueDic.AddComponent(new IssueCaseInfo("0", strLimit), component);
        }

        //排烟管道穿越防火分区处应设置排烟防火阀。
        private void CheckFireValveInFireProtectAreaCrosss(AirDuct airduct, List<Space> fireProtects,List<Damper> valves, double disLimit, ref IssueDic issueDic)
        {
            //相交的pt
            var airductInt = JsonConverter.ToSegment2d(airduct.StrLocation);
            if (airductInt == null)
            {
                return;
            }

            // These are the crossing points of the plan-projected duct with every boundary of the
            // same-storey spaces. A duct that crosses no boundary is not checked.
            var intPts = new List<Point2d>();
            fireProtects.ForEach(o =>
            {
                if (IDBGeometryUtils.GetSpaceBoundarySegment3ds(o, out var boundaryList))
                {
                    if (CheckUtils.CheckOutlinesIntersection(new List<ICurve2d>() { airductInt }, boundaryList.ConvertAll<ICurve2d>(c => c.To2d()), out var intPtTrs))
                    {
                        intPts.AddRange(intPtTrs.Select(c => c.Item3));
                    }
                }
            });
            if (!intPts.Any())
            {
                return;
            }

            // The duct passes if any connected damper is within the limit of any crossing point.
            // Example: a crossing at (1000, 0) and a damper at (1200, 0) give 200 < 350, which
            // passes.
            if (!valves.Any(o =>
            {
                var valveLocPt = JsonConverter.ToPoint2d(o.StrLocation).Value;
                return intPts.Any(x => DoubleExtend.IsLess(x.Distance(valveLocPt), disLimit));
            }))
            {
                var strLimit = new Description("排烟管道穿越防火分区处应设置排烟防火阀", false);
                var strDeLimit = new Description("排烟管道穿越防火分区处未设置排烟防火阀", false);
                var component = IssueModelUtils.GetComponent(airduct, strDeLimit);
                issueDic.AddComponent(new IssueCaseInfo("0", strLimit), component);
            }
        }
    }
}
