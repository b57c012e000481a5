/*
 * Holds the clause kind and the flags a check reads. If and Then are shared preset instances, and
 * only Then asks for components. NeedRelatedObject starts as true on every instance.
 */
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    public class CheckOptions
    {
        public static CheckOptions If => _if;

        public static CheckOptions Then => _then;

        private static CheckOptions _if = new CheckOptions { ClauseOp = ClauseOpType.If };
        private static CheckOptions _then = new CheckOptions { ClauseOp = ClauseOpType.Then, NeedComponent = true };

        public ClauseOpType ClauseOp { get; set; }

        public bool NeedComponent { get; set; }

        public bool NeedRelatedObject { get; set; } = true;
    }
}
