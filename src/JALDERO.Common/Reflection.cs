/*
 * Finds an entity class by name and creates an instance. The list of concrete BaseEntity
 * subclasses in the entity assembly, excluding DataTableBaseEntity, is built once when the class
 * is first used.
 */
using System;
using System.Linq;
using JALDERO.DBModule;

namespace JALDERO.Common
{
    public static class Reflection
    {
        private static readonly Type[] EntityTypes = typeof(BaseEntity).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseEntity)) && !t.IsAbstract && t != typeof(DataTableBaseEntity)).ToArray();

        /// <summary>
        /// 按类名创建实体实例，没有该实体类时为null
        /// </summary>
        public static object CreateEntitysInstance(string name)
        {
            // Matching is case-sensitive, on the class name without its namespace; an unknown name
            // gives null.
            var type = EntityTypes.FirstOrDefault(t => t.Name == name);
            return type == null ? null : Activator.CreateInstance(type);
        }
    }
}
