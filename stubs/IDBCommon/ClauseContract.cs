// Stand-in for the model-checking platform (FENBEVO.IDBCommon): the plug-in contract through which
// the platform finds clause inspectors, hands them the building model and the clause's rule, and
// takes back their findings. Only the members that FENBEVO.IDBAlgorithm calls are here.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace FENBEVO.IDBCommon
{
    /// <summary>Binds a clause inspector class to its clause number.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ClauseIndexAttribute : Attribute
    {
        public ClauseIndexAttribute()
        {
        }

        public ClauseIndexAttribute(string number)
        {
            Number = number;
        }

        public string Number { get; set; }
    }

    /// <summary>What the platform calls on each clause inspector.</summary>
    public interface IClauseInspector
    {
        object Inspect(IDataFilter _data, InspectRule _rule);
    }

    /// <summary>Base of every clause inspector.</summary>
    public abstract class ClauseInspector : IClauseInspector
    {
        /// <summary>The clause number of the inspector's [ClauseIndex].</summary>
        public string ClauseId => GetType().GetCustomAttribute<ClauseIndexAttribute>()?.Number;

        /// <summary>Components that an inspector hands to its IssueModel as details.</summary>
        public List<Component> DetailComponents { get; } = new List<Component>();

        /// <summary>An inspector without checks of its own finds nothing: null.</summary>
        public virtual object Inspect(IDataFilter _data, InspectRule _rule)
        {
            return null;
        }
    }

    /// <summary>The clause's rule as the platform hands it in.</summary>
    public class InspectRule
    {
        public List<FENBEVO.DesignRule.SubItem> SubItems { get; set; } = new List<FENBEVO.DesignRule.SubItem>();
    }

    /// <summary>
    /// Base of src's helpers that read the model the platform loaded: the platform keeps that model
    /// in the static <see cref="_data"/>.
    /// </summary>
    public class GlobalDataFilter
    {
        public static IDataFilter _data { get; set; }

        /// <summary>Forgets the loaded model.</summary>
        public static void Destory()
        {
            _data = null;
        }
    }
}
