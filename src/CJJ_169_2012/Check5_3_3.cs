/*
 * Checks each road's compacted thickness against a minimum looked up in a shared table by its
 * material symbol, and records a passed or failed component for each road that has an entry. Each
 * component is filed under case "2" with an expectation text naming the symbol and its minimum.
 */
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.CJJ_169_2012
{
    /// <summary>
    /// 密级配沥青混合料面层最小压实厚度（不含调平层）
    /// </summary>
    [ClauseIndex(Number = "CJJ 169-2012-5.3.3")]
    public class Check5_3_3 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            var roads = _data.Get<Road>();
            var dic = MunicipalUtils.MinThicknessDic;
            foreach (var road in roads)
            {
                var symbol = road.MaterialSymbol;
                // Roads whose material symbol has no minimum in the table are skipped and produce
                // no component.
                if (!dic.ContainsKey(symbol))
                    continue;
                var min = dic[symbol];
                var actual = UnitUtils.RoundAwayFromZero(road.Thickness, 2);
                var expDesc = new Description($"密级配沥青混合料{symbol.ToDescription()}最小压实厚度应为{min}mm");
                // A thickness equal to the minimum passes, e.g. 40 against a 40 mm minimum.
                var inspect = actual >= min;
                var status = inspect ? "符合" : "不符合";
                var actualDesc = new Description($"密级配沥青混合料{symbol.ToDescription()}压实厚度为{actual}mm，{status}规范要求，最小压实厚度为{min}mm。");
                var component = IssueModelUtils.GetComponent(inspect ? ComponentResult.Passed : ComponentResult.Failed, road, actualDesc);
                issueDic.AddComponent(new IssueCaseInfo("2", expDesc), component);
            }
            return new IssueModel(issueDic);
        }
    }
}
