/*
 * Loads a data table from an XML file, then has AppPrint turn it into a print XML file using the
 * stored template for a module ID and report type. Before printing it fills the shared settings in
 * Global_Var: connection string, output folder and web root. With a fourth argument it calls
 * PrintRow with that template ID, otherwise Print. It writes the returned URL and the file's path,
 * or exits with 2 when no template matched.
 */
using System;
using System.Data;
using System.IO;

using CallCenter;

namespace Example
{
    /// <summary>
    /// 调用页面的打印部分：读入数据表，按模板生成打印XML文件
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // The table file, module ID and report type are required; the template ID is optional.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Example <table.xml> <CommID> <RepType> [UseRepID]");
                return 1;
            }

            Common.Global_Var.ConnectionString = Environment.GetEnvironmentVariable("CALLCENTER_DB") ?? "Host=localhost;Username=postgres;Database=postgres";
            Common.Global_Var.PrintXmlFilePath = Path.Combine(Directory.GetCurrentDirectory(), "reports");
            Common.Global_Var.PrintEtFilePath = "http://localhost/CallCenter";

            // 表要从它的DataSet中取出，AppPrint会把它加入自己的DataSet
            DataSet ds = new DataSet();
            // Only the first table read from the file is printed; any others are ignored.
            ds.ReadXml(args[0]);
            DataTable dt = ds.Tables[0];
            // A DataTable can belong to only one DataSet, so adding it to another while this one
            // still owns it would throw.
            ds.Tables.Remove(dt);

            AppPrint print = new AppPrint();
            print.UserName = Environment.UserName;
            print.UserCode = Environment.UserName;
            print.IsSerialNum = true;
            print.IsFormatDate = true;

            string url;
            if (args.Length > 3)
            {
                // int.Parse and long.Parse throw on non-numeric arguments; nothing here catches
                // that.
                url = print.PrintRow(ref dt, int.Parse(args[1]), args[2], long.Parse(args[3]));
            }
            else
            {
                url = print.Print(ref dt, int.Parse(args[1]), args[2]);
            }
            // An empty URL means no template matched the module and report type.
            if (url == "")
            {
                Console.WriteLine("no template found");
                return 2;
            }
            Console.WriteLine(url);
            // The output path is rebuilt from the layout the tests also read: output folder, then
            // today's yyyyMMdd folder, then PrintFileName.
            Console.WriteLine(Path.Combine(Common.Global_Var.PrintXmlFilePath, DateTime.Now.ToString("yyyyMMdd"), print.PrintFileName));
            return 0;
        }
    }
}
