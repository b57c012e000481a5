// The start: does the platform's part for FENBEVO.IDBAlgorithm and no more. It loads a model file,
// makes it the model that src's helpers read, finds each clause inspector by its number, runs it on
// the model and prints its findings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FENBEVO.IDBAlgorithm;
using FENBEVO.IDBCommon;
using Newtonsoft.Json;

namespace FENBEVO.IDBAlgorithm.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0 || args[0].StartsWith("-"))
            {
                Console.Error.WriteLine("usage: example MODEL.json [--rules RULES.json] [CLAUSE-NUMBER ...]");
                return 2;
            }

            string rulesPath = null;
            var numbers = new List<string>();
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--rules" && i + 1 < args.Length)
                {
                    rulesPath = args[++i];
                }
                else
                {
                    numbers.Add(args[i]);
                }
            }

            var model = ModelDataFilter.Load(args[0]);
            var rule = rulesPath == null ? new InspectRule() : JsonConvert.DeserializeObject<InspectRule>(File.ReadAllText(rulesPath));
            Run(model, rule, numbers, Console.Out);
            return 0;
        }

        /// <summary>Maps the rule items' values as the platform does (an enum value becomes its number), then runs each clause (every clause when none is named) on the model and prints its findings.</summary>
        public static void Run(IDataFilter model, InspectRule rule, IList<string> numbers, TextWriter output)
        {
            Use(model);
            foreach (var item in rule.SubItems.SelectMany(s => s.RuleItems))
            {
                new RuleValueMapping(RuleOps.GetModelDef()).MapValue(item);
            }
            var factory = new InspectionFactory(TupleType.Clause);
            if (numbers.Count == 0)
            {
                numbers = factory.ClauseIndexes.OrderBy(n => n, StringComparer.Ordinal).ToList();
            }

            foreach (var number in numbers)
            {
                output.WriteLine($"== {number}");
                var inspector = factory.GetItemInspection(number);
                if (inspector == null)
                {
                    output.WriteLine("unknown clause number");
                    continue;
                }
                try
                {
                    Print(inspector.Inspect(model, rule), output);
                }
                catch (Exception e)
                {
                    output.WriteLine($"error: {e.GetType().Name}: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Makes the model the one that src's helpers read (GlobalDataFilter._data), after dropping
        /// what they cached of the model before: every helper's static Destroy (or Destory).
        /// </summary>
        public static void Use(IDataFilter model)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly;
            foreach (var type in typeof(InspectionFactory).Assembly.GetTypes())
            {
                var destroy = type.GetMethod("Destroy", flags, Type.EmptyTypes) ?? type.GetMethod("Destory", flags, Type.EmptyTypes);
                destroy?.Invoke(null, null);
            }
            GlobalDataFilter._data = model;
        }

        private static void Print(object result, TextWriter output)
        {
            if (result is not IssueModel issues)
            {
                output.WriteLine(result == null ? "nothing to check" : $"result: {result}");
                return;
            }
            if (!issues.IssueDic.Cases.Any())
            {
                output.WriteLine("no findings");
            }
            foreach (var issueCase in issues.IssueDic.Cases)
            {
                output.WriteLine($"case {issueCase.CaseName}: {(string)issueCase.Issue}");
                foreach (var component in issueCase.Components)
                {
                    var verdict = component.Result?.ToString() ?? "fail";
                    var drawings = component.Annotation == null ? string.Empty : $" [{component.Annotation.Count} drawings]";
                    output.WriteLine($"  {verdict}  {component.Name} (#{component.Id}): {component.Description}{drawings}");
                }
            }
        }
    }
}
