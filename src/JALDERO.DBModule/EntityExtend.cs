/*
 * Reads an entity's key column name and its key value as a Guid.
 */
using System;
using JALDERO.Common;

namespace JALDERO.DBModule
{
    public static class EntityExtend
    {
        /// <summary>
        /// 主键列名
        /// </summary>
        public static string getKey(BaseEntity entity)
        {
            return entity.GetTableKeyField();
        }

        /// <summary>
        /// Guid主键值，不是Guid时为null
        /// </summary>
        public static Guid? GetKeyFieldValue(BaseEntity entity)
        {
            var value = Globals.GetPropertyValue(entity, getKey(entity));
            if (value is Guid)
            {
                return (Guid)value;
            }
            Guid id;
            // Text in Guid form is parsed. Anything else, such as an int key 5 or a null value,
            // gives null.
            return value != null && Guid.TryParse(value.ToString(), out id) ? id : (Guid?)null;
        }
    }
}
