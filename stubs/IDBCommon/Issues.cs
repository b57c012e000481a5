// Stand-in for the model-checking platform (FENBEVO.IDBCommon): the findings that a clause
// inspector returns and that the platform shows.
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
        private readonly List<KeyValuePair<IssueCaseInfo, List<Component>>> _cases = new List<KeyValuePair<IssueCaseInfo, List<Component>>>();

        public void AddComponent(IssueCaseInfo caseInfo, Component component)
        {
            var entry = _cases.FirstOrDefault(c => c.Key.Equals(caseInfo));
            if (entry.Key == null)
            {
                entry = new KeyValuePair<IssueCaseInfo, List<Component>>(caseInfo, new List<Component>());
                _cases.Add(entry);
            }
            if (component != null)
            {
                entry.Value.Add(component);
            }
        }

        /// <summary>The cases and their components, in the order they were first added.</summary>
        public IEnumerable<KeyValuePair<IssueCaseInfo, List<Component>>> Cases => _cases;
    }

    /// <summary>One case of a clause's findings: its id and what it says.</summary>
    public class IssueCaseInfo
    {
        public IssueCaseInfo(string caseName, Description issue)
        {
            CaseName = caseName;
            Issue = issue;
        }

        public string CaseName { get; set; }

        public Description Issue { get; set; }

        public override bool Equals(object obj)
        {
            return obj is IssueCaseInfo other && other.CaseName == CaseName && (string)other.Issue == (string)Issue;
        }

        public override int GetHashCode()
        {
            return (CaseName + "|" + (string)Issue).GetHashCode();
        }
    }

    /// <summary>The text of a finding.</summary>
    public class Description
    {
        private string _text;

        public Description(string text)
            : this(text, false)
        {
        }

        public Description(string text, bool isRichText)
        {
            _text = text ?? string.Empty;
            IsRichText = isRichText;
        }

        public bool IsRichText { get; }

        public override string ToString()
        {
            return _text;
        }

        public static implicit operator string(Description description)
        {
            return description?._text;
        }
    }

    /// <summary>The element a finding is on.</summary>
    public class Component
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public ComponentResult? Result { get; set; }
    }

    /// <summary>A component's result.</summary>
    public enum ComponentResult
    {
        Pass,
        NotSatisfy,
    }
}
