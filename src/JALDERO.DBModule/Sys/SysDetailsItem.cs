/*
 * Holds one detail entry's table name; it is not an entity and maps to no table.
 */
namespace JALDERO.DBModule.Sys
{
    /// <summary>
    /// 自定义表单detail_json中的明细项
    /// </summary>
    public class SysDetailsItem
    {
        public string DetailsTableName { get; set; }
    }
}
