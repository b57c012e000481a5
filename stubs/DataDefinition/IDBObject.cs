// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): the building model's
// objects, as the model file carries them.
namespace FENBEVO.IDBModel.DataDefinition
{
    /// <summary>Base of every object of the building model.</summary>
    public class IDBObject
    {
        public long Id { get; set; }

        public string Guid { get; set; }

        public string UserLabel { get; set; }
    }
}
