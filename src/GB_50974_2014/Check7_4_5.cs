/*
 * Checks that each fire elevator front room holds a hydrant. It returns null when there are no
 * such rooms. For each front room, hydrants on the same storey are tested against the room's 2D
 * boundary: either the location point is inside it, or a vertex of the hydrant's oriented bounding
 * box is beside it within MathConst.Tolerance. A room that no hydrant meets is recorded as a
 * failure naming its storey number. Rooms that pass produce nothing.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    [ClauseIndex(Number = "GB 50974-2014-7.4.5")]
    public class Check7_4_5 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            List<Space> fireElevatorFrontRooms = FrontRoomUtils.GetFireElevatorFrontRoom();
            if (!fireElevatorFrontRooms.Any()) return null;
            List<Hydrant> hydrants = _data.Get<Hydrant>();
            // Each hydrant's oriented bounding box is computed once up front and reused for every
            // front room.
            Dictionary<long, MinBoundingBox2d> bb2ds = hydrants.ToDictionary(x => x.Id, x => x.GetOMBB());
            var description1 = new Description("消防电梯前室未设置消火栓");
            foreach (Space fireElevatorFrontRoom in fireElevatorFrontRooms)
            {
                BoundarySurface2d boundary = BoundarySurface2dUtils.GetSpaceBoundary(fireElevatorFrontRoom);
                bool flag = false;
                foreach (Hydrant hydrant in hydrants)
                {
                    // Hydrants on other storeys are skipped before any geometry test runs.
                    if (hydrant.StoreyId != fireElevatorFrontRoom.StoreyId)
                    {
                        continue;
                    }

                    // The cheaper point-in-surface test runs first. The bounding-box test only
                    // catches hydrants whose location lies outside the room, such as ones set
                    // against or into its wall.
                    if (hydrant.StrLocation.ToPoint2d().Value.IsPointInsideSurface(boundary))
                    {
                        flag = true;
                        break;
                    }
                    // One box vertex within tolerance of the boundary is enough for the room to
                    // count as having a hydrant.
                    if (bb2ds[hydrant.Id].GetVertices().Any(x => BoundarySurface2dUtils.IsPointBesideSurface(x, boundary, MathConst.Tolerance)))
                    {
                        flag = true;
                        break;
                    }
                }

                // flag remains false only when no hydrant on the room's storey passes either test.
                if (!flag)
                {
                    Storey storey = fireElevatorFrontRoom.GetStorey();
                    var description2 = new Description($"{storey.GetStoreyNo()}层消防电梯前室未布置消火栓");
                    var component = IssueModelUtils.GetComponent(fireElevatorFrontRoom, description2);
                    issueDic.AddComponent(new IssueCaseInfo("2", description1), component);
                }
            }
            return new IssueModel(issueDic);
        }
    }
}
