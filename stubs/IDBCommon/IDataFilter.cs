// Stand-in for the model-checking platform (FENBEVO.IDBCommon): the building model's query surface.
using System.Collections.Generic;

namespace FENBEVO.IDBCommon
{
    /// <summary>The building model as the platform hands it to an inspector.</summary>
    public interface IDataFilter
    {
        /// <summary>Every model object that is a <typeparamref name="T"/>.</summary>
        List<T> Get<T>();
    }
}
