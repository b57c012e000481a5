using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using System.Collections.Generic;
using FENBEVO.IDBAlgorithm.Common;
using Newtonsoft.Json.Linq;
namespace FENBEVO.IDBAlgorithm.GB_50352_2019
{
    /// <summary>
    /// GB 50352-2019-6.3.2 民用建筑的室内净高不应小于2.0m。建筑的最低处室内净高不应小于2.0m。建筑利用坡屋顶内空间时净高应达到要求
    /// </summary>
    [ClauseIndex(Number = "GB 50352-2019-6.3.2")]
    class Check6_3_2 : ClauseInspector
    {
        /// <summary>
        /// 检测审查项目静高度是否符合规范
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            // Both checks below write their findings into this dictionary through ref.
            IssueDic resultDic = new IssueDic();
            #region 条件1：检查成果
            // Limit is kept in mm; the text shows it in metres, e.g. 2000 becomes 2.0m.
            double limitValueMax = 2000;
            Description desc = new Description($"建筑用房的室内净高未满足规范规定的最低处净高不应小于" + UnitUtils.Mm2MString(limitValueMax));

            //审查逻辑1
            CheckUtils.CheckStoreyLimitHeight("局部夹层", limitValueMax, desc, ref resultDic);

            var spaceList = _data.GetRooms();
            var holeList = CheckUtils.GetNetHeightRelatedElements();

            var horizonObjList = CheckUtils.GetAllHorizontalObjs();
            // Openings are sampled on faces pointing down and horizontal objects on faces pointing
            // up, so clear height runs from floor top to the underside above.
            CheckUtils.GetObjsSurfaceVertices3ds(holeList, Vector3d.BasisZ * -1, out Dictionary<long, List<List<Segment3d>>> holeVerDic);
            CheckUtils.GetObjsSurfaceVertices3ds(horizonObjList, Vector3d.BasisZ, out Dictionary<long, List<List<Segment3d>>> objVerDic);

            //审查逻辑2-1
            foreach (var mySpace in spaceList)
            {
                CheckUtils.CheckSpacesLimitHeight(mySpace, horizonObjList, holeList, objVerDic, holeVerDic, limitValueMax, 1, desc, "", ref resultDic);
            }

            #endregion
            return new IssueModel(resultDic);
        }

    }
}
