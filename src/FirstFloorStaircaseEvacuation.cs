/*
 * Computes the first-storey evacuation path from a staircase to doors that lead directly outside,
 * using CalculateMinDistance. The staircase itself is the start for an open staircase; otherwise
 * its doors are the starts. GetCalculationExpression turns a path into a labelled distance
 * formula.
 */
using System.Collections.Generic;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 计算首层楼梯间直通室外的门
    /// </summary>
    internal class FirstFloorStaircaseEvacuation : GetEvacuationPathBase
    {
        //楼梯间
        private Space _staircase;
        /// <summary>
        /// The outside doors, cast to GraphicElement so they can serve as targets for
        /// CalculateMinDistance.
        /// </summary>
        private List<GraphicElement> _outsideDoors;

        public FirstFloorStaircaseEvacuation(StoreyGraph firstSg, Space staircase, List<Door> outsideDoors)
        {
            _storeyGraph = firstSg;
            _staircase = staircase;
            _outsideDoors = outsideDoors.ConvertAll(x => x as GraphicElement);
        }

        /// <summary>
        /// 计算首层楼梯间最不利疏散路径
        /// </summary>
        /// <returns></returns>
        protected override EvacuationPath? GetOriginalEvacuationPath()
        {
            var goals = new List<GraphicElement>();
            if (StaircaseUtils.IsOpenStaircase(_staircase))//敞开楼梯间
            {
                goals.Add(_staircase);
            }
            else//楼梯间(存在开门)
            {
                // Every door on the storey that connects to the staircase is a start point.
                var doors = _storeyGraph.Doors.FindAll(x => x.ConnectToSpace(_staircase));
                goals.AddRange(doors);
            }
            // The final false argument is passed the same way as in FindMUFPath.IsEffectiveDoor.
            var oridistance = new CalculateMinDistance(_storeyGraph, goals, _outsideDoors, false);
            //最不利点疏散距离
            return (oridistance).GetEvacuationPath(DoorLocation.VertexPoint);
        }

        public Description GetCalculationExpression(EvacuationPath unfavorablePointEvacuationPath)
        {
            var description = new Description();
            description.Append("计算规则", "");
            description.AppendStartLine("直通室外的门离楼梯间距离", Separator.Colon);
            // The distance is printed with two decimal places.
            description.AppendStartLine("D = " + unfavorablePointEvacuationPath.GetDistance(2).ToMString(), "");
            return description;
        }
    }
}
