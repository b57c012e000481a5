/*
 * Match tests an element against an LOR; Check evaluates it using options.
 */
using FENBEVO.DesignRule;

namespace FENBEVO.IDBAlgorithm
{
    public interface ILORChecker
    {
        bool Match(object element, LOR lor);

        CheckResult Check(object element, LOR lor, CheckOptions options);
    }
}
