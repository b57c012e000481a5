/*
 * Flags gas extinguishing control panels whose voltage control output is not direct current at 24
 * V. Controllers are filtered by type, and with none of that type Inspect returns null rather than
 * an empty IssueModel. Each failing panel becomes a component carrying the failure text, and all
 * of them are grouped under one case keyed "2" that carries the requirement text.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    [ClauseIndex(Number = "GB 50116-2013-4.1.2")]
    public class Check4_1_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var fireControllers = _data.Get<FireController>().FindAll(o => o.FireControllerType == FireControllerType.GasExtinguishControlPanel);
            if(!fireControllers.Any())
            {
                return null;
            }

            var res = new IssueDic();
            var typeDes = FireControllerType.GasExtinguishControlPanel.ToDescription();
            var currentDes = CurrentType.DirectCurrent.ToDescription();
            var dc = 24;

            var rightDes = new Description($"{typeDes}的电压控制输出应采用{currentDes}{dc}V", false);
            var wrongDes = new Description($"{typeDes}的电压控制输出未采用{currentDes}{dc}V", false);

            //是否为直流24V
            foreach(var fireController in fireControllers)
            {
                // Either mismatch fails a panel: a DC panel at 12 V is reported, and so is an AC
                // panel at 24 V.
                if(fireController.CurrentType != CurrentType.DirectCurrent || DoubleExtend.IsNotEqual(fireController.OutputVoltage, dc))
                {
                    var component = IssueModelUtils.GetComponent(fireController, wrongDes);
                    res.AddComponent(new IssueCaseInfo("2", rightDes), component);
                }
            }
            return new IssueModel(res);
        }
    }
}
