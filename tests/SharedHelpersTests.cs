/*
 * Tests shared model helpers on two example models: storey-graph paths and evacuation distance,
 * safety and fire doors, and staircase front rooms and staircase kinds. Each class loads its model
 * in a field initializer, and since xUnit builds a new instance per test, every test reloads it.
 * Helpers that take no model, such as GetSafetyDoors, then work on that loaded model.
 */
using System.Linq;
using FENBEVO.IDBModel.DataDefinition;
using Xunit;

namespace FENBEVO.IDBAlgorithm.Tests
{
    /// <summary>src's shared model helpers on the example building (example/models/building.json).</summary>
    public class SharedHelpersTests
    {
        private readonly FENBEVO.IDBCommon.ModelDataFilter _model = ClauseRun.Load("building.json");

        /// <summary>
        /// Single throws unless the model holds exactly one door with the id.
        /// </summary>
        private Door Door(long id) => _model.Get<Door>().Single(d => d.Id == id);

        [Fact]
        public void EvacuationPathFromAnOfficeDoorToTheExteriorDoorCrossesTheCorridor()
        {
            var graph = ModelGraph.GetStoreyGraph(_model.Get<Storey>().Single(s => s.Id == 1));
            // Value throws if a door has no location in the storey graph.
            var start = graph.GetGraphicElementLocation(Door(151)).Value;
            var end = graph.GetGraphicElementLocation(Door(154)).Value;

            // Evaluate reports whether a path exists and hands it out for EvacuationPath to
            // measure.
            Assert.True(graph.Evaluate(start, end, out var path));
            // from the office door's face on the corridor side straight to the exterior door
            Assert.Equal(3.04, new EvacuationPath(Door(151), Door(154), path).GetDistance());
        }

        [Fact]
        public void SafetyDoorsAreTheFirstStoreysExteriorDoorsAndTheStaircaseDoorsAbove()
        {
            // The ids are sorted before comparing, so the order GetSafetyDoors returns does not
            // matter.
            Assert.Equal(new long[] { 154, 253 }, CheckUtils.GetSafetyDoors().Select(d => d.Id).OrderBy(i => i));
            Assert.True(CheckUtils.IsDoorConnectOutside(Door(154)));
            Assert.False(CheckUtils.IsDoorConnectOutside(Door(151)));
        }

        [Fact]
        public void OnlyDoorsWithAFireProofLevelAreFireDoors()
        {
            Assert.True(DoorUtils.IsFireDoor(Door(153)));
            Assert.False(DoorUtils.IsFireDoor(Door(151)));
        }
    }

    /// <summary>Staircases and their front rooms on the GB 50016 tower (example/models/gb50016.json).</summary>
    public class StaircaseAndFrontRoomTests
    {
        private readonly FENBEVO.IDBCommon.ModelDataFilter _model = ClauseRun.Load("gb50016.json");

        private Space Space(long id) => _model.Get<Space>().Single(s => s.Id == id);

        [Fact]
        public void ALiftLobbyBesideAStaircaseIsItsFrontRoomAndMakesItSmokeProof()
        {
            // Only lift lobby 206 is a front room of staircase 204; 104 has none, which is why it
            // is not smoke-proof.
            Assert.Equal(new long[] { 206 }, FrontRoomUtils.GetFrontRooms(Space(204)).Select(s => s.Id));
            Assert.True(FrontRoomUtils.IsFireElevatorFrontRoom(Space(206)));
            Assert.True(StaircaseUtils.IsSmokeProofStairCase(Space(204)));
            // grouped with its corridor, the 2F staircase is open; the 1F one, alone, is enclosed
            Assert.True(StaircaseUtils.IsOpenStaircase(Space(204)));
            Assert.True(StaircaseUtils.IsEnclosedStaircase(Space(104)));
            Assert.Empty(FrontRoomUtils.GetFrontRooms(Space(104)));
            Assert.False(StaircaseUtils.IsSmokeProofStairCase(Space(104)));
        }
    }
}
