// Stand-in for the model-checking platform (FENBEVO.IDBCommon): the log of checks that an
// inspector skipped, with the reason, for the platform to show next to the findings.
using System.Collections.Generic;

namespace FENBEVO.IDBCommon
{
    /// <summary>One skipped check: its key, the element it concerns and why.</summary>
    public class ExceptionMsg
    {
        public string Index { get; set; }

        public long ElementId { get; set; }

        public string Message { get; set; }
    }

    /// <summary>The messages of the skipped checks.</summary>
    public static class Errors
    {
        public static List<ExceptionMsg> Messages { get; } = new List<ExceptionMsg>();

        public static void Add(ExceptionMsg msg)
        {
            Messages.Add(msg);
        }
    }
}
