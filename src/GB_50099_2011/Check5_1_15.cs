/*
 * Checks the blackboards and podiums in each primary or middle school classroom against the
 * clause's size and placement limits, and returns the failures as an issue model. GetInfoDic first
 * groups blackboards and podiums by room id, keeping each element's id, oriented 2D box and 3D
 * bounding box. Inspect then walks every classroom and tests each blackboard's width and height.
 * It pairs each blackboard with nearby podiums in the same room to test stand-to-board height,
 * podium length and width, and the clearance at each end. Thresholds switch between primary and
 * middle school values before the loop, and measurements in millimetres are rounded to metres
 * before comparison.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{

    /// <summary>
    /// GB 50099-2011-5.1.15 校舍的内、外墙装饰应符合下列规定：
    // ①各类教室、保健教育指导室、音乐教室及音乐教室的辅助用房、科学教室和科学实验室及科学教室的辅助用房、书法教室与绘画教室等美术教室及美术教室的辅助用房、多媒体教室、史地教室及史地教室的辅助用房室内朝向黑板一侧及顶棚应选用浅色、亚光装修材料；
    // ②教室的黑板宽度不应小于3.6m（小学）或4.0m（中学），高度不应小于1.0m，讲台深度不小于0.8m（小学）或1.0m（中学），讲台长度不应小于黑板长度，宽度不应小于0.8m，并宜突出或凹进不大于0.1m，讲台两端边缘与黑板两端边缘的水平距离分别不应小于0.4m，并且讲台面（站台面）和黑板面（含板前踢脚面）的垂直距离不应小于0.8m（小学）或1.0m（中学）且不宜大于0.9m（小学）或1.1m（中学）。
    /// </summary>
    [ClauseIndex(Number = "GB 50099-2011-5.1.15")]
    public class Check5_1_15 : ClauseInspector
    {

        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();
            // Projects that are neither primary nor middle school get null rather than an empty
            // issue model.
            if (!SchoolUtils.IsPrimaryOrMiddleSchool())
            {
                return null;
            }
            // Every limit below is chosen once from this flag. For a middle school the board must
            // be at least 4 m wide and the stand-to-board gap must be 1.0 m to 1.1 m.
            var IsPrimarySchool = SchoolUtils.IsPrimarySchool();
            //黑板宽度的最小值
            var minWidthValue = IsPrimarySchool ? 3.6 : 4;
            //讲台面（站台）和黑板面（含板前踢脚面）的垂直距离的上、下限
            var height1 = IsPrimarySchool ? 0.8 : 1;
            var height2 = IsPrimarySchool ? 0.9 : 1.1;
            string elementName = IsPrimarySchool ? "小学" : "中学";



            var classroomList = _data.GetSpaces(SpaceCategory.中小学__教室);
            var blackBoardList = _data.Get<BlackBoard>();
            var blackBoardDic = _data.GetDict<BlackBoard>();

            var podiumList = _data.Get<Podium>();
            var podiumDic = _data.GetDict<Podium>();

            // Both maps are keyed by room id and are read only with classroom ids, so a classroom
            // with no entry in a map skips those checks.
            var blackboardDic = GetInfoDic(classroomList, blackBoardList);
            var podiumInfoDic = GetInfoDic(classroomList, podiumList);

            // These descriptions name the case each issue is filed under. The tipDesc built at
            // each failure carries the measured value.
            Description description1 = new Description(string.Format("{0}内设置的黑板宽度小于{1}m", elementName, minWidthValue), false);
            Description description2 = new Description(string.Format("{0}内设置的黑板高度小于1.00m", elementName), false);
            Description description3 = new Description(string.Format("{0}内设置的黑板讲台面（站台）的垂直距离不符合{1}m~{2}m的要求", elementName, height1, height2), false);
            Description description4 = new Description(string.Format("{0}内设置的讲台长度小于黑板长度", elementName), false);
            Description description5 = new Description(string.Format("{0}内设置的讲台宽度小于0.8m", elementName), false);
            Description description6 = new Description(string.Format("{0}内设置的讲台两端边缘与黑板两端边缘的水平距离分别不应小于0.40m", elementName), false);
            Description description7 = new Description(string.Format("{0}内设置的讲台深度小于1.0m", elementName), false);


            foreach (var room in classroomList)
            {
                var floor = JsonConverter.ToPoint3d(room.StrLocation).Value.Z;

                //讲台
                List<Tuple<long, MinBoundingBox2d, BoundingBox3d>> blackBoardInfoList = null;
                if (podiumInfoDic.ContainsKey(room.Id))
                {
                    blackBoardInfoList = podiumInfoDic[room.Id];
                }

                //黑板
                if (blackboardDic.ContainsKey(room.Id))
                {
                    foreach (var item in blackboardDic[room.Id])
                    {
                        var blackBoardId = item.Item1;
                        var blackBoard = blackBoardDic[blackBoardId];
                        //黑板
                        var omb = item.Item2;
                        // Width is the length of the board's oriented 2D box, rounded from mm to
                        // m. It is reused below as the length the podium must reach.
                        var widthValue = UnitUtils.Mm2MRound(omb.Length());
                        if (widthValue < minWidthValue)
                        {
                            Description tipDesc = new Description(string.Format("{0}内设置的黑板宽度为{1}m，小于{2}m", elementName, widthValue, minWidthValue), false);
                            var comp = IssueModelUtils.GetComponent(blackBoard, tipDesc);
                            issueDic.AddComponent(new IssueCaseInfo("1", description1), comp);
                        }


                        var bbBounding3d = item.Item3;
                        // The height is measured from the bottom to the top of the blackboard's
                        // 3D box.
                        var heightValue = UnitUtils.Mm2MRound(bbBounding3d.Max.Z - bbBounding3d.Min.Z);
                        if (heightValue < 1)
                        {
                            Description tipDesc = new Description(string.Format("{0}内设置的黑板高度为{1}m，小于1.00m", elementName, heightValue), false);
                            var comp = IssueModelUtils.GetComponent(blackBoardDic[blackBoardId], tipDesc);
                            issueDic.AddComponent(new IssueCaseInfo("0", description2), comp);
                        }

                        //讲台
                        if (blackBoardInfoList != null)
                        {

                            // This is the diagonal of the board's 3D box. It is used only in the
                            // pairing test below.
                            var bbBounding3dLength = bbBounding3d.Min.Distance(bbBounding3d.Max);
                            var bbBounding3dCenter = bbBounding3d.Center;
                            foreach (var podiumInfo in blackBoardInfoList)
                            {
                                var podiumId = podiumInfo.Item1;
                                var podiumOmb = podiumInfo.Item2;
                                var podiumBounding3d = podiumInfo.Item3;

                                var podium = podiumDic[podiumId];
                                var pBounding3dLength = podiumBounding3d.Min.Distance(podiumBounding3d.Max);
                                var pBounding3dCenter = podiumBounding3d.Center;
                                //间距与对应边长的中心的距离相差较大（超过两倍），大概率不是一组
                                if (bbBounding3dCenter.Distance(pBounding3dCenter) / (bbBounding3dLength + pBounding3dLength) * 2 > 1)
                                {
                                    continue;
                                }
                                //讲台
                                var rangeHeightValue = UnitUtils.Mm2MRound(bbBounding3d.Min.Z - podiumBounding3d.Max.Z);
                                if (rangeHeightValue < height1 || rangeHeightValue > height2)
                                {
                                    Description tipDesc = new Description(string.Format("{0}内设置的黑板讲台面（站台）的垂直距离为{1}m", elementName, rangeHeightValue), false);
                                    var comp = IssueModelUtils.GetComponent(blackBoard, tipDesc, new List<GraphicElement>() { podium });
                                    issueDic.AddComponent(new IssueCaseInfo("1", description3), comp);
                                }
                                //讲台
                                var width = podiumOmb.Width();
                                var length = podiumOmb.Length();
                                var podiumWidthValue = UnitUtils.Mm2MRound(width);
                                var podiumLengthValue = UnitUtils.Mm2MRound(length);
                                if (podiumLengthValue < widthValue)
                                {
                                    Description tipDesc = new Description(string.Format("{0}内设置的讲台长度为{1}m，小于黑板长度{2}m", elementName, podiumLengthValue, widthValue), false);
                                    var comp = IssueModelUtils.GetComponent(podium, tipDesc);
                                    issueDic.AddComponent(new IssueCaseInfo("0", description4), comp);
                                }

                                if (podiumWidthValue < 0.8)
                                {
                                    Description tipDesc = new Description(string.Format("{0}内设置的讲台宽度为{1}m，小于0.8m", elementName, podiumWidthValue), false);
                                    var comp = IssueModelUtils.GetComponent(podium, tipDesc);
                                    issueDic.AddComponent(new IssueCaseInfo("0", description5), comp);
                                }

                                // For middle schools the same box width is also tested as the
                                // podium depth, so a 0.7 m podium raises both the 0.8 m and the
                                // 1.0 m case.
                                if (!IsPrimarySchool && podiumWidthValue < 1)
                                {
                                    Description tipDesc = new Description(string.Format("{0}内设置的讲台深度为{1}m，小于1.0m", elementName, podiumWidthValue), false);
                                    var comp = IssueModelUtils.GetComponent(podium, tipDesc);
                                    issueDic.AddComponent(new IssueCaseInfo("0", description7), comp);
                                }

                                // The offset is the distance between the two box centres projected
                                // onto the board's U axis, rounded to m, and can be negative. Edge
                                // is the overhang at each end if the podium were centred. A 4.8 m
                                // podium under a 4.0 m board gives an edge of 0.4; an offset of
                                // 0.1 then gives gaps of 0.3 and 0.5, so the pair is flagged.
                                var lengthDir = omb.UAxis;
                                var dir = new Vector2d(omb.Center, podiumOmb.Center);
                                var offset = UnitUtils.Mm2MRound(dir.Dot(lengthDir));
                                var edge = (podiumLengthValue - widthValue) / 2;
                                var gapLeft = edge - offset;
                                var gapRight = edge + offset;

                                if (gapLeft < 0.4 || gapRight < 0.4)
                                {
                                    Description tipDesc = new Description(string.Format("{0}内设置的讲台两端边缘与黑板两端边缘的水平距离分别为{1}m和{2}m", elementName, gapLeft, gapRight), false);
                                    var comp = IssueModelUtils.GetComponent(podium, tipDesc, new List<GraphicElement>() { blackBoard });
                                    issueDic.AddComponent(new IssueCaseInfo("0", description6), comp);
                                }
                            }
                        }
                    }
                }
            }
            return new IssueModel(issueDic, null);
        }

        /// <summary>
        /// Elements other than BlackBoard or Podium are ignored. The room id comes from the
        /// element's own RoomId when set, otherwise from the first classroom that contains it.
        /// Elements with neither are dropped.
        /// </summary>
        private Dictionary<long, List<Tuple<long, MinBoundingBox2d, BoundingBox3d>>> GetInfoDic<T>(List<Space> classroomList, List<T> objList) where T : GraphicElement
        {
            Dictionary<long, List<Tuple<long, MinBoundingBox2d, BoundingBox3d>>> dic = new Dictionary<long, List<Tuple<long, MinBoundingBox2d, BoundingBox3d>>>();
            foreach (var obj in objList)
            {
                if (obj is BlackBoard || obj is Podium)
                {
                    long? spaceId = null;
                    if (obj is BlackBoard blackboard)
                    {
                        spaceId = blackboard.RoomId;
                    }
                    else if (obj is Podium podium)
                    {
                        spaceId = podium.RoomId;
                    }
                    //若模型中已有房间ID,则直接取房间ID
                    if (spaceId == null)
                    {
                        // Find returns the first match, so an element inside several classrooms
                        // goes to whichever comes first in classroomList.
                        var room = classroomList.Find(x => obj.IsInSpace(x));
                        if (room != null)
                        {
                            spaceId = room.Id;
                        }
                    }
                    if (spaceId != null)
                    {
                        var omb = obj.GetOMBB();
                        var bounding3d = obj.GetBoundingBox();
                        // A RoomId set in the model is used even when it is not a classroom id.
                        // Such entries are stored but never read by Inspect.
                        dic.AddToDict(spaceId.Value, new Tuple<long, MinBoundingBox2d, BoundingBox3d>(obj.Id, omb, bounding3d));
                    }
                }
            }
            return dic;
        }
    }
}
