namespace CallCenter
{
    /// <summary>
    /// 单元格
    /// </summary>
    public struct stCell
    {
        public int row;//行标
        public int col;//列标
        public string val;//内容
        /// <summary>
        /// Tests expect a foot cell at row 2 to land on row 5 after three data rows.
        /// </summary>
        public bool IsFoot;//是否组合到尾部XML表
    }

    /// <summary>
    /// 打印命令
    /// </summary>
    public struct stCommand
    {
        public string val;//打印命令
        public bool IsFoot;//是否组合到尾部XML表
    }

    /// <summary>
    /// 新增列
    /// </summary>
    public struct stNewCol
    {
        public string colsign;//列名
        public string colformat;//格式
        public string colval;//来源列
    }
}
