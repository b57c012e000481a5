/*
 * Registry and base for predefined LOR checkers. On first use, reflection instantiates every
 * public, non-abstract subtype in the executing assembly and caches the instances. The static
 * Match returns the first cached checker whose own Match accepts the element and clause. Check is
 * then called on that checker.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm
{
    public abstract class PredefLORChecker : GlobalDataFilter, ILORChecker
    {
        public static bool Match(object element, LOR lor, out ILORChecker checker)
        {
            var checkers = GetAllPredefCheckers();
            // The first match wins, in the order GetTypes returned the types, so overlapping Match
            // rules depend on that order.
            checker = checkers.Find(c => c.Match(element, lor));
            return checker != null;
        }

        /// <summary>
        /// Filled once and reused. Every checker instance is therefore shared across all calls.
        /// </summary>
        private static List<PredefLORChecker> m_checkers;
        public static List<PredefLORChecker> GetAllPredefCheckers()
        {
            if (m_checkers == null)
            {
                m_checkers = new List<PredefLORChecker>();
                Type[] types = Assembly.GetExecutingAssembly().GetTypes();
                Type baseType = typeof(PredefLORChecker);
                foreach (var t in types)
                {
                    if (t.IsPublic && !t.IsAbstract && baseType.IsAssignableFrom(t))
                    {
                        // CreateInstance uses the public parameterless constructor, so every
                        // subtype needs one.
                        var checker = Activator.CreateInstance(t) as PredefLORChecker;
                        m_checkers.Add(checker);
                    }
                }
            }
            return m_checkers;
        }

        public abstract bool Match(object element, LOR lor);

        public abstract CheckResult Check(object element, LOR lor, CheckOptions options);
    }
}
