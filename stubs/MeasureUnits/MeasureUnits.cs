// Stand-in for the model-checking platform (FENBEVO.IDBModel.MeasureUnits): measure units, values
// with a unit, their conversion and the parsing of rule texts such as "1.1m".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace FENBEVO.IDBModel.MeasureUnits
{
    public enum MeasureType
    {
        Length,
        Area,
        Volume,
        Time,
    }

    /// <summary>A unit of one measure type: its size in the type's base unit (m, m², m³, s) and the texts that name it.</summary>
    public class MeasureUnit
    {
        public MeasureUnit(MeasureType measureType, string en, double size, params string[] aliases)
        {
            MeasureType = measureType;
            EN = en;
            Size = size;
            Names = new[] { en }.Concat(aliases).ToArray();
        }

        /// <summary>The unit's symbol.</summary>
        public string EN { get; }

        public MeasureType MeasureType { get; }

        public double Size { get; }

        public string[] Names { get; }
    }

    /// <summary>The units that the platform knows, and the model's default unit of each measure type.</summary>
    public static class MeasureUnitFactory
    {
        private static readonly List<MeasureUnit> Units = new List<MeasureUnit>
        {
            new MeasureUnit(MeasureType.Length, "mm", 0.001, "毫米"),
            new MeasureUnit(MeasureType.Length, "m", 1, "米"),
            new MeasureUnit(MeasureType.Length, "in", 0.0254, "英寸"),
            new MeasureUnit(MeasureType.Length, "ft", 0.3048, "英尺"),
            new MeasureUnit(MeasureType.Area, "mm²", 1e-6, "mm2", "平方毫米"),
            new MeasureUnit(MeasureType.Area, "m²", 1, "m2", "㎡", "平方米"),
            new MeasureUnit(MeasureType.Volume, "mm³", 1e-9, "mm3", "立方毫米"),
            new MeasureUnit(MeasureType.Volume, "m³", 1, "m3", "立方米"),
            new MeasureUnit(MeasureType.Time, "s", 1, "秒"),
            new MeasureUnit(MeasureType.Time, "min", 60, "分钟"),
            new MeasureUnit(MeasureType.Time, "h", 3600, "小时"),
        };

        /// <summary>The model's units: lengths in mm, areas in m², volumes in m³, times in s.</summary>
        private static readonly string[] IdbDefaults = { "mm", "m²", "m³", "s" };

        /// <summary>The unit of <paramref name="measureType"/> that <paramref name="text"/> names; null when none.</summary>
        public static MeasureUnit GetUnit(MeasureType measureType, string text)
        {
            var name = (text ?? string.Empty).Trim();
            return Units.FirstOrDefault(u => u.MeasureType == measureType && u.Names.Contains(name));
        }

        /// <summary>The length unit of a model whose coordinates are in <paramref name="category"/>.</summary>
        public static MeasureUnit GetUnit(LengthCategory category)
        {
            switch (category)
            {
                case LengthCategory.MillimeterUnit:
                    return GetUnit(MeasureType.Length, "mm");
                case LengthCategory.InchUnit:
                    return GetUnit(MeasureType.Length, "in");
                case LengthCategory.FootUnit:
                    return GetUnit(MeasureType.Length, "ft");
                default:
                    return null;
            }
        }

        public static MeasureUnit GetIdbDefaultUnit(MeasureType measureType)
        {
            return GetIdbDefaultUnits().First(u => u.MeasureType == measureType);
        }

        /// <summary>A new list of the model's default units, one per measure type.</summary>
        public static List<MeasureUnit> GetIdbDefaultUnits()
        {
            return Units.Where(u => IdbDefaults.Contains(u.EN)).ToList();
        }

        /// <summary>
        /// The unit that a unit-system code names for <paramref name="measureType"/>: 1 the metre
        /// system (m, m², m³), 2 the millimetre system (mm, mm², mm³); for time, 3 hours (the unit
        /// src prints a converted time in).
        /// </summary>
        internal static MeasureUnit GetUnit(MeasureType measureType, int unitCode)
        {
            if (measureType == MeasureType.Time)
            {
                return unitCode == 3 ? GetUnit(measureType, "h") : null;
            }
            var power = measureType == MeasureType.Length ? string.Empty : measureType == MeasureType.Area ? "²" : "³";
            switch (unitCode)
            {
                case 1:
                    return GetUnit(measureType, "m" + power);
                case 2:
                    return GetUnit(measureType, "mm" + power);
                default:
                    return null;
            }
        }
    }

    /// <summary>Units that src names directly.</summary>
    public static class GlobalUnits
    {
        public static readonly MeasureUnit MM = MeasureUnitFactory.GetUnit(MeasureType.Length, "mm");
    }

    /// <summary>Unit-system codes of lengths (see <see cref="MeasureUnitFactory.GetUnit(MeasureType, int)"/>).</summary>
    public enum UnitDecimalLength
    {
        DecimalMillimeter = 2,
    }

    /// <summary>Unit-system codes of areas (see <see cref="MeasureUnitFactory.GetUnit(MeasureType, int)"/>).</summary>
    public enum UnitDecimalArea
    {
        DecimalMillimeter = 2,
    }

    public enum LengthCategory
    {
        MillimeterUnit,
        InchUnit,
        FootUnit,
    }

    /// <summary>What a model property measures; Undefined for a plain number.</summary>
    public enum ParameterType
    {
        Undefined,
        Length,
        Area,
        Volume,
        Time,
    }

    public static class ParameterTypeExtension
    {
        /// <summary>The measure type of the parameter type; null for Undefined.</summary>
        public static MeasureType? ToMeasureType(this ParameterType type)
        {
            switch (type)
            {
                case ParameterType.Length:
                    return MeasureType.Length;
                case ParameterType.Area:
                    return MeasureType.Area;
                case ParameterType.Volume:
                    return MeasureType.Volume;
                case ParameterType.Time:
                    return MeasureType.Time;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Marks a model property as a measure: its parameter type and the unit of its stored values
    /// (when none is given, the model's default unit of that measure).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterAttribute : Attribute
    {
        public ParameterAttribute(ParameterType type, string unit = null)
        {
            Type = type;
            Unit = unit;
        }

        public ParameterType Type { get; }

        public string Unit { get; }
    }

    /// <summary>A value with its unit.</summary>
    public class MeasureValue
    {
        public MeasureUnit Unit { get; set; }

        public double Value { get; set; }

        /// <summary>Converts <paramref name="value"/> from unit <paramref name="from"/> to <paramref name="to"/>; false when they don't measure the same.</summary>
        public static bool Convert(MeasureUnit from, double value, MeasureUnit to, out double result)
        {
            result = 0;
            if (from == null || to == null || from.MeasureType != to.MeasureType)
            {
                return false;
            }
            result = value * from.Size / to.Size;
            return true;
        }

        /// <summary>Converts to the unit that the unit-system code <paramref name="toUnitCode"/> names.</summary>
        public static bool Convert(MeasureUnit from, double value, int toUnitCode, out double result)
        {
            result = 0;
            return from != null && Convert(from, value, MeasureUnitFactory.GetUnit(from.MeasureType, toUnitCode), out result);
        }

        public bool Convert(MeasureUnit to, out double result)
        {
            return Convert(Unit, Value, to, out result);
        }

        /// <summary>Converts to the model's default unit of the value's measure type.</summary>
        public bool ConvertToIDBDefault(out double result)
        {
            result = 0;
            return Unit != null && Convert(MeasureUnitFactory.GetIdbDefaultUnit(Unit.MeasureType), out result);
        }
    }

    /// <summary>Reads a number followed by a unit ("1.1m", "2.5 h"); a bare number is in the model's default unit.</summary>
    public class TextValueParser
    {
        private static readonly Regex NumberAndUnit = new Regex(@"^\s*([-+]?\d+(?:\.\d+)?|[-+]?\.\d+)\s*(.*?)\s*$");

        public static TextValueParser Instance { get; } = new TextValueParser();

        public bool TryParse(string text, MeasureType measureType, out MeasureValue value)
        {
            value = null;
            var match = NumberAndUnit.Match(text ?? string.Empty);
            if (!match.Success)
            {
                return false;
            }
            var unitText = match.Groups[2].Value;
            var unit = unitText.Length == 0 ? MeasureUnitFactory.GetIdbDefaultUnit(measureType) : MeasureUnitFactory.GetUnit(measureType, unitText);
            if (unit == null)
            {
                return false;
            }
            value = new MeasureValue { Unit = unit, Value = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) };
            return true;
        }

        /// <summary>Reads the text and converts it to the unit that the unit-system code <paramref name="toUnitCode"/> names.</summary>
        public bool TryParse(string text, MeasureType measureType, int toUnitCode, out double value)
        {
            value = 0;
            return TryParse(text, measureType, out MeasureValue parsed) && MeasureValue.Convert(parsed.Unit, parsed.Value, toUnitCode, out value);
        }
    }
}
