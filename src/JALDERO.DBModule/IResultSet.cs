namespace JALDERO.DBModule
{
    /// <summary>
    /// 存储过程结果集
    /// </summary>
    public interface IResultSet
    {
        int Rows { get; }

        /// <summary>
        /// 第index行的值(object[])
        /// </summary>
        object GetRow(int index);
    }
}
