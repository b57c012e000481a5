/*
 * Flags every space of the fire-complex category inside a civil building for manual confirmation.
 * When the default building is not civil, Inspect returns null instead of an issue model.
 * Otherwise each matching space becomes a component asking the reviewer to confirm it.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-5.4.2")]
    public class Check5_4_2 : ClauseInspector
    {
        public override object Inspect( IDataFilter _data, InspectRule _rule )
        {

            var issueDic = new IssueDic();
            var building = BuildingInfoUtils.GetDefaultBuildingInfo( _data );
            if( !BuildingInfoUtils.IsCivil( building ) )
                return null;

            Description desc = new Description("民用建筑内不应设置生产车间和其他库房。" +
                "经营、存放和使用甲、乙类火灾危险性物品的商店、作坊和储藏间，严禁附设在民用建筑内" );

            var spaces = _data.GetSpaces( SpaceCategory.LivingBuildingFireComplexBuilding );
            foreach( var space in spaces ) {

                var comp = IssueModelUtils.GetComponent( space, "民用建筑内检测到" + space.Name + "，请确认其是否符合规范要求" );
                issueDic.AddComponent( new IssueCaseInfo( "0", desc,  LegendId.A), comp);
            }

            return new IssueModel( issueDic );
        }
    }
}
