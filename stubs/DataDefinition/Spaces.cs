// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): storeys, spaces (rooms,
// corridors, staircases, suites, ...) and the groups and relations between them.
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using Newtonsoft.Json.Linq;

namespace FENBEVO.IDBModel.DataDefinition
{
    /// <summary>A storey of the building.</summary>
    public class Storey : IDBRoot
    {
        public string StoreyName { get; set; }

        /// <summary>1, 2, ... above ground; -1, -2, ... below.</summary>
        public int StoreyNo { get; set; }

        /// <summary>Elevation of the finished floor, in millimetres.</summary>
        public double Elevation { get; set; }

        /// <summary>Elevation of the structural floor, in millimetres.</summary>
        public double StructElevation { get; set; }

        /// <summary>Storey height, in millimetres.</summary>
        public double Height { get; set; }

        public int GetStoreyNo()
        {
            return StoreyNo;
        }

        public bool IsUndergroundStorey()
        {
            return StoreyNo < 0;
        }

        /// <summary>Whether <paramref name="below"/> is the storey right below this one.</summary>
        public bool IsBelowStorey(Storey below)
        {
            if (below == null)
            {
                return false;
            }
            var next = IDBCommon.GlobalDataFilter._data?.Get<Storey>()
                .Where(s => s.Elevation < Elevation)
                .OrderByDescending(s => s.Elevation)
                .FirstOrDefault();
            return next != null && next.Id == below.Id;
        }

        public override string GetDisplayName()
        {
            return string.IsNullOrEmpty(StoreyName) ? UserLabel : StoreyName;
        }
    }

    /// <summary>A space of a storey: a room, a corridor, a staircase, a suite, ...</summary>
    public class Space : GraphicElement
    {
        /// <summary>Categories of spaces that gather rooms (suites, compartments, units, ...).</summary>
        private static readonly SpaceCategory[] Aggregates =
        {
            SpaceCategory.SuiteType, SpaceCategory.Suite, SpaceCategory.SUITE, SpaceCategory.SuiteT,
            SpaceCategory.ResidentialSuite, SpaceCategory.PrivateSuiteType, SpaceCategory.FireCompartment,
            SpaceCategory.FireProtect, SpaceCategory.FIREPROTECT, SpaceCategory.CoreTubeTemp,
            SpaceCategory.FireArea, SpaceCategory.FireProofZone, SpaceCategory.SmokeArea,
            SpaceCategory.BuildingUnit, SpaceCategory.LandParcel, SpaceCategory.Architecture,
        };

        /// <summary>The space's main category.</summary>
        public SpaceCategory SpaceCategory { get; set; }

        private List<string> _spaceCategories = new List<string>();

        /// <summary>Further categories of the space, each by its number (a name given is kept as its number).</summary>
        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace)]
        public List<string> SpaceCategories
        {
            get => _spaceCategories;
            set => _spaceCategories = value?.Select(c => System.Enum.TryParse(c, out SpaceCategory category) ? ((int)category).ToString() : c).ToList();
        }

        public string Number { get; set; }

        /// <summary>Floor area, in square metres.</summary>
        public double Area { get; set; }

        /// <summary>Further data of the space by the name of its type (e.g. "FirePoolInfo": {...}).</summary>
        public Dictionary<string, JObject> ExtendProperties { get; set; } = new Dictionary<string, JObject>();

        /// <summary>The space's further data of type <typeparamref name="T"/>, or null when it has none.</summary>
        public T GetExtendProperty<T>() where T : class
        {
            return ExtendProperties.TryGetValue(typeof(T).Name, out var data) ? data.ToObject<T>() : null;
        }

        /// <summary>The main category and the further ones, each once.</summary>
        public List<SpaceCategory> GetCategories()
        {
            var categories = new List<SpaceCategory> { SpaceCategory };
            foreach (var name in SpaceCategories ?? new List<string>())
            {
                if (System.Enum.TryParse(name, out SpaceCategory category))
                {
                    categories.Add(category);
                }
            }
            return categories.Distinct().ToList();
        }

        public bool Is(SpaceCategory category)
        {
            return GetCategories().Contains(category);
        }

        public bool IsOneOf(params SpaceCategory[] categories)
        {
            return categories.Any(Is);
        }

        /// <summary>Whether the space is a room: every space is but those that gather rooms.</summary>
        public bool IsRoom()
        {
            return !IsOneOf(Aggregates);
        }

        /// <summary>Whether the collecting well drains the space: it stands in the space's outline, on its storey.</summary>
        public bool ConnectToDrainage(CollectingWell well)
        {
            return Holds(well);
        }

        /// <summary>Whether the pump serves the space: it is in the space's room, or stands in its outline on its storey.</summary>
        public bool PumpConnectToSpace(Pump pump)
        {
            return pump != null && (pump.RoomId == Id || Holds(pump));
        }

        private bool Holds(GraphicElement element)
        {
            var location = element == null ? null : ToLocationPoints(element.StrLocation);
            var boundary = location == null || location.Count == 0 || !IsSameStorey(element) ? null : GetSpaceBoundary();
            return boundary != null && boundary.Contains(new Point2d(location[0].X, location[0].Y));
        }

        /// <summary>The space's outline in plan: the first loop bounds it, the others are holes.</summary>
        public BoundarySurface2d GetSpaceBoundary()
        {
            var loops = GetBoundaryLoops()
                .Select(loop => loop.Select(c => c.ToCurve2d()).Where(c => c != null).ToList())
                .Where(loop => loop.Count > 0)
                .ToList();
            if (loops.Count == 0)
            {
                return null;
            }
            var boundary = ToSurface(loops[0]);
            foreach (var hole in loops.Skip(1))
            {
                boundary.AddHole(ToSurface(hole));
            }
            return boundary;
        }

        private static BoundarySurface2d ToSurface(List<ICurve2d> loop)
        {
            var surface = new BoundarySurface2d();
            loop.ForEach(surface.AppendBoundary);
            return surface;
        }
    }

    /// <summary>Rooms that together form one (a staircase with its front room, ...).</summary>
    public class RoomGroup : NonGraphicElement
    {
        public long? StoreyId { get; set; }

        public List<long> RoomIds { get; set; } = new List<long>();

        public List<long> GetRoomIds()
        {
            return RoomIds;
        }

        public bool Contains(Space space)
        {
            return space != null && RoomIds.Contains(space.Id);
        }
    }

    /// <summary>Says that a wall bounds a space.</summary>
    public class WallOfSpaceRelation : NonGraphicElement
    {
        public long WallId { get; set; }

        public long SpaceId { get; set; }
    }
}
