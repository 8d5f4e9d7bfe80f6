namespace Common
{
    /// <summary>
    /// 应用程序设置，由宿主程序启动时赋值
    /// </summary>
    public static class Global_Var
    {
        public static string PrintXmlFilePath = "";//打印XML文件的磁盘目录
        public static string PrintEtFilePath = "";//Web应用的根URL
        /// <summary>
        /// All three stay empty until the host assigns them before printing.
        /// </summary>
        public static string ConnectionString = "";//数据库连接字符串
    }
}
