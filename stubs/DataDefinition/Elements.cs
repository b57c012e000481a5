// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): the bases of the
// building model's elements, as the model file carries them.
namespace FENBEVO.IDBModel.DataDefinition
{
    /// <summary>An object of the model with a label of its own.</summary>
    public class IDBRoot : IDBObject
    {
    }

    /// <summary>An element with geometry, placed on a storey.</summary>
    public class GraphicElement : IDBRoot
    {
        public string Name { get; set; }

        public long StoreyId { get; set; }

        public string StoreyName { get; set; }

        public string TypeName { get; set; }

        /// <summary>The element's location: a point "(x,y,z)" or a segment.</summary>
        public string StrLocation { get; set; }

        /// <summary>The element's outline: JSON text of loops of IDBLine/IDBArc curves.</summary>
        public string BoundaryLoops { get; set; }
    }

    /// <summary>An element without geometry.</summary>
    public class NonGraphicElement : IDBRoot
    {
    }

    /// <summary>An element that lies between two rooms (doors, windows, ...).</summary>
    public class RoomSideGraphicElement : GraphicElement
    {
        public long? FromRoomId { get; set; }

        public long? ToRoomId { get; set; }
    }
}
