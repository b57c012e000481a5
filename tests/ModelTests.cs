/*
 * Tests two model helpers: Proxy kind predicates decided by the proxy's name, and measure units
 * read from a loaded model and converted for display.
 */
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;
using Xunit;

namespace FENBEVO.IDBAlgorithm.Tests
{
    public class ModelTests
    {
        [Fact]
        public void AProxysKindComesFromItsName()
        {
            // Each name carries extra text around its kind's word, so these predicates must match
            // part of the name rather than all of it.
            var canopy = new Proxy { Name = "入口雨棚-1" };
            var mailbox = new Proxy { Name = "信报箱" };
            var gate = new Proxy { Name = "直杆道闸 3m" };

            Assert.True(canopy.IsCanopy());
            Assert.False(canopy.IsMailbox());
            Assert.True(mailbox.IsMailbox());
            Assert.False(mailbox.IsBarrierGate());
            Assert.True(gate.IsBarrierGate());
            Assert.False(gate.IsCanopy());
        }

        [Fact]
        public void TheModelsUnitsComeFromItsInformationAndConvertForDisplay()
        {
            // Loading comes first because the unit asserts below read units that come from the
            // model's information.
            ClauseRun.Load("building.json");

            // the model gives lengths in millimetres; areas fall back to the platform's default
            Assert.Equal("mm", MeasureUnitUtils.GetDefaultUnit(MeasureType.Length).EN);
            Assert.Equal("m²", MeasureUnitUtils.GetDefaultUnit(MeasureType.Area).EN);
            // display unit 1 is the metre system, 2 the millimetre one
            Assert.True(MeasureUnitUtils.Convert(3300, MeasureType.Length, 1, out var metres));
            // 3300 mm in the metre system is 3300 / 1000 = 3.3, compared to six decimal places.
            Assert.Equal(3.3, metres, 6);
        }
    }
}
