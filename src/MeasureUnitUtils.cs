/*
 * Keeps a lazily built, cached list of default measurement units and converts values with it. The
 * list starts from the first IDBInformation in the inherited _data store, and any measure types it
 * lacks are filled in from the factory defaults. The list is reused until Destroy clears it, after
 * which the next lookup rebuilds it.
 */
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm
{
    public class MeasureUnitUtils : GlobalDataFilter
    {
        static public List<MeasureUnit> DefaultUnits;
        /// <summary>
        /// Clears the shared list in place before dropping it, so a caller still holding the
        /// reference sees it empty.
        /// </summary>
        static public void Destroy()
        {
            if (DefaultUnits != null)
            {
                DefaultUnits.Clear();
                DefaultUnits = null;
            }
        }
        /// <summary>
        /// Find returns the first unit of that type, or null if there is none.
        /// </summary>
        static public MeasureUnit GetDefaultUnit(MeasureType t)
        {
            return GetDefaultUnits().Find(u => u.MeasureType == t);
        }
        static private List<MeasureUnit> GetDefaultUnits()
        {
            if (DefaultUnits == null)
            {
                var idb = _data.Get<IDBInformation>().FirstOrDefault();
                List<MeasureUnit> units = idb.GetDefaultMeasureUnits();
                List<MeasureUnit> idbDefaults = MeasureUnitFactory.GetIdbDefaultUnits();
                if (!units.Any())
                {
                    units = idbDefaults;
                }
                else
                {
                    //补齐所有类别的默认单位
                    var lacks = idbDefaults.FindAll(c => !units.Any(u => u.MeasureType == c.MeasureType));
                    units.AddRange(lacks);
                }
                DefaultUnits = units;
            }
            return DefaultUnits;
        }
        public static bool Convert(double srcVal, MeasureType measureType, int toDisplayUnit, out double desVal)
        {
            return MeasureValue.Convert(GetDefaultUnit(measureType), srcVal, toDisplayUnit, out desVal);
        }
    }
}
