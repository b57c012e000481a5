using System.Collections.Generic;
using System.IO;
using System.Linq;
using FENBEVO.IDBAlgorithm.Example;
using FENBEVO.IDBCommon;
using Newtonsoft.Json.Linq;
using Xunit;

// src's helpers read the model from one static (GlobalDataFilter._data): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FENBEVO.IDBAlgorithm.Tests
{
    /// <summary>Runs a clause on a model of example/models as the start does.</summary>
    internal static class ClauseRun
    {
        /// <summary>Loads example/models/<paramref name="modelFile"/>, changed by <paramref name="edit"/> when one is given, and makes it the model src reads.</summary>
        public static ModelDataFilter Load(string modelFile, System.Action<JObject> edit = null)
        {
            var dir = new DirectoryInfo(System.AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "IDBAlgorithm.sln")))
            {
                dir = dir.Parent;
            }
            var text = File.ReadAllText(Path.Combine(dir.FullName, "example", "models", modelFile));
            if (edit != null)
            {
                var json = JObject.Parse(text);
                edit(json);
                text = json.ToString();
            }
            var model = ModelDataFilter.Parse(text);
            Program.Use(model);
            return model;
        }

        /// <summary>The clause's result on the model: an IssueModel, or null when it had nothing to check.</summary>
        public static IssueModel Inspect(string modelFile, string clauseNumber, InspectRule rule = null)
        {
            return Inspect(Load(modelFile), clauseNumber, rule);
        }

        /// <summary>The clause's result on a model that is already loaded.</summary>
        public static IssueModel Inspect(ModelDataFilter model, string clauseNumber, InspectRule rule = null)
        {
            var inspector = new InspectionFactory(TupleType.Clause).GetItemInspection(clauseNumber);
            return (IssueModel)inspector.Inspect(model, rule ?? new InspectRule());
        }

        /// <summary>Every finding of the result, with the description of its case.</summary>
        public static List<(string Case, Component Finding)> Findings(IssueModel result)
        {
            return result.IssueDic.Cases.SelectMany(c => c.Components.Select(f => ((string)c.Issue, f))).ToList();
        }
    }
}
