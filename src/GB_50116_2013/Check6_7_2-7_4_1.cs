/*
 * Checks several fire-alarm design clauses against a building model: telephones in fire control
 * rooms, the mounting height of wall phone jacks, modules placed inside distribution or control
 * cabinets, and household alarm controllers in residential suites. Each inspector takes entities
 * from the IDataFilter and narrows them by their type enum. It then judges each room or device on
 * its own and turns the verdict into a pass or fail Component with a readable Description.
 * Components go into an IssueDic keyed by IssueCaseInfo, which is wrapped in an IssueModel. Some
 * inspectors return null instead when there is nothing to check.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.GB_50116_2013;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;
using Entity = FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
#pragma warning disable CS1591 // 缺少对公共可见类型或成员的 XML 注释

    #region GB 50116-2013  6_火灾自动报警系统设计	

    #region  GB 50116-2013-6.7.2

    /// <summary>
    /// 6.7.2 消防控制室应设置消防专用电话总机。
    /// </summary>
    [ClauseIndex(Number = "GB 50116-2013-6.7.2")]
    public class Check6_7_2 : ClauseInspector
    {
        /// <summary>
        /// Gives each fire control room one component. A room passes when at least one fire
        /// telephone master has a RoomId equal to that room's Id. With no fire control rooms, this
        /// returns an IssueModel over an empty IssueDic rather than null.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic outIssueDic = new IssueDic();

            //电话
            List<Telephone> telephones = _data.Get<Entity.Telephone>().FindAll(o => o.TelephoneType == TelephoneType.消防电话总机);

            //所有消防控制室
            List<Space> fireControlRooms = _data.GetSpaces(SpaceCategory.FireControlRoom);

            // One result description is shared by every room, so all rooms of this clause are
            // filed under one case info.
            Description descriptionOfResult = new Description("消防控制室应设置消防专用电话总机");
            foreach (Space fireControlRoom in fireControlRooms)
            {
                // Matching uses RoomId only. A master telephone whose RoomId names a different
                // space does not count for this room.
                bool isinFireControlRoom = telephones.Any(
                    o => o.RoomId == fireControlRoom.Id);

                Description descriptionOfComponent = new Description("消防控制室");
                descriptionOfComponent.Append(isinFireControlRoom ? "有" : "未");
                descriptionOfComponent.Append("设置消防专用电话总机");

                //当前消防控制室对应的构件
                Component component = IssueModelUtils.GetComponent(isinFireControlRoom ? ComponentResult.合格 : ComponentResult.不合格, fireControlRoom, descriptionOfComponent);
                outIssueDic.AddComponent(new IssueCaseInfo("2", descriptionOfResult), component);
            }
            return new IssueModel(outIssueDic);
        }
    }

    #endregion


    #region GB 50116-2013-6.7.4
    /// <summary>
    /// 6.7.4 电话插孔在墙上安装时，其底边距地面高度宜为1.3m～1.5m。
    /// </summary>    
    [ClauseIndex(Number = "GB 50116-2013-6.7.4")]
    public class Check6_7_4 : ClauseInspector
    {
        /// <summary>
        /// Checks only phone jacks hosted on a wall that also have a known room. It measures each
        /// jack's height above the ground and tests it against the 1.3 m to 1.5 m band.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            //电话
            List<Telephone> phoneJacks = _data.Get<Entity.Telephone>().FindAll(o => o.TelephoneType == TelephoneType.电话插孔);

            //如果场景没有电话插孔,返回null
            if (!phoneJacks.Any()) { return null; }

            //水平构件
            List<GraphicElement> horizontalObjs = CheckUtils.GetAllHorizontalObjs();

            Dictionary<long, List<List<Segment3d>>> horObjsBoundaryDic;
            CheckUtils.GetObjsSurfaceVertices3ds(horizontalObjs, Vector3d.BasisZ, out horObjsBoundaryDic);

            //墙
            List<Wall> walls = _data.Get<Entity.Wall>();

            //空间
            List<Space> spaces = _data.GetRooms();

            // The bounds are in metres, as in the clause text. The same values are formatted by
            // ToMString for the component description.
            double actualMaximum = 1.5;
            double actualMinimum = 1.3;

            IssueDic outIssueDic = new IssueDic();

            //这里描述为了方便，我们把所有电话插孔的描述写成这样了，实际上也是一样的
            Description descriptionOfResult = new Description("电话插孔在墙上安装时，其底边距地面高度宜为1.3m～1.5m");
            foreach (Telephone phoneJack in phoneJacks)
            {
                // A jack counts as wall-mounted only when its HostId equals the Id of some Wall. A
                // jack on any other host adds no component at all.
                bool isinWall = walls.Any(o => o.Id == phoneJack.HostId);
                if (isinWall)
                {

                    //当前电话插孔所在的空间
                    Space space = spaces.Find(o => o.Id == phoneJack.RoomId);
                    // Also skipped without a component: a jack whose RoomId matches none of the
                    // rooms from GetRooms.
                    if (space != null)
                    {
                        Segment3d heightSeg;
                        GraphicElement inComp;
                        // The helper returns a distance that is tested against the band. It also
                        // outputs the measured segment and the element it measured to. That
                        // element is attached to the component as the related element.
                        bool phoneHatInRange = CheckUtils.GetDistanceofElementToGround(phoneJack, space, horizontalObjs, out heightSeg, out inComp).IsBetween(actualMinimum, actualMaximum);
                        // The displayed height comes from the segment's length, converted from
                        // millimetres to a rounded metre string. This is separate from the value
                        // used for the pass or fail test.
                        string strValue = UnitUtils.Mm2MRoundString(heightSeg.GetLength());

                        //当前构件所对应的问题标注
                        IssueSegment issueSegment = IssueModelUtils.GetIssueSegment(heightSeg, $"电话插孔的底边距地面高度 = {strValue}");
                        // The annotation carries the height segment and its label, so the measured
                        // distance can be drawn with the component.
                        IssueAnnotation issueAnnotation = new IssueAnnotation();
                        issueAnnotation.AddIssueSegment(issueSegment);

                        Description descriptionOfComponent = new Description($"电话插孔在墙上安装时，其底边距地面高度为{strValue}，");
                        descriptionOfComponent.Append(phoneHatInRange ? "满足" : "不满足");
                        descriptionOfComponent.Append($"规范的{UnitUtils.ToMString(actualMinimum)}~{UnitUtils.ToMString(actualMaximum)}的规定");

                        //当前构件
                        Component component = IssueModelUtils.GetComponent(phoneHatInRange ? ComponentResult.合格 : ComponentResult.不合格, phoneJack, descriptionOfComponent
                            , new List<GraphicElement>() { inComp }, issueAnnotation);
                        // Unlike 6.7.2, the case info here also carries a legend id and the 立剖面
                        // view type.
                        outIssueDic.AddComponent(new IssueCaseInfo("2", descriptionOfResult, LegendId.疏散层楼梯口或疏散通道处, ViewType.立剖面), component);
                    }
                }
            }


            IssueModel issueModel = new IssueModel(outIssueDic);

            return issueModel;
        }
    }
    #endregion 6.7.4


    #region GB 50116-2013-6.7.5

    /// <summary>
    /// 6.7.5 消防控制室、消防值班室或企业消防站等处，应设置可直接报警的外线电话。 
    /// </summary>
    [ClauseIndex(Number = "GB 50116-2013-6.7.5")]
    public class Check6_7_5 : ClauseInspector
    {
        /// <summary>
        /// Runs the same presence test as 6.7.2 over three space categories: fire control rooms,
        /// fire duty rooms and fire stations. The telephone type here is the direct external alarm
        /// line. Every space in each list gets its own component, and all of them share one result
        /// description.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic outIssueDic = new IssueDic();

            //电话
            List<Telephone> telephones = _data.Get<Entity.Telephone>().FindAll(o => o.TelephoneType == TelephoneType.火灾报警直通外线电话);

            //所有消防控制室
            List<Space> fireControlRooms = _data.GetSpaces(SpaceCategory.FireControlRoom);

            //所有消防值班室
            List<Space> fireDutyRooms = _data.GetSpaces(SpaceCategory.FireDutyRoom);

            //所有企业消防站的房间
            List<Space> fireStation = _data.GetSpaces(SpaceCategory.FireStation);

            Description descriptionOfResult = new Description("消防控制室、消防值班室或企业消防站等处，应设置可直接报警的外线电话");
            foreach (Space fireControlRoom in fireControlRooms)
            {
                // As in 6.7.2, a telephone belongs to a room only through its RoomId.
                bool isinFireControlRoom = telephones.Any(o => o.RoomId == fireControlRoom.Id);

                Description descriptionOfComponent = new Description("消防控制室");
                descriptionOfComponent.Append(isinFireControlRoom ? "有" : "未");
                descriptionOfComponent.Append("设置用于火灾报警的外线电话");

                //当前消防控制室对应的构件
                Component component = IssueModelUtils.GetComponent(isinFireControlRoom ? ComponentResult.合格 : ComponentResult.不合格, fireControlRoom, descriptionOfComponent);
                outIssueDic.AddComponent(new IssueCaseInfo("2", descriptionOfResult), component);
            }

            foreach (Space fireDutyRoom in fireDutyRooms)
            {
                bool isinFireDutyRoom = telephones.Any(o => o.RoomId == fireDutyRoom.Id);

                Description descriptionOfComponent = new Description("消防值班室");
                descriptionOfComponent.Append(isinFireDutyRoom ? "有" : "未");
                descriptionOfComponent.Append("设置用于火灾报警的外线电话");

                //当前消防值班室对应的构件
                Component component = IssueModelUtils.GetComponent(isinFireDutyRoom ? ComponentResult.合格 : ComponentResult.不合格, fireDutyRoom, descriptionOfComponent);
                outIssueDic.AddComponent(new IssueCaseInfo("2", descriptionOfResult), component);
            }

            foreach (Space fireStatio in fireStation)
            {
                bool isinFireStation = telephones.Any(o => o.RoomId == fireStatio.Id);

                Description descriptionOfComponent = new Description("企业消防站");
                descriptionOfComponent.Append(isinFireStation ? "有" : "未");
                descriptionOfComponent.Append("设置用于火灾报警的外线电话");

                //当前企业消防站对应的构件
                Component component = IssueModelUtils.GetComponent(isinFireStation ? ComponentResult.合格 : ComponentResult.不合格, fireStatio, descriptionOfComponent);
                outIssueDic.AddComponent(new IssueCaseInfo("2", descriptionOfResult), component);
            }

            return new IssueModel(outIssueDic);
        }
    }
    #endregion GB 50116-2013-6.7.5
    #endregion  GB 50116-2013  6_火灾自动报警系统设计

    #region GB 50116-2013  6_火灾自动报警系统设计_8_模块设置

    #region  GB 50116-2013  6.8.2

    /// <summary>
    /// 6.8.2 模块严禁设置在配电(控制)柜(箱)内。
    /// </summary>
    [ClauseIndex(Number = "GB 50116-2013-6.8.2")]
    public class Check6_8_2 : ClauseInspector
    {
        /// <summary>
        /// Fails every module that overlaps a distribution or control board and passes the rest,
        /// one component per module.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            #region 获取模块

            //模块
            List<Module> modules = _data.Get<Entity.Module>();

            //如果场景没有模块,返回null
            if (!modules.Any()) { return null; }

            #endregion 获取模块

            #region 配电(控制)柜(箱)

            //配电(控制)柜(箱)
            List<ElectricDistributionBoard> distributionCabinets = _data.Get<Entity.ElectricDistributionBoard>()
                .FindAll(o => o.ElectricDistributionBoardType == ElectricDistributionBoardType.配电柜 ||
                    o.ElectricDistributionBoardType == ElectricDistributionBoardType.配电箱 ||
                    o.ElectricDistributionBoardType == ElectricDistributionBoardType.控制柜 ||
                    o.ElectricDistributionBoardType == ElectricDistributionBoardType.控制箱);

            //如果场景没有配电(控制)柜(箱),返回null
            if (!distributionCabinets.Any()) { return null; }

            #endregion

            IssueDic outIssueDic = new IssueDic();

            Description descriptionOfResult = new Description("模块严禁设置在配电(控制)柜(箱)内");
            foreach (Module module in modules)
            {
                //是否设置在配电柜内
                ElectricDistributionBoard distributionBoard = distributionCabinets.Find(
                    o => CheckGraphicElementInGraphicElement(module, o));
                bool isInDistributionBoard = distributionBoard != null;


                // A null TypeName becomes an empty string, so the description begins directly with
                // the placement text.
                Description descriptionOfComponent = new Description(module.TypeName ?? "");
                descriptionOfComponent.Append(isInDistributionBoard ? "设置在了" + distributionBoard.TypeName + "内" : "未设置在配电(控制)柜(箱)内");

                // The result is inverted compared with the other clauses: being inside a board is
                // the failure.
                ComponentResult componentResult = isInDistributionBoard ? ComponentResult.不合格 : ComponentResult.合格;
                List<GraphicElement> inComp = new List<GraphicElement>() { distributionBoard as GraphicElement };
                Component component = IssueModelUtils.GetComponent(componentResult, module, descriptionOfComponent, inComp);
                outIssueDic.AddComponent(new IssueCaseInfo("0", descriptionOfResult), component);
            }

            IssueModel issueModel = new IssueModel(outIssueDic);

            return issueModel;
        }

        /// <summary>
        /// Despite its name, this tests overlap, not full containment. Both elements need bounding
        /// boxes, their Z ranges must overlap, and their top faces must intersect or overlap. A
        /// missing box on either side yields false, so the module is treated as not inside.
        /// </summary>
        private bool CheckGraphicElementInGraphicElement(Entity.GraphicElement checkGraEle, Entity.GraphicElement inGraEle)
        {
            //待检查几何空间
            BoundingBox3d checkBox = IDBGeometryUtils.GetBoundingBox(checkGraEle);
            if (checkBox == null)
            {
                return false;
            }

            //被检查几何空间
            BoundingBox3d inGraEleBox = IDBGeometryUtils.GetBoundingBox(inGraEle);
            if (inGraEleBox == null)
            {
                return false;
            }

            // Because the comparisons are strict, boxes that only touch in Z still pass this step.
            // For example, a module spanning Z 2.0 to 2.3 against a board spanning 0.0 to 2.0 goes
            // on to the face test. A module whose minimum Z is 2.1 is rejected here.
            if (checkBox.Min.Z > inGraEleBox.Max.Z || checkBox.Max.Z < inGraEleBox.Min.Z)
            {
                return false;
            }

            // Each box's top face is reduced to its corner points and then to boundary segments,
            // and those segments are compared.
            List<Point3d> check = BoundingBox3dUtils.GetTopSurfacePoints(checkBox);
            List<Point3d> inGra = BoundingBox3dUtils.GetTopSurfacePoints(inGraEleBox);
            return CheckUtils.CheckBoundarySegment3dsIntersectOrOverlap(
                       CheckUtils.SurfaceEckPtsToBoundary(check),
                       CheckUtils.SurfaceEckPtsToBoundary(inGra));
        }
    }
    #endregion

    #endregion

    #region GB 50116-2013  6_火灾自动报警系统设计_9_消防控制室设计

    #region GB 50116-2013-6.9.1

    /// <summary>
    /// 6.9.1 火灾警时　消防控制室的位置应根据建筑物的规模、环境等因素确定.
    /// </summary>
    [ClauseIndex(Number = "GB 50116-2013-6.9.1")]
    public class Check6_9_1 : CheckByRule
    {

    }
    #endregion

    #endregion

	#region GB 50116-2013  7_消防供电

    #region 7.3.1

    /// <summary>
    /// 7.3.1 火灾自动报警系统的供电干线和分支干线，宜按防火分区配置。
    ///(防火分区的检查由布置规则检查)
    /// </summary>
    [ClauseIndex(Number = "GB 50116-2013-7.3.1")]
    public class Check7_3_1 : CheckByRule
    {

    }
    #endregion

    #endregion

    #region GB 50116-2013  7_7.4.1

    #region GB 50116-2013-7.4.1	
    /// <summary>
    /// 7.4.1 家用火灾报警控制器应独立设置在每户内；当采用壁挂方式安装时，其底边距地面高度宜为1.3m～1.5m。
    /// </summary>
    [ClauseIndex(Number = "GB 50116-2013-7.4.1")]
    public class Check7_4_1 : ClauseInspector
    {

        #region IInspector

        /// <summary>
        /// Runs two independent parts on one IssueDic. First, every residential suite must contain
        /// a household fire alarm controller. Second, every wall-hung household controller must sit
        /// 1.3 m to 1.5 m above the ground.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {

            #region 判空

            // The clause is checked only for residential buildings with a height of at least 100.
            // A height of 99.9 returns null, while exactly 100 goes on to the checks.
            var defaultBuildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            //建筑功能类型不是住宅时
            if (!BuildingInfoUtils.IsResidence(defaultBuildingInfo) ||
            //建筑高度小于100m时
                BuildingInfoUtils.GetBuildingHeight(defaultBuildingInfo) < 100)
            {
                return null;
            }
            //火灾报警控制器
            var fireControllers = _data.Get<Entity.FireController>()
                .FindAll(o => o.FireControllerType == FireControllerType.家用型火灾报警控制器);

            #endregion 判空

            #region 0. 每户

            //单元
            var suiteTs = _data.GetSpaces(SpaceCategory.SuiteT);

            IssueDic outIssueDic = new IssueDic();

            // The controller's display name comes from the enum's description. Both the result and
            // component texts use it.
            var controllerName = EnumExtension.ToDescription(FireControllerType.家用型火灾报警控制器);

            var catResult = new Description($"{controllerName}应独立设置在每户内");

            // Each suite gets exactly one component. A suite passes as soon as any household
            // controller is in it by the IsInSpace test, so two controllers still give a single
            // pass.
            foreach (var suiteT in suiteTs)
            {
                //户内是否设置了家用火灾报警控制器
                bool hasHouseHoldFireController = fireControllers.Any(o => SpaceUtils.IsInSpace(o, suiteT));

                var desComp = new Description($"{suiteT.Name}内");
                desComp.Append(hasHouseHoldFireController ? "设置了不少于" : "未设置至少");
                desComp.Append($"一只{controllerName}");

                //当前单元对应的构件
                var comp = IssueModelUtils.GetComponent(
                    hasHouseHoldFireController ? ComponentResult.合格 : ComponentResult.不合格,
                    suiteT, desComp);

                outIssueDic.AddComponent(new IssueCaseInfo("2", catResult), comp);
            }

            #endregion

            #region 1. 壁挂

            // Rooms and suites are searched together, so a controller can be placed in either.
            // Rooms are added first, so when IsInSpace holds for both a room and a suite, Find
            // returns the room.
            var allRoom = new List<Space>();
            allRoom.AddRange(_data.GetRooms());
            allRoom.AddRange(suiteTs);

            //检查用的水平构件
            var horVerEles = CheckUtils.GetAllVerticalObjs();
            var horObjs = CheckUtils.GetAllHorizontalObjs();

            Dictionary<long, List<List<Segment3d>>> horObjsBoundaryDic;
            CheckUtils.GetObjsSurfaceVertices3ds(horObjs, Vector3d.BasisZ, out horObjsBoundaryDic);

            var actMax = 1.5;
            var actMin = 1.3;

            //DescriptionOfResult
            var desResult = new Description("家用火灾报警控制器当采用壁挂方式安装时，其底边距地面高度宜为1.3m～1.5m");

            foreach (var fFAC in fireControllers)
            {
                var space = allRoom.Find(p => SpaceUtils.IsInSpace(fFAC, p));

                //当壁挂安装时
                if (CheckUtils.CheckObjHanging(fFAC, horVerEles))
                {
                    Segment3d heHa;
                    //离地距离ok
                    GraphicElement inComp;
                    // Uses the same ground-distance measurement and band test as the 6.7.4 phone
                    // jack check. The measured segment is used both for the shown value and for
                    // the annotation.
                    var midPtInRange = CheckUtils.GetDistanceofElementToGround(fFAC, space, horObjs, out heHa, out inComp).IsBetween(actMin, actMax);
                    var strValue = UnitUtils.Mm2MRoundString(heHa.GetLength());

                    //当前构件所对应的问题标注
                    var issueSegment = IssueModelUtils.GetIssueSegment(heHa, $"家用火灾报警控制器的底边距地面高度 = {strValue}");
                    var issueAnnotation = new IssueAnnotation();
                    issueAnnotation.AddIssueSegment(issueSegment);

                    //当前构件
                    var desComp = new Description($"家用火灾报警控制器底边距地面高度为{strValue}，");
                    desComp.Append(midPtInRange ? "满足" : "不满足");
                    desComp.Append($"规范的{UnitUtils.ToMString(actMin)}~{UnitUtils.ToMString(actMax)}的规定");

                    var comp = IssueModelUtils.GetComponent(
                    midPtInRange ? ComponentResult.合格 : ComponentResult.不合格, fFAC,
                    desComp, new List<GraphicElement>() { inComp }, issueAnnotation);

                    //把当前构件添加到相同IssueCaseInfo的下面,没有则重新创建
                    outIssueDic.AddComponent(new IssueCaseInfo("2", desResult, LegendId.疏散层楼梯口或疏散通道处, ViewType.立剖面), comp);
                }
            }

            #endregion

            // Components from both parts go into one model. When the building qualifies but has no
            // suites and no hanging controllers, the result is an empty IssueModel, not null.
            return new IssueModel(outIssueDic);
        }
        #endregion
    }

    #endregion

    #endregion
#pragma warning restore CS1591 // 缺少对公共可见类型或成员的 XML 注释
}
