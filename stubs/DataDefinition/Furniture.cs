// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): furniture and
// classroom fittings, as the model file carries them.
namespace FENBEVO.IDBModel.DataDefinition
{
    public class Furniture : GraphicElement
    {
        public FurnitureType FurnitureType { get; set; }
    }

    public class SchoolDesk : GraphicElement
    {
        public SchoolDeskType SchoolDeskType { get; set; }

        public long? RoomId { get; set; }
    }

    public class BlackBoard : GraphicElement
    {
        public long? RoomId { get; set; }
    }

    public class Podium : GraphicElement
    {
        public long? RoomId { get; set; }
    }
}
