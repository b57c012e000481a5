/*
 * Two clause operation kinds, If and Then, with no other values.
 */
namespace FENBEVO.IDBAlgorithm
{
    public enum ClauseOpType
    {
        If,
        Then
    }
}
