/*
 * Checks each parking record against minimum clearances, reporting parking with missing
 * attributes, spacing below the required values, and columns or walls that intrude on the required
 * clearance zone. Inspect drives the checks and gathers each finding into an IssueDic, which it
 * wraps in an IssueModel. The static helpers form a chain: vehicle outline sizes and a table of
 * minimum distances feed the required spacing and clearance rectangles, which the spacing, column
 * and wall checks then compare against. Vehicle sizes and distances are in metres, while the
 * parking's Length, Width and rectangle sizes are in millimetres, so values pass through UnitUtils
 * at each boundary.
 */
using FENBEVO.GeomAlgoWrapper;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm.JGJ_100_2015
{
    [ClauseIndex(Number = "JGJ 100-2015-4.1.5")]
    public class Check4_1_5 : ClauseInspector
    {
        /// <summary>
        /// 子件自动审查算法的实际审查执行函数
        /// </summary>
        /// <param name="_data">审查数据</param>
        /// <param name="_rule">规范控制条件</param>
        /// <returns>审查问题模型</returns>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            // One IssueDic collects the findings for every parking, so a single parking can add
            // several issue components: one for missing attributes, or up to three for spacing,
            // columns and walls.
            IssueDic issueDic = new IssueDic();
            List<Parking> parkingList = _data.Get<Parking>();
            // Parking spaces are looked up later by targetParking.ParkingSpaceId to attach the
            // space as a related component. Enumerable.First throws InvalidOperationException when
            // no space has that id.
            List<Space> parkingSpaceList = _data.GetSpaces(SpaceCategory.机动车停车位);
            foreach (var targetParking in parkingList)
            {
                ParkingSpaceType parkingSpaceType = targetParking.ParkingType;
                ParkingModelType parkingModelType = targetParking.ParkingModelType;

                // With either attribute undefined, the size and distance tables would yield zeros,
                // so the parking is reported as incomplete and skipped for the clearance checks.
                if (parkingSpaceType == ParkingSpaceType.未定义
                    || parkingModelType == ParkingModelType.未定义)
                {
                    Description inspectionItem = new Description("停车位的属性缺失", false);
                    Description issueDescription = new Description($"{parkingSpaceType.ToDescription()}{targetParking.Id}的", true);
                    // Because of the else-if, a parking missing both attributes reports only the
                    // missing parking-type text.
                    if (parkingSpaceType == ParkingSpaceType.未定义)
                    {
                        issueDescription.Append("停车位类型属性缺失", Separator.None);
                    }
                    else if (parkingModelType == ParkingModelType.未定义)
                    {
                        issueDescription.Append("停车方式类型属性缺失", Separator.None);
                    }
                    List<GraphicElement> relatedComponents = new List<GraphicElement>()
                    {
                        parkingSpaceList.First(s => s.Id == targetParking.ParkingSpaceId)
                    };
                    var issueComponent = IssueModelUtils.GetComponent(targetParking, issueDescription, relatedComponents);
                    issueDic.AddComponent(new IssueCaseInfo("0", inspectionItem, LegendId.存在问题构件, ViewType.平面布置图), issueComponent);
                }
                else
                {
                    // 1. 车位外轮廓间距
                    Description issueDescription;
                    Description componentDescription;
                    List<GraphicElement> relatedComponents;
                    // The three checks run independently and reuse the same out variables, so each
                    // call overwrites the previous descriptions before its own issue is added.
                    if (CheckParkingOutlineDimension(targetParking, parkingSpaceList, 
                        Separator.CRLF, out issueDescription, out componentDescription, out relatedComponents))
                    {
                        var issueComponent = IssueModelUtils.GetComponent(targetParking, componentDescription, relatedComponents);
                        issueDic.AddComponent(new IssueCaseInfo("0", issueDescription, LegendId.存在问题构件, ViewType.平面布置图), issueComponent);
                    }

                    // 2. 车位到柱
                    var columns = _data.Get<Column>();
                    // The generic check tests each element with type patterns, so the column list
                    // only triggers the column branch and the wall list only the wall branch.
                    if (CheckParkingToOthersDistance(targetParking, columns,
                        Separator.CRLF, out issueDescription, out componentDescription, out relatedComponents))
                    {
                        var issueComponent = IssueModelUtils.GetComponent(targetParking, componentDescription, relatedComponents);
                        issueDic.AddComponent(new IssueCaseInfo("0", issueDescription, LegendId.存在问题构件, ViewType.平面布置图), issueComponent);
                    }

                    // 3. 车位到墙
                    var walls = _data.Get<Wall>();
                    if (CheckParkingToOthersDistance(targetParking, walls,
                        Separator.CRLF, out issueDescription, out componentDescription, out relatedComponents))
                    {
                        var issueComponent = IssueModelUtils.GetComponent(targetParking, componentDescription, relatedComponents);
                        issueDic.AddComponent(new IssueCaseInfo("0", issueDescription, LegendId.存在问题构件, ViewType.平面布置图), issueComponent);
                    }
                }
            }
            return new IssueModel(issueDic);
        }

        /// <summary>
        /// 返回车辆外轮廓尺寸（长、宽、高，单位m）
        /// </summary>
        /// <param name="vehicleType"></param>
        /// <returns></returns>
        public static double[] GetVehicleOutlineDimension(ParkingSpaceType vehicleType)
        {
            // Returns {length, width, height} in metres for the vehicle type. Any other type,
            // including an undefined one, gets all zeros, which makes every derived clearance
            // equal to the bare distance values.
            switch (vehicleType)
            {
                case ParkingSpaceType.微型车: return new double[3] { 3.8, 1.6, 1.8 };
                case ParkingSpaceType.小型车: return new double[3] { 4.8, 1.8, 2.0 };
                case ParkingSpaceType.中型车: return new double[3] { 7.0, 2.25, 2.75 };
                case ParkingSpaceType.大型车: return new double[3] { 9.0, 2.5, 3.2 };
                case ParkingSpaceType.铰接列车: return new double[3] { 12.0, 2.5, 3.5 };
                case ParkingSpaceType.三轮车: return new double[3] { 9.0, 2.5, 4.0 };
                case ParkingSpaceType.加长型三轮车: return new double[3] { 11.5, 2.5, 4.0 };
                default: return new double[3] { 0, 0, 0 };
            }
        }

        /// <summary>
        /// 根据不同车型和不同的审查类型，返回不同的最小净距
        /// </summary>
        /// <param name="vehicleType"></param>
        /// <param name="parkingCheckType"></param>
        /// <returns></returns>
        public static double GetParkingMinDistance(ParkingSpaceType vehicleType, ParkingCheckType parkingCheckType)
        {
            // Every matched pair returns directly. An unmatched vehicle type or check type falls
            // through the break to this 0.0, so such a combination imposes no minimum distance.
            double minDistance = 0.0;
            switch (vehicleType)
            {
                // Micro and small cars share one row of values; large cars, articulated vehicles
                // and both tricycle types share another.
                case ParkingSpaceType.微型车:
                case ParkingSpaceType.小型车:
                    {
                        switch (parkingCheckType)
                        {
                            case ParkingCheckType.机动车停车间距较长一侧: return minDistance = 1.2;
                            case ParkingCheckType.机动车停车间距较短一侧: return minDistance = 0.5;
                            case ParkingCheckType.机动车停车间距较长长端: return minDistance = 0.6;
                            case ParkingCheckType.机动车停车边线与柱: return minDistance = 0.3;
                            case ParkingCheckType.机动车停车边线与墙长边侧: return minDistance = 0.5;
                            case ParkingCheckType.机动车停车边线与墙短边侧: return minDistance = 0.6;
                        }
                        break;
                    }
                case ParkingSpaceType.中型车:
                    {
                        switch (parkingCheckType)
                        {
                            case ParkingCheckType.机动车停车间距较长一侧: return minDistance = 1.2;
                            case ParkingCheckType.机动车停车间距较短一侧: return minDistance = 0.7;
                            case ParkingCheckType.机动车停车间距较长长端: return minDistance = 0.8;
                            case ParkingCheckType.机动车停车边线与柱: return minDistance = 0.3;
                            case ParkingCheckType.机动车停车边线与墙长边侧: return minDistance = 0.5;
                            case ParkingCheckType.机动车停车边线与墙短边侧: return minDistance = 0.8;
                        }
                        break;
                    }
                case ParkingSpaceType.大型车:
                case ParkingSpaceType.铰接列车:
                case ParkingSpaceType.三轮车:
                case ParkingSpaceType.加长型三轮车:
                    {
                        switch (parkingCheckType)
                        {
                            case ParkingCheckType.机动车停车间距较长一侧: return minDistance = 2.4;
                            case ParkingCheckType.机动车停车间距较短一侧: return minDistance = 0.8;
                            case ParkingCheckType.机动车停车间距较长长端: return minDistance = 1.0;
                            case ParkingCheckType.机动车停车边线与柱: return minDistance = 0.4;
                            case ParkingCheckType.机动车停车边线与墙长边侧: return minDistance = 0.5;
                            case ParkingCheckType.机动车停车边线与墙短边侧: return minDistance = 1.0;
                        }
                        break;
                    }
            }
            return minDistance;
        }

        /// <summary>
        /// 车辆与其它车辆最小净距合规审查，构件：车辆外轮廓+规范阈值
        /// 车辆外轮廓尺寸，表5.2.1；车辆最小平时停车间距表5.2.2-1
        /// </summary>
        /// <param name="targetParking">车辆外轮廓边界</param>
        /// <param name="spaceList">车位边界</param>
        /// <param name="separator">阐述换行符方式</param>
        /// <param name="issueDescription">问题简述</param>
        /// <param name="componentDescription">构件具体问题</param>
        /// <param name="relatedObjects">有关构件</param>
        /// <returns>是否存在问题</returns>
        public static bool CheckParkingOutlineDimension(Parking targetParking, IEnumerable<Space> spaceList,
            Separator separator, out Description issueDescription,
            out Description componentDescription, out List<GraphicElement> relatedObjects)
        {
            // relatedObjects is set before any branch so it is never null, and stays empty when no
            // problem is found.
            relatedObjects = new List<GraphicElement>();

            ParkingModelType parkingModelType = targetParking.ParkingModelType;
            ParkingSpaceType parkingSpaceType = targetParking.ParkingType;

            double parkingWidth = targetParking.Width;
            double parkingLength = targetParking.Length;
           
            // 获取构件间合规间距
            var legalDistance = GetParkingToParkingSafetyOutlineDimension(targetParking);
            var parkingSize = GetVehicleOutlineDimension(targetParking.ParkingType);

            issueDescription = new Description(parkingModelType.ToDescription() + parkingSpaceType.ToDescription() + "之间的最小净距", true);

            componentDescription = new Description(parkingModelType.ToDescription() + parkingSpaceType.ToDescription() + "与相邻机动车位间", true);
            // The reported actual gap is the parking length in metres minus the vehicle length,
            // rounded to one decimal. With Length 5000 mm for a 小型车 this gives 5.0-4.8 = 0.2 m,
            // against a required 5.3-4.8 = 0.5 m.
            double illegalLengthWallDistance = UnitUtils.RoundAwayFromZero(UnitUtils.Mm2M(parkingLength) - parkingSize[0], 1);
            double legalLengthWallDistance = UnitUtils.RoundAwayFromZero(legalDistance[0] - parkingSize[0], 1);
            // The comparison is done in millimetres. In the example, 5300 > 5000, so a
            // longitudinal shortfall is appended. A Width of 2500 mm is not flagged, because 2400
            // is not greater than 2500.
            if (UnitUtils.M2Mm(legalDistance[0]) > parkingLength)
            {
                componentDescription.Append($"系统计算的车位纵向间距为{illegalLengthWallDistance}m，小于规范规定的{legalLengthWallDistance}m", Separator.CRLF);
            }

            double illegalWidthWallDistance = UnitUtils.RoundAwayFromZero(UnitUtils.Mm2M(parkingWidth) - parkingSize[1], 1);
            double legalWidthWallDistance = UnitUtils.RoundAwayFromZero(legalDistance[1] - parkingSize[1], 1);
            if (UnitUtils.M2Mm(legalDistance[1]) > parkingWidth)
            {
                componentDescription.Append($"系统计算的车位横向间距为{illegalWidthWallDistance}m，小于规范规定的{legalWidthWallDistance}m", Separator.CRLF);
            }

            // Whether an issue is raised depends on componentDescription.IsValid() after the
            // optional appends. When it is raised, the parking's own space is added as the related
            // object, looked up with First, which throws if the id is absent.
            if (componentDescription.IsValid())
            {
                issueDescription.Append("小于规范规定的限值", Separator.CRLF);

                relatedObjects.Add(spaceList.First(s => s.Id == targetParking.ParkingSpaceId));

                return true;
            }
            return false;
        }

        /// <summary>
        /// 返回当前车位与其它车位的规范间距
        /// </summary>
        /// <param name="targetParking"></param>
        /// <returns></returns>
        public static double[] GetParkingToParkingSafetyOutlineDimension(Parking targetParking)
        {
            ParkingSpaceType parkingSpaceType = targetParking.ParkingType;
            ParkingModelType parkingCheckType = targetParking.ParkingModelType;
            var parkingSize = GetVehicleOutlineDimension(parkingSpaceType);
            double minLengthDistance = 0.0;
            // The length-direction gap depends on the parking mode: 平行式 uses the longer-side
            // distance, and 垂直式 or 斜列式 use the shorter-side distance. Any other mode leaves it at
            // 0, so the required length equals the bare vehicle length.
            switch (parkingCheckType)
            {
                case ParkingModelType.平行式:
                    minLengthDistance = GetParkingMinDistance(parkingSpaceType, ParkingCheckType.机动车停车间距较长一侧);
                    break;
                case ParkingModelType.垂直式:
                case ParkingModelType.斜列式:
                    minLengthDistance = GetParkingMinDistance(parkingSpaceType, ParkingCheckType.机动车停车间距较短一侧);
                    break;
            }
            // The width-direction gap uses the 较长长端 value regardless of parking mode, and the
            // height is passed through unchanged.
            double minWidthDistance = GetParkingMinDistance(parkingSpaceType, ParkingCheckType.机动车停车间距较长长端);
            return new double[3] { parkingSize[0] + minLengthDistance, parkingSize[1] + minWidthDistance, parkingSize[2] };
        }

        /// <summary>
        /// 机动车停车位与其它构件的净距合规审查，与墙、与柱
        /// 机动车停车位与柱或墙的最小净距应满足表5.2.2-2 的规定。
        /// </summary>
        /// <param name="targetParking"></param>
        /// <param name="otherObjList"></param>
        /// <param name="separator"></param>
        /// <param name="issueDescription"></param>
        /// <param name="componentDescription"></param>
        /// <param name="relatedObjects"></param>
        /// <returns></returns>
        public static bool CheckParkingToOthersDistance<T>(Parking targetParking, List<T> otherObjList,
            Separator separator, out Description issueDescription,
            out Description componentDescription, out List<GraphicElement> relatedObjects) where T : GraphicElement
        {
            // Both descriptions are created before the geometry test, so the out parameters are
            // assigned even on the early false return.
            relatedObjects = new List<GraphicElement>();
            ParkingSpaceType parkingSpaceType = targetParking.ParkingType;

            issueDescription = new Description(parkingSpaceType.ToDescription() + "与", true);
            componentDescription = new Description(parkingSpaceType.ToDescription() ?? "", true);

            List<Segment3d> parkingOutline;
            // If the parking's bottom loop cannot be obtained, the check reports nothing for this
            // list.
            if (!CheckUtils.GetBottomCurveLoops(targetParking, out parkingOutline))
            {
                return false;
            }

            foreach (var elem in otherObjList)
            {
                if (elem is Column column)
                {
                    // The column test uses the vehicle outline enlarged by the column clearance on
                    // both sides. For a 小型车 this is 4.8+2×0.3 = 5.4 m by 1.8+2×0.3 = 2.4 m,
                    // centred on the parking and aligned with its direction.
                    var ptOutline = IDBGeometryUtils.Point2dsToSegment2ds(GetParkingSafetyRangeEckPts(targetParking, ParkingCheckType.机动车停车边线与柱), true);
                    List<Segment3d> columnOutline;
                    CheckUtils.GetBottomCurveLoops(column, out columnOutline);
                    //  车辆规范下的轮廓与柱的判断
                    if(!CheckParkingSafetyOutlineToOthers(ptOutline, columnOutline))
                    {
                        continue;
                    }

                    // The clause text is appended only while issueDescription.IsValid() is false,
                    // and every intruding column adds its own line to componentDescription.
                    if (!issueDescription.IsValid())
                    {
                        issueDescription.Append($"柱之间的最小净距", Separator.None);
                    }
                    componentDescription.Append($"与柱之间的净距小于规范规定的{GetParkingMinDistance(parkingSpaceType, ParkingCheckType.机动车停车边线与柱)}m", Separator.CRLF);
                    relatedObjects.Add(column);
                }

                if (elem is Wall wall)
                {
                    // For walls, the length is widened by twice the long-side wall distance and
                    // the width by twice the short-side distance, e.g. 4.8+2×0.5 = 5.8 m by
                    // 1.8+2×0.6 = 3.0 m for a 小型车.
                    var ptOutline = IDBGeometryUtils.Point2dsToSegment2ds(GetParkingSafetyRangeEckPts(targetParking, ParkingCheckType.机动车停车边线与墙长边侧), true);
                    List<Segment3d> wallOutline;
                    CheckUtils.GetBottomCurveLoops(wall, out wallOutline);
                    if (CheckParkingSafetyOutlineToOthers(ptOutline, wallOutline))
                    {
                        // The wall direction is taken from the first two points of StrLocation, so
                        // the location needs at least two points.
                        var wallPoints = wall.StrLocation.ToPoint2ds();
                        var wallStartPt = wallPoints[0];
                        var wallEndPt = wallPoints[1];
                        Vector2d wallVector = new Vector2d(wallStartPt, wallEndPt);
                        wallVector.Normalize();
                        Vector2d parkingVector = targetParking.Direction.ToVector2d().Value;
                        parkingVector.Normalize();

                        ParkingCheckType parkingCheckType;
                        string illegalValue;
                        // 车位和墙之间的关系
                        if (CheckLongitudinalOrTransverseIllegal(wallVector, parkingVector, out parkingCheckType, out illegalValue))
                        {
                            if (!issueDescription.IsValid())
                            {
                                issueDescription.Append($"墙之间的最小净距", Separator.None);
                            }

                            componentDescription.Append(
                                $"与墙之间的{illegalValue}净距小于规范规定的{GetParkingMinDistance(parkingSpaceType, parkingCheckType)}m", Separator.CRLF);
                            relatedObjects.Add(wall);
                        }
                    }
                }
            }

            // The return value follows componentDescription.IsValid() after all elements are
            // processed, and relatedObjects holds every column or wall that was reported.
            if (componentDescription.IsValid())
            {
                issueDescription.Append("小于规范规定的限值", Separator.None);

                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取车位的安全外轮廓矩形边界
        /// </summary>
        /// <param name="targetParking"></param>
        /// <param name="parkingCheckType"></param>
        /// <returns></returns>
        public static List<Point2d> GetParkingSafetyRangeEckPts(Parking targetParking, ParkingCheckType parkingCheckType)
        {
            // Center and Direction are unwrapped with .Value, so the parking must carry both or
            // this throws InvalidOperationException.
            Point2d parkingCenter = targetParking.Center.ToPoint2d().Value;
            Vector2d parkingVec = targetParking.Direction.ToVector2d().Value;
            parkingVec.Normalize();
            double parkingHeight = 0.0;
            double parkingLength = 0.0;
            var parkingSize = GetVehicleOutlineDimension(targetParking.ParkingType);
            // legalDistance is used only by the three spacing check types, which build the
            // rectangle from the full required spacing, e.g. 5.3 m by 2.4 m for a 小型车 parked 垂直式.
            var legalDistance = GetParkingToParkingSafetyOutlineDimension(targetParking);

            // A check type not listed here leaves both sizes at 0, producing a degenerate
            // rectangle at the centre.
            switch (parkingCheckType)
            {
                case ParkingCheckType.机动车停车间距较长一侧:
                case ParkingCheckType.机动车停车间距较短一侧:
                case ParkingCheckType.机动车停车间距较长长端:

                    parkingLength = legalDistance[0];
                    parkingHeight = legalDistance[1];
                    break;

                case ParkingCheckType.机动车停车边线与柱:
                    parkingLength = parkingSize[0] + GetParkingMinDistance(targetParking.ParkingType, ParkingCheckType.机动车停车边线与柱) * 2;
                    parkingHeight = parkingSize[1] + GetParkingMinDistance(targetParking.ParkingType, ParkingCheckType.机动车停车边线与柱) * 2;
                    break;

                case ParkingCheckType.机动车停车边线与墙长边侧:
                case ParkingCheckType.机动车停车边线与墙短边侧:
                    parkingLength = parkingSize[0] + GetParkingMinDistance(targetParking.ParkingType, ParkingCheckType.机动车停车边线与墙长边侧) * 2;
                    parkingHeight = parkingSize[1] + GetParkingMinDistance(targetParking.ParkingType, ParkingCheckType.机动车停车边线与墙短边侧) * 2;
                    break;
            }
            // Sizes are converted to millimetres and passed height (the width across the vehicle)
            // first, then length, with the length laid along the parking direction.
            return IDBGeometryUtils.GetRectangleEckPts(parkingCenter, parkingVec, UnitUtils.M2Mm(parkingHeight), UnitUtils.M2Mm(parkingLength)).ToList();
        }

        /// <summary>
        /// 检查车辆安全外轮廓是否侵入其它构件
        /// </summary>
        /// <param name="parkingBotSegments2d"></param>
        /// <param name="otherBotSegments3d"></param>
        /// <returns>true，表示存在干涉，即不合规</returns>
        public static bool CheckParkingSafetyOutlineToOthers(List<Segment2d> parkingBotSegments2d, List<Segment3d> otherBotSegments3d) 
        {
            List<Segment2d> otherBotSegments2d;
            // The other element's 3D bottom segments are flattened to 2D so both outlines are
            // compared in the plan view.
            otherBotSegments3d.ConvertSegment3dTo2d(out otherBotSegments2d);

            // 车辆的构件是否侵入其它构件
            return parkingBotSegments2d.IsInserted(otherBotSegments2d);
        }

        /// <summary>
        /// 根据待审查方向，主要是墙与车位之间的方向，判断是否纵向或横向
        /// </summary>
        /// <param name="checkVector"></param>
        /// <param name="parkingVector"></param>
        /// <param name="parkingCheckType"></param>
        /// <param name="illegalValue"></param>
        /// <returns></returns>
        private static bool CheckLongitudinalOrTransverseIllegal(Vector2d checkVector, Vector2d parkingVector,
            out ParkingCheckType parkingCheckType, out string illegalValue)
        {
            // The defaults 其他 and an empty string remain when the function returns false, and the
            // caller ignores them in that case.
            parkingCheckType = ParkingCheckType.其他;
            illegalValue = string.Empty;
            // The perpendicular test runs first with a 1e-6 tolerance. A wall perpendicular to the
            // parking direction is treated as a longitudinal case and checked against the
            // long-side wall distance.
            if (parkingVector.IsNormal(checkVector,1e-6))
            {
                parkingCheckType = ParkingCheckType.机动车停车边线与墙长边侧;
                illegalValue = "纵向";
                return true;
            }
            else if(parkingVector.IsParallel(checkVector,1e-6))
            {
                parkingCheckType = ParkingCheckType.机动车停车边线与墙短边侧;
                illegalValue = "横向";
                return true;
            }
            return false;
        }
    }
}
