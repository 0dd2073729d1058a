/*
 * Pairs a foreign-key column name with the table it references, as filled by BaseEntity.GetFKey.
 */
namespace JALDERO.DBModule
{
    /// <summary>
    /// 外键：本表列名与所引用的表
    /// </summary>
    public class SysTableFKey
    {
        string _fieldName, _fkTableName;

        public string FieldName { get { return _fieldName; } set { _fieldName = value; } }
        public string FKTableName { get { return _fkTableName; } set { _fkTableName = value; } }
    }
}
