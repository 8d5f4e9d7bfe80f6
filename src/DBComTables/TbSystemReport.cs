namespace DBComTables.Sys
{
    /// <summary>
    /// Tb_System_Report 报表类型打印模板
    /// </summary>
    public class TbSystemReport
    {
        public string SQLEx { get; set; }//附加查询条件
    }
}
