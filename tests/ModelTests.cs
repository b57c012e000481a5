using FENBEVO.IDBModel.DataDefinition;
using Xunit;

namespace FENBEVO.IDBAlgorithm.Tests
{
    public class ModelTests
    {
        [Fact]
        public void AProxysKindComesFromItsName()
        {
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
    }
}
