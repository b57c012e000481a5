// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): the automatic fire
// systems of the building information. (The same enum as in helper mep's MepEnums.cs; one of the
// two goes when both are merged.)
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
