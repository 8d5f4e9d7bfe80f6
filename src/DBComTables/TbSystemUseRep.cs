namespace DBComTables.Sys
{
    /// <summary>
    /// Tb_System_UseRep 模块打印模板
    /// </summary>
    public class TbSystemUseRep
    {
        public string SQLEx { get; set; }//附加查询条件
    }
}
