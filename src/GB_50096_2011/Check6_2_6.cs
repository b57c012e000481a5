/*
 * Registers clause 6.2.6, and its checking comes from CheckByRule.
 */
using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
	[ClauseIndex(Number = "GB 50096-2011-6.2.6")]
	public class Check6_2_6 : CheckByRule
	{
	}
}
