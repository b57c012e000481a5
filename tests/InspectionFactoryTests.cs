/*
 * Tests how an InspectionFactory resolves clause numbers: clause tuples index and build known
 * clause checks, while method tuples index no clauses.
 */
using FENBEVO.IDBAlgorithm;
using Xunit;

namespace FENBEVO.IDBAlgorithm.Tests
{
    public class InspectionFactoryTests
    {
        [Fact]
        public void FindsAClauseByItsNumberAndNothingForAnUnknownNumber()
        {
            var factory = new InspectionFactory(TupleType.Clause);

            Assert.Contains("GB 50116-2013-6.1.1", factory.ClauseIndexes);
            Assert.IsType<GB_50116_2013.Check6_1_1>(factory.GetItemInspection("GB 50116-2013-6.1.1"));
            // A well-formed clause number that is not indexed yields null instead of throwing.
            Assert.Null(factory.GetItemInspection("GB 99999-2099-1.1.1"));
        }

        [Fact]
        public void FindsNothingForMethodTuples()
        {
            Assert.Empty(new InspectionFactory(TupleType.Method).ClauseIndexes);
        }
    }
}
