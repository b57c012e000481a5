/*
 * Registers clause 6.4.7 with an empty class, so all checking behaviour comes from CheckByRule.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
	[ClauseIndex(Number = "GB 50016-2014-6.4.7")]
    public class Check6_4_7 : CheckByRule
    {
	}
}
