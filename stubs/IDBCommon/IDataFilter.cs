// Stand-in for the model-checking platform (FENBEVO.IDBCommon): the building model's query surface
// and its helpers for spaces and enum values.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;

namespace FENBEVO.IDBCommon
{
    /// <summary>The building model as the platform hands it to an inspector.</summary>
    public interface IDataFilter
    {
        /// <summary>Every model object that is a <typeparamref name="T"/>.</summary>
        List<T> Get<T>();

        /// <summary>The model's objects of <typeparamref name="T"/> by their Id.</summary>
        Dictionary<long, T> GetDict<T>();

        /// <summary>The model's objects of the entity type with the given name.</summary>
        IEnumerable<object> GetModels(string typeName);

        /// <summary>The building information the checks use by default (the first one).</summary>
        BuildingInfo GetDefaultBuildingInfo();
    }

    /// <summary>Queries for spaces.</summary>
    public static class DataFilterExtension4Space
    {
        /// <summary>The spaces of any of the categories; all spaces when none is given.</summary>
        public static List<Space> GetSpaces(this IDataFilter data, params SpaceCategory[] categories)
        {
            var spaces = data.Get<Space>();
            return categories.Length == 0 ? spaces : spaces.FindAll(s => s.IsOneOf(categories));
        }

        /// <summary>The spaces of the category: by their main category alone, or by any of theirs.</summary>
        public static List<Space> GetSpaces(this IDataFilter data, SpaceCategory category, bool anyCategory)
        {
            return anyCategory ? data.GetSpaces(category) : data.Get<Space>().FindAll(s => s.SpaceCategory == category);
        }

        /// <summary>The spaces that are rooms (see <see cref="Space.IsRoom"/>).</summary>
        public static List<Space> GetRooms(this IDataFilter data)
        {
            return data.Get<Space>().FindAll(s => s.IsRoom());
        }
    }

    /// <summary>Conversions the platform offers for model values.</summary>
    public static class DataFilter
    {
        /// <summary>
        /// The parameter type of a model property and the unit of its values, from its [Parameter];
        /// Undefined and null when it has none.
        /// </summary>
        public static ParameterType GetParameterType(PropertyInfo property, ref ParameterType type, ref MeasureUnit unit)
        {
            var parameter = property?.GetCustomAttribute<ParameterAttribute>();
            type = parameter?.Type ?? ParameterType.Undefined;
            var measureType = type.ToMeasureType();
            unit = measureType == null ? null : parameter.Unit == null
                ? MeasureUnitFactory.GetIdbDefaultUnit(measureType.Value)
                : MeasureUnitFactory.GetUnit(measureType.Value, parameter.Unit);
            return type;
        }

        /// <summary>
        /// The member of <paramref name="enumType"/> named <paramref name="name"/> (or so described),
        /// or null when there is none.
        /// </summary>
        public static object ToEnumValue(Type enumType, string name)
        {
            if (enumType == null || !enumType.IsEnum || string.IsNullOrEmpty(name))
            {
                return null;
            }
            foreach (var field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.Name == name || field.GetCustomAttribute<DescriptionAttribute>()?.Description == name)
                {
                    return field.GetValue(null);
                }
            }
            return null;
        }
    }
}
