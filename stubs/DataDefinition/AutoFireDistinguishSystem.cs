// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): the automatic fire
// systems of the building information.
namespace FENBEVO.IDBModel.DataDefinition
{
    /// <summary>The automatic fire systems a building can have.</summary>
    public enum AutoFireDistinguishSystem
    {
        None,
        FireAlarm,
        whole,
    }
}
