// Stand-in for the model-checking platform (FENBEVO.IDBCommon): the findings that a clause
// inspector returns and that the platform shows.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBCommon
{
    /// <summary>What a clause inspector returns: its findings, grouped by case.</summary>
    public class IssueModel
    {
        public IssueModel(IssueDic issueDic)
            : this(issueDic, null)
        {
        }

        public IssueModel(IssueDic issueDic, List<Component> detailComponents)
        {
            IssueDic = issueDic ?? new IssueDic();
            DetailComponents = detailComponents ?? new List<Component>();
        }

        public IssueDic IssueDic { get; }

        public List<Component> DetailComponents { get; }
    }

    /// <summary>Findings by case: each case holds the components it was found on.</summary>
    public class IssueDic
    {
        private readonly List<IssueCaseInfo> _cases = new List<IssueCaseInfo>();

        /// <summary>The cases, in the order they were first added.</summary>
        public IEnumerable<IssueCaseInfo> Cases => _cases;

        /// <summary>Adds the component to the case equal to <paramref name="caseInfo"/> (the case itself when new).</summary>
        public void AddComponent(IssueCaseInfo caseInfo, Component component)
        {
            var entry = _cases.FirstOrDefault(c => c.Equals(caseInfo));
            if (entry == null)
            {
                entry = caseInfo;
                _cases.Add(entry);
            }
            if (component != null)
            {
                entry.Components.Add(component);
            }
        }

        /// <summary>Adds the component to the case with number <paramref name="caseId"/> that says <paramref name="issue"/>.</summary>
        public void AddComponent(Description issue, int caseId, Component component)
        {
            AddComponent(new IssueCaseInfo(caseId.ToString(), issue), component);
        }

        /// <summary>The cases named <paramref name="caseName"/>; every case when it is null.</summary>
        public IEnumerable<IssueCaseInfo> GetIssueCases(string caseName)
        {
            return _cases.Where(c => caseName == null || c.CaseName == caseName);
        }
    }

    /// <summary>One case of a clause's findings: its id, what it says, its legend and view, and its components.</summary>
    public class IssueCaseInfo
    {
        /// <summary>The case id of a finding that breaks no rule.</summary>
        public const string NORMAL_CASE_ID = "0";

        public IssueCaseInfo()
            : this(NORMAL_CASE_ID, null)
        {
        }

        public IssueCaseInfo(string caseName)
            : this(caseName, null)
        {
        }

        public IssueCaseInfo(Description issue)
            : this(NORMAL_CASE_ID, issue)
        {
        }

        /// <summary>A case keyed by a kind (such as the building kind it applies to) instead of a number.</summary>
        public IssueCaseInfo(Enum caseKind, Description issue, LegendId legendId = LegendId.None, ViewType viewType = ViewType.None)
            : this(caseKind.ToString(), issue, legendId, viewType)
        {
        }

        public IssueCaseInfo(string caseName, Description issue, LegendId legendId = LegendId.None, ViewType viewType = ViewType.None, LegendId refViewLegendId = LegendId.None)
        {
            CaseName = caseName;
            Issue = issue ?? new Description(string.Empty);
            LegendId = legendId;
            ViewType = viewType;
            RefViewLegendId = refViewLegendId;
        }

        public string CaseName { get; set; }

        public Description Issue { get; set; }

        public LegendId LegendId { get; set; }

        public ViewType ViewType { get; set; }

        public LegendId RefViewLegendId { get; set; }

        public List<Component> Components { get; } = new List<Component>();

        public override bool Equals(object obj)
        {
            return obj is IssueCaseInfo other && other.CaseName == CaseName && (string)other.Issue == (string)Issue
                && other.LegendId == LegendId && other.ViewType == ViewType && other.RefViewLegendId == RefViewLegendId;
        }

        public override int GetHashCode()
        {
            return (CaseName + "|" + (string)Issue).GetHashCode();
        }
    }

    /// <summary>The text of a finding, built up piece by piece.</summary>
    public class Description
    {
        private string _text;

        /// <summary>The length of the opening words given with isRichText, which alone do not make the description valid.</summary>
        private readonly int _lead;

        public Description()
            : this(string.Empty)
        {
        }

        public Description(string text)
            : this(text, false)
        {
        }

        public Description(string text, bool isRichText)
        {
            _text = text ?? string.Empty;
            IsRichText = isRichText;
            _lead = isRichText ? _text.Length : 0;
        }

        public bool IsRichText { get; }

        /// <summary>True when the description has text beyond its opening words (see isRichText).</summary>
        public bool IsValid()
        {
            return _text.Length > _lead;
        }

        /// <summary>Adds <paramref name="text"/>, after <paramref name="separator"/> when there is text already.</summary>
        public void Append(string text, Separator separator = Separator.None)
        {
            Append(text, SeparatorText(separator));
        }

        public void Append(string text, string separator)
        {
            if (_text.Length > 0)
            {
                _text += separator;
            }
            _text += text;
        }

        /// <summary>Starts a new line with <paramref name="text"/> followed by <paramref name="separator"/>.</summary>
        public void AppendStartLine(string text, Separator separator)
        {
            AppendStartLine(text, SeparatorText(separator));
        }

        public void AppendStartLine(string text, string separator)
        {
            Append(text + separator, "\n");
        }

        public override string ToString()
        {
            return _text;
        }

        public static implicit operator string(Description description)
        {
            return description?._text;
        }

        public static implicit operator Description(string text)
        {
            return text == null ? null : new Description(text);
        }

        /// <summary>The text that a separator stands for.</summary>
        public static string SeparatorText(Separator separator)
        {
            switch (separator)
            {
                case Separator.Comma:
                case Separator.COMMA:
                case Separator.COMMA_SEPERATOR:
                    return "，";
                case Separator.Semicolon:
                    return "；";
                case Separator.Colon:
                    return "：";
                case Separator.Dot:
                    return "、";
                case Separator.Sentence:
                    return "。";
                case Separator.Bar:
                    return "|";
                case Separator.And:
                case Separator.AND:
                    return "且";
                case Separator.AndWithCommaLogical:
                    return "，且";
                case Separator.Space:
                case Separator.BlankSpace:
                case Separator.BLANK:
                    return " ";
                case Separator.Br:
                case Separator.breakline:
                case Separator.EndLine:
                case Separator.Number:
                    return "\n";
                case Separator.CRLF:
                    return "\r\n";
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>What goes between two pieces of a description.</summary>
    public enum Separator
    {
        None,
        none,
        NONE,
        Nothing,
        Null,
        EMPTY_SEPERATOR,
        One,
        Comma,
        COMMA,
        COMMA_SEPERATOR,
        Semicolon,
        Colon,
        Dot,
        Sentence,
        Bar,
        And,
        AND,
        AndWithCommaLogical,
        Space,
        BlankSpace,
        BLANK,
        Br,
        breakline,
        EndLine,
        CRLF,
        Number,
    }

    /// <summary>The element a finding is on.</summary>
    public class Component
    {
        public string Id { get; set; }

        public string ViewableId { get; set; }

        public string Guid { get; set; }

        public string Name { get; set; }

        public string UserLabel { get; set; }

        public string Description { get; set; }

        public ComponentResult? Result { get; set; }

        public ComponentType Type { get; set; }

        public IssueAnnotation Annotation { get; set; }

        public string DefaultStorey { get; set; }

        public string DefaultStoreyViewableId { get; set; }

        public string StoreyName { get; set; }

        public int? StoreyNo { get; set; }

        public List<ComponentKey> RelatedComponents { get; set; }

        public List<ComponentKey> RelatedStoreys { get; set; }
    }

    /// <summary>A reference to another element of a finding.</summary>
    public class ComponentKey
    {
        public string Id { get; set; }

        public string ViewableId { get; set; }

        public string Name { get; set; }

        public string CombinedElements { get; set; }
    }

    public enum ComponentType
    {
        Graphic,
        NonGraphic,
        Main,
        Object,
    }

    /// <summary>A component's result.</summary>
    public enum ComponentResult
    {
        Pass,
        pass,
        PASS,
        Passed,
        NotSatisfy,
        Satisfy,
        NotPass,
        notpass,
        NOT_PASS,
        NotPassed,
        NonPass,
        UNPASS,
        ADOPT,
        Compliant,
        NonCompliant,
        Correct,
        Wrong,
        Right,
        DEFECT,
        Error,
        Warning,
        Fail,
        FAIL,
        Failed,
        Failure,
        True,
        False,
        Yes,
        No,
        Fit,
        Unfit,
        Hit,
        Miss,
        Meet,
        Nomeet,
        Issue,
        NotIssue,
        InvalidMeasure,
        NotChecked,
        Normal,
        Row,
        Ok,
        OK,
        Ng,
        NG,
        Qualified,
        Unqualified,
        UnQualified,
        Success,
        Support,
        Valid,
        Violated,
        LEGEND_COMPONENT_RESULT_VALID,
        LEGEND_COMPONENT_RESULT_INVALID,
        LEGEND_COMPONENT_RESULT_UNCLEAR,
        合格,
        不合格,
        合规,
        不合规,
        符合,
        不符合,
        符合规范,
        不符合规范,
    }

    /// <summary>The legend that the platform shows with a case.</summary>
    public enum LegendId
    {
        None,
        NONE,
        NA,
        A,
        G,
        Annotation,
        AtmosphericLamp,
        barrier,
        CableFloatingHeight,
        Case04,
        CIVIL_CONSTRUCTION_REGULATIONS,
        Clearance,
        CommonWarning,
        Comprehensive,
        CONSTRUCTION_REGULATIONS,
        DIB_002,
        Dimension,
        Distance,
        DISTANCE,
        DistributionBox,
        DuplexHydrant,
        ErrorInfo,
        EvacuationDoor1,
        ExitInterval,
        False,
        FireProModelNotFireProTip,
        GraDominantRoomId,
        Hydrant,
        HydrantDistance,
        InstallSpacingMaxlimit,
        InternalLight,
        Legend_1,
        LEGEND_COMPONENT_RESULT_INVALID,
        Legend2,
        LegendDouble,
        lid_emergency_lighting_height,
        LID_ERROR,
        lid_extinguishing_fire_escape_symbol,
        LID_RULE,
        Litigious,
        MeasureIndoorPoint,
        MidWaterSys,
        Original,
        Redline,
        Right,
        SeparateAreaOfHigher,
        ShowLine,
        sjj,
        Staircase,
        trafficLoopRadiusCheck,
        Transform,
        TwoDLegend,
        VehicleMinLaneWidth,
        Violation,
        Zore,
        侧前窗,
        图例１,
        图例２,
        存在问题构件,
        机动车库出入口,
        机动车库立体停车库坡道及出入口,
        疏散层楼梯口或疏散通道处,
        白色可忽略可疑问题,
        直线段三,
    }

    /// <summary>The view in which the platform shows a case.</summary>
    public enum ViewType
    {
        None,
        NONE,
        Normal,
        BIM,
        Comprehensive,
        Context,
        CrossSectionView,
        DEFAULT_VIEW,
        DrawingView,
        FloorPlan,
        IDB_DrawingBoard,
        Plan,
        Plane,
        PlanView,
        RampDesign,
        RoomView,
        ThreeView,
        剖面图,
        平面布置图,
        平面视图,
        立剖面,
    }
}
