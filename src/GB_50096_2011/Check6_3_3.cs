/*
 * Registers clause 6.3.3, and its checking comes from CheckByRule.
 */
using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
	[ClauseIndex(Number = "GB 50096-2011-6.3.3")]
	public class Check6_3_3 : CheckByRule
	{
	}
}
