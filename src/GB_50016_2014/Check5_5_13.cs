/*
 * Checks whether a multi-storey public building in the listed function categories, or with six or
 * more overground floors, has evacuation stairs in enclosed staircases. It first picks a building
 * title from the function categories, then walks each evacuation stair's staircase rooms. A
 * non-enclosed room with no open outside corridor linked to it on the same storey is reported. The
 * result is null when the building is out of scope, false when no title applies, and otherwise an
 * issue model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
   /// <summary>
   /// The clause number binds this inspector to GB 50016-2014 clause 5.5.13.
   /// </summary>
   [ClauseIndex(Number = "GB 50016-2014-5.5.13")]
    public class Check5_5_13 : ClauseInspector
    {
        // 多层建筑的疏散楼梯应采用封闭楼梯间
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            // The gate returns null when the building is non-public or below two overground
            // floors; only a public multi-storey building proceeds.
            BuildingInformation buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            // 多层公共建筑
            if (buildingInfo.CivilRating != CivilBuildingCategory.Public || buildingInfo.OvergroundFloor < 2)
                return null;

            List<MainFunctionCategory> mainList = new List<MainFunctionCategory> { MainFunctionCategory.R8 };
            // The main category is tested first, then the sub-category, then the floor count, so a
            // building matching R8 always takes its main-category title.
            List<SubFunctionCategory> subList = new List<SubFunctionCategory> {
                SubFunctionCategory.R81, SubFunctionCategory.R82, SubFunctionCategory.R85, SubFunctionCategory.R86, SubFunctionCategory.N3,
                SubFunctionCategory.N9, SubFunctionCategory.N8 };
            string buildTitle = string.Empty;
            // Example: a building of another category with 7 overground floors gets the title
            // "7层的其他建筑", and one with 5 such floors gets none.
            if (mainList.Contains(buildingInfo.MainFunctionCategory.Value))
                buildTitle = buildingInfo.MainFunctionCategory.Value.ToDescription() + "建筑";
            else if (subList.Contains(buildingInfo.SubFunctionCategory.Value))
                buildTitle = buildingInfo.SubFunctionCategory.Value.ToDescription();
            else if (buildingInfo.OvergroundFloor >= 6)
                buildTitle = string.Format("{0}层的其他建筑", buildingInfo.OvergroundFloor);

            // Returning false instead of null marks a public multi-storey building outside the
            // listed categories, as distinct from the out-of-scope case above.
            if (buildTitle == string.Empty)
                return false;

            _data.GetRooms();
            List<Door> standardDoors = _data.Get<Door>();
            // Only open outside corridor spaces are collected, because only they can exempt a
            // non-enclosed staircase.
            List<Space> rooms = _data.GetSpaces(SpaceCategory.OpenOutsideAisle);
            List<Stair> evaStairs = CheckUtils.GetEvacuationStairs();
            IssueDic elements = new IssueDic();
            Description description = new Description("下列多层公共建筑的疏散楼梯，除与敞开式外廊直接相连的楼梯间外，均应采用封闭楼梯间");
            foreach (Stair evaStair in evaStairs)
            {
                List<Space> stInRooms;
                CheckUtils.GetStairInRooms(evaStair, out stInRooms);
                foreach (Space stInRoom in stInRooms)
                {
                    if (!StaircaseUtils.IsEnclosedStaircase(stInRoom))
                    {
                        // These doors are handed to IsConnectSpace so that a corridor reached
                        // through a door also counts as connected.
                        List<Door> doorsToStInRoom = standardDoors.FindAll(o => o.ConnectToSpace(stInRoom));
                        List<Space> sameStoreyRooms = rooms.FindAll(o => stInRoom.IsSameStorey(o));
                        // A non-enclosed staircase room is reported only if no open outside corridor
                        // on its storey connects to it, through its doors or a shared wall.
                        if (!sameStoreyRooms.Any(o => o.IsConnectSpace(stInRoom, doorsToStInRoom)))
                        {
                            Description desc = new Description(string.Format("{0}内位于{1}F的{2}未采用封闭楼梯间", buildTitle, stInRoom.GetStoreyNo(), evaStair.Name));
                            Component component = stInRoom.GetComponent(desc);
                            // Every failing room is filed under case "0" with the shared clause
                            // text, and the storey and stair details travel in the component's own
                            // description.
                            elements.AddComponent(new IssueCaseInfo("0", description), component);
                        }
                    }
                }
            }
            return new IssueModel(elements, DetailComponents);
        }
    }
}
