/*
 * Checks pump foundations and water pipes that lie inside spaces of category SpaceCategory.生活给水泵房
 * for their height above the storey floor. Each too-low element is recorded as a dimension issue
 * under case "2". A foundation is measured from the top of its bounding box and a pipe from the
 * bottom, each against its storey's elevation. Issues from both loops go into one IssueDic, which
 * is wrapped in the returned IssueModel.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50015_2019
{
    [ClauseIndex(Number = "GB 50015-2019-3.9.13")]
    public class Check3_9_13 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic component_index = new IssueDic();

            // Fetched once and used as the filter for both loops, so an element outside every such
            // space is never measured.
            List<Space> spaces = _data.GetSpaces(SpaceCategory.生活给水泵房);

            // Shared case description for all foundation issues; each component carries its own
            // text with the storey name and measured value.
            Description desc_1 = new Description("水泵基础高出地面的高度小于0．10m");
            foreach (var foundation in _data.Get<PumpFoundation>())
            {
                if (!spaces.Any(x => SpaceUtils.IsInSpace(foundation, x, true)))
                {
                    continue;
                }

                Storey storey = foundation.GetStorey();
                IDBGeometry idbGeometry = new IDBGeometry(foundation);
                var boundingBox = idbGeometry.GetBoundingBox();
                // A vertex lying exactly at the top height anchors the dimension segment; if none
                // compares equal, point3D stays null and no issue is raised even for a low
                // foundation.
                Point3d? point3D = CheckUtils.FirstOrDefault(idbGeometry.Vertices, x => x.Z == boundingBox.Max.Z);

                // Top of the bounding box minus the storey elevation gives the foundation's height
                // above the floor.
                double distance = boundingBox.Max.Z - storey.Elevation;
                // The rounded value from UnitUtils.Mm2MRound is what gets compared with 0.1 and
                // printed with an m suffix.
                double distance_mm = UnitUtils.Mm2MRound(distance);

                if (distance_mm < 0.1 && point3D.HasValue)
                {
                    // The segment runs straight down by the unrounded distance, so it ends at the
                    // storey elevation.
                    Segment3d segment = new Segment3d(point3D.Value, point3D.Value.Translated(new Vector3d(0, 0, -distance)));
                    IssueAnnotation issue = new IssueAnnotation();
                    issue.AddIssueSegment(IssueModelUtils.GetIssueSegment(segment, $"水泵基础距离地面高度 = {distance_mm}m"));
                    Description desc = new Description($"{storey.StoreyName}层水泵基础高出地面的高度为{distance_mm}m，小于0．10m");
                    Component component = IssueModelUtils.GetComponent(foundation, desc, null, issue);
                    component_index.AddComponent(new IssueCaseInfo("2", desc_1, LegendId.Dimension), component);
                }
            }

            foreach (var pipe in _data.Get<WaterPipe>())
            {
                if (!spaces.Any(x => SpaceUtils.IsInSpace(pipe, x, true)))
                {
                    continue;
                }

                double diameter = pipe.NorminalDiameter;
                // Nominal diameters strictly between 150 and 200 are not checked; 150 and 200
                // themselves still are.
                if (diameter > 150 && diameter < 200)
                {
                    continue;
                }

                Storey storey = pipe.GetStorey();
                IDBGeometry idbGeometry = new IDBGeometry(pipe);
                var boundingBox = idbGeometry.GetBoundingBox();
                // The lowest vertex marks the pipe's outer bottom and anchors the segment.
                Point3d? point3D = idbGeometry.Vertices.FirstOrDefault(x => x.Z == boundingBox.Min.Z);

                double distance = boundingBox.Min.Z - storey.Elevation;
                double distance_mm = UnitUtils.Mm2MRound(distance);

                // Example: diameter 100 must be at least 0.2 and diameter 250 at least 0.25; the
                // wording in conditionContent follows the same split.
                double condition = diameter <= 150 ? 0.2 : 0.25;
                string conditionContent = diameter <= 150 ? "不大于150mm" : "大于或等于200mm";

                // The case text depends on the threshold, so the two diameter ranges are filed
                // under different case descriptions.
                Description desc_iss = new Description($"泵房内管道管径{conditionContent}时，管外底距地面小于{condition}m");
                if (distance_mm < condition)
                {
                    Segment3d segment = new Segment3d(point3D.Value, point3D.Value.Translated(new Vector3d(0, 0, -distance)));
                    IssueAnnotation issue = new IssueAnnotation();
                    issue.AddIssueSegment(IssueModelUtils.GetIssueSegment(segment, $"管外底距离地面的高度 = {distance_mm}m"));
                    Description desc = new Description($"{storey.StoreyName}层泵房内管道管径{conditionContent}时，管外底距离地面的高度为{distance_mm}m，小于{condition}m");
                    Component component = IssueModelUtils.GetComponent(pipe, desc, null, issue);
                    component_index.AddComponent(new IssueCaseInfo("2", desc_iss, LegendId.Dimension), component);
                }
            }
            return new IssueModel(component_index);
        }

    }
}
