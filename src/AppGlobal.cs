/*
 * String helpers for report output: lenient date formatting, lenient integer parsing, and a random
 * number used in report file names.
 */
using System;

namespace CallCenter
{
    public static class AppGlobal
    {
        static Random _Random = new Random();

        /// <summary>
        /// 把日期字符串格式为 '****年**月**日'，不是日期的原样返回
        /// </summary>
        public static string StrDateToDate(string str)
        {
            DateTime dt;
            // TryParse uses the current culture; for example "2013-01-05" gives "2013年01月05日",
            // while null or non-date text is returned unchanged.
            if (DateTime.TryParse(str, out dt))
            {
                return dt.ToString("yyyy年MM月dd日");
            }
            return str;
        }

        /// <summary>
        /// 字符串转为整数，不是整数的返回0
        /// </summary>
        public static int StrToInt(string str)
        {
            int i;
            // Null, non-numeric and out-of-range text all give 0.
            if (int.TryParse(str, out i))
            {
                return i;
            }
            return 0;
        }

        /// <summary>
        /// 报表文件名称用的随机数
        /// </summary>
        public static string ReportRnd()
        {
            // System.Random is not thread-safe, so the one shared instance is locked.
            lock (_Random)
            {
                return _Random.Next().ToString();
            }
        }
    }
}
