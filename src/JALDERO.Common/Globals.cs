/*
 * Turns entity names and JSON into entity objects, reads and writes entity values by column name,
 * converts values to a property's type, serializes rows and tables to JSON, and checks file
 * extensions. Row-backed DataTableBaseEntity instances are accessed through their DataRow, other
 * entities through public properties found by reflection. JSON goes through JavaScriptSerializer
 * with no length limit. Output values pass through JsonValue, so nulls become "" and dates a fixed
 * text form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using JALDERO.DBModule;

namespace JALDERO.Common
{
    public static class Globals
    {
        #region 实体

        public static object getEntity(string entityName)
        {
            return Reflection.CreateEntitysInstance(entityName);
        }

        /// <summary>
        /// JSON转为实体类实例，没有该实体类时为null
        /// </summary>
        public static object JSONtoObject(string entityName, string json)
        {
            // An unknown entity name gives null and the JSON is ignored; empty JSON gives a new
            // entity with default values.
            var entity = getEntity(entityName);
            if (entity != null && !string.IsNullOrEmpty(json))
            {
                foreach (var item in ConvertToDictionary(json))
                {
                    // For a property-based entity, keys with no writable property are skipped.
                    SetPropertyValue(entity, item.Key, item.Value);
                }
            }
            return entity;
        }

        public static object GetPropertyValue(object obj, string name)
        {
            var entity = obj as DataTableBaseEntity;
            if (entity != null)
            {
                // A missing column and a DBNull cell both read as null, as an unknown property
                // name does below.
                return entity.DRow != null && entity.DRow.Table.Columns.Contains(name) && entity.DRow[name] != DBNull.Value ? entity.DRow[name] : null;
            }
            var property = obj.GetType().GetProperty(name);
            return property == null ? null : property.GetValue(obj, null);
        }

        public static void SetPropertyValue(object obj, string name, object value)
        {
            var entity = obj as DataTableBaseEntity;
            if (entity != null)
            {
                // Row-backed entities receive the value unconverted at this point.
                entity.SetValue(name, value);
                return;
            }
            var property = obj.GetType().GetProperty(name);
            if (property != null && property.CanWrite)
            {
                var converted = ConvertValue(value, property.PropertyType);
                // A null for a non-nullable value type becomes that type's default. For example,
                // "" for an int property converts to null and stores 0. Nullable and reference
                // types keep null.
                property.SetValue(obj, converted == null && property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null ? Activator.CreateInstance(property.PropertyType) : converted, null);
            }
        }

        /// <summary>
        /// 把值转换为列或属性的类型，空值为null
        /// </summary>
        public static object ConvertValue(object value, Type type)
        {
            // Nullable<T> is unwrapped first, so int? converts like int.
            type = Nullable.GetUnderlyingType(type) ?? type;
            // An empty string means null for every target except string; a string property keeps
            // "".
            if (value == null || value == DBNull.Value || (value as string == "" && type != typeof(string)))
            {
                return null;
            }
            // A value that already has the target type is returned unchanged.
            if (type == typeof(object) || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(Guid))
            {
                // Convert.ChangeType does not produce Guids, so they are parsed from text; a
                // malformed string throws FormatException.
                return new Guid(value.ToString());
            }
            // The invariant culture is used, so "1.5" becomes 1.5m for a decimal on any server
            // locale; an unconvertible value throws.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        #endregion

        #region JSON

        private static JavaScriptSerializer CreateSerializer()
        {
            // Raising MaxJsonLength to int.MaxValue keeps large tables from exceeding the
            // serializer's default length limit.
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        }

        /// <summary>
        /// 输出用的值：空值为""，日期为yyyy-MM-dd HH:mm:ss
        /// </summary>
        public static object JsonValue(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return "";
            }
            if (value is DateTime)
            {
                // Dates become text here instead of JavaScriptSerializer's own \/Date(...)\/ form.
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            }
            // Guids are turned into their string form; other values pass to the serializer as they
            // are.
            return value is Guid ? value.ToString() : value;
        }

        public static string ToJson(object value)
        {
            return CreateSerializer().Serialize(value);
        }

        private static Dictionary<string, object> RowToDictionary(DataRow row)
        {
            // Each row becomes a dictionary keyed by column name, so it serializes as one JSON
            // object.
            return row.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => JsonValue(row[c]));
        }

        public static string DataRowToJSON(DataRow row)
        {
            return ToJson(RowToDictionary(row));
        }

        public static string DataTableToJSON(DataTable dt)
        {
            if (dt == null)
            {
                // A null table serializes as an empty array.
                return "[]";
            }
            return ToJson(dt.Rows.Cast<DataRow>().Select(RowToDictionary).ToList());
        }

        public static string Dtb2Json(DataTable dt)
        {
            return DataTableToJSON(dt);
        }

        public static T JSonToObject<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                // Null or empty JSON gives default(T), which is null for reference types.
                return default(T);
            }
            return CreateSerializer().Deserialize<T>(json);
        }

        public static Dictionary<string, object> ConvertToDictionary(string json)
        {
            // The result is never null: empty JSON gives an empty dictionary.
            return JSonToObject<Dictionary<string, object>>(json) ?? new Dictionary<string, object>();
        }

        #endregion

        #region 文件

        /// <summary>
        /// 扩展名(不含.)
        /// </summary>
        public static string GetExtensions(string path)
        {
            // For example, "Report.XLSX" gives "xlsx", and a name with no extension gives "".
            return Path.GetExtension(path).TrimStart('.').ToLower();
        }

        /// <summary>
        /// 文件扩展名是否在exts中
        /// </summary>
        public static bool IIFExistExtension(string fileName, string[] exts)
        {
            // The extension is lower-cased but the exts entries are compared exactly, so they must
            // be given in lower case to match.
            return exts.Contains(GetExtensions(fileName));
        }

        #endregion
    }
}
