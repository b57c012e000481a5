/*
 * Maps clause numbers to inspector types by scanning the public types of this assembly for
 * ClauseIndexAttribute. The scan happens only when the factory is built for TupleType.Clause. On
 * request it creates a fresh inspector for a given number.
 */
namespace FENBEVO.IDBAlgorithm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using FENBEVO.IDBCommon;

    /// <summary>
    /// 检验工厂
    /// </summary>
    public class InspectionFactory
    {
        #region Private Fields

        /// <summary>
        /// This is filled once by Initialize; for any other TupleType it stays empty, so
        /// ClauseIndexes is empty and every lookup returns null.
        /// </summary>
        private readonly Dictionary<string, Type> _clauseDict = new Dictionary<string, Type>();

        #endregion Private Fields

        #region Public Constructors

        public InspectionFactory(TupleType tupleType)
        {
            var assembly = Assembly.GetExecutingAssembly();
            Initialize(assembly, tupleType);
        }

        #endregion Public Constructors

        #region Public Properties

        public List<string> ClauseIndexes => _clauseDict.Keys.ToList();

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// 获取条文检验器
        /// </summary>
        ///
        /// <param name="uniqueNumber">条文编号</param>
        /// <returns>条文检验器</returns>
        public IClauseInspector GetItemInspection(string uniqueNumber)
        {
            // Each call builds a new instance through the type's parameterless constructor; the as
            // cast yields null if the type is not an IClauseInspector.
            return _clauseDict.TryGetValue(uniqueNumber, out var type)
                ? Activator.CreateInstance(type) as IClauseInspector
                : null;
        }

        #endregion Public Methods

        #region Private Methods

        private void Initialize(Assembly assembly, TupleType tupleType)
        {
            var types = assembly.GetExportedTypes();
            if (tupleType != TupleType.Clause)
            {
                return;
            }

            foreach (var type in types)
            {
                var attribute = type.GetCustomAttribute<ClauseIndexAttribute>();
                if (attribute != null)
                {
                    // Dictionary.Add throws if two exported types carry the same clause number.
                    _clauseDict.Add(attribute.Number, type);
                }
            }
        }

        #endregion Private Methods
    }
}
