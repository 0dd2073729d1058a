/*
 * Serializes entities to JSON from their own public properties, with values normalized by
 * Globals.JsonValue. The list form joins entity objects with commas and leaves the brackets to the
 * caller.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JALDERO.DBModule;

namespace JALDERO.Common
{
    public static class JsonExtension
    {
        /// <summary>
        /// 实体的JSON对象
        /// </summary>
        public static string ToJSON(this BaseEntity entity)
        {
            // DeclaredOnly leaves out inherited members such as TableKeyField, so only the
            // entity's own properties appear.
            var properties = entity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            return Globals.ToJson(properties.ToDictionary(p => p.Name, p => Globals.JsonValue(p.GetValue(entity, null))));
        }

        /// <summary>
        /// 实体列表的JSON对象，以逗号分隔(不含[])
        /// </summary>
        public static string ToJSON(this IList<BaseEntity> list)
        {
            // Both a null list and an empty list give "".
            return list == null ? "" : string.Join(",", list.Select(p => p.ToJSON()));
        }
    }
}
