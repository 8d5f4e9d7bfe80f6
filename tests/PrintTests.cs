/*
 * Tests AppPrint.Print and PrintRow against the PostgreSQL database named by CALLCENTER_DB. The
 * static constructor recreates the two template tables from schema.sql and points Global_Var at a
 * temp folder and a fixed web root. Each test seeds its own templates under a distinct module ID,
 * then loads the file from XmlPath/yyyyMMdd/PrintFileName. Template choice is covered: by ID, the
 * first live one by ID order, the public report template for ID 0, and none found. So are the
 * viewer URL, user blocks, the $UserName$ substitution and row commands.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;

using CallCenter;
using Npgsql;
using Xunit;

namespace CallCenter.Tests
{
    public class PrintTests
    {
        static readonly string XmlPath = Path.Combine(Path.GetTempPath(), "callcenter-tests");

        /// <summary>
        /// The static constructor runs once per test run, so rows accumulate between tests; the
        /// distinct module IDs keep their lookups separate.
        /// </summary>
        static PrintTests()
        {
            Common.Global_Var.ConnectionString = Environment.GetEnvironmentVariable("CALLCENTER_DB");
            Common.Global_Var.PrintXmlFilePath = XmlPath;
            Common.Global_Var.PrintEtFilePath = "http://localhost/CallCenter";
            Execute("drop table if exists Tb_System_UseRep, Tb_System_Report;"
                + File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
        }

        static long Execute(string sql)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(Common.Global_Var.ConnectionString))
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
            {
                conn.Open();
                // ExecuteScalar gives null for statements without a result, which becomes 0;
                // inserts ending in "returning" give the new ID.
                return Convert.ToInt64(cmd.ExecuteScalar() ?? 0);
            }
        }

        static long AddUseRep(int commID, string repType, string repEtCell, string data, string useData, int isDelete)
        {
            // data and useData are SQL fragments placed as written, each holding the three values
            // for the base columns and the three for the use columns.
            return Execute("insert into Tb_System_UseRep (CommID, RepType, RepEtCell, CommandData, CellData, ColData, UseCommandData, UseCellData, UseColData, IsDelete) values ("
                + commID + ", '" + repType + "', '" + repEtCell + "', " + data + ", " + useData + ", " + isDelete + ") returning UseRepID");
        }

        static XmlElement Load(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            // The folder is named for today's date, matching where AppPrint writes.
            doc.Load(Path.Combine(XmlPath, DateTime.Now.ToString("yyyyMMdd"), fileName));
            return doc.DocumentElement;
        }

        static DataTable RowTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Rowdata", typeof(string));
            dt.Columns.Add("CommandData", typeof(string));
            // Only the first row carries a row command; its $RowNum$ is asserted in another test.
            dt.Rows.Add("<ROW><Name>A</Name></ROW>", "<COMMAND>SetRowHeight $RowNum$,50</COMMAND>");
            dt.Rows.Add("<ROW><Name>B</Name></ROW>", "");
            return dt;
        }

        [Fact]
        public void Print_UsesModuleTemplateWithUserBlocks()
        {
            AddUseRep(11, "List", "R11",
                "'1|a|Base {0}|1', '1|a|0|1|1|Base', ''",
                "'1|a|SetColWidth {0},{1}|1,,,300', E'1|a|0|1|2|操作员:$UserName$\\r\\n1|b|1|2|1|合计', '1|a|Full|{0}-{1}|Name,,,Amount'", 0);
            DataTable dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Amount", typeof(decimal));
            dt.Rows.Add("A", 12.5m);
            AppPrint print = new AppPrint();
            print.UserName = "张三";
            print.UserCode = "u01";

            string url = print.Print(ref dt, 11, "List");

            // The expected URL is the web root plus include/print.aspx, with wj set to the
            // template's RepEtCell, digits, the module ID and UserCode, and et set to
            // RepEtCell.et.
            Assert.Matches(@"^http://localhost/CallCenter/include/print\.aspx\?wj=R11\d+_11_u01\.xml&et=R11\.et$", url);
            XmlElement root = Load(print.PrintFileName);
            // The first COMMANDS block holds the command from the use data, "SetColWidth 1,300",
            // rather than the base command.
            Assert.Equal("SetColWidth 1,300", root.SelectSingleNode("COMMANDS").InnerText);
            // $UserName$ in a cell is replaced by UserName, "张三".
            Assert.Equal("2", root.SelectSingleNode("CELLDATA/CELL[VALUE='操作员:张三']/COL").InnerText);
            Assert.Equal("3", root.SelectSingleNode("CELLDATA/CELL[VALUE='合计']/ROW").InnerText);
            // The Full column joins Name and Amount as "A-12.5".
            Assert.Equal("A-12.5", root.SelectSingleNode("ROWDATA/ROW/Full").InnerText);
        }

        [Fact]
        public void PrintRow_WithUseRepID_UsesThatTemplate()
        {
            // An earlier template for the same module proves that the chosen one is picked by ID
            // and not by being first.
            AddUseRep(12, "Row", "First", "'', '', ''", "'', '', ''", 0);
            long id = AddUseRep(12, "Row", "Chosen", "'1|a|SetColWidth {0}|2', '', ''", "'', '', ''", 0);
            DataTable dt = RowTable();

            AppPrint print = new AppPrint();

            // There is no UserCode here, so the file name ends in "_12_.xml".
            string url = print.PrintRow(ref dt, 12, "Row", id);

            Assert.Matches(@"wj=Chosen\d+_12_\.xml&et=Chosen\.et$", url);
            XmlElement root = Load(print.PrintFileName);
            Assert.Equal("SetColWidth 2", root.SelectSingleNode("COMMANDS").InnerText);
            Assert.Equal("B", root.SelectNodes("ROWDATA/ROW/Name")[1].InnerText);
            // The first row's $RowNum$ becomes 0, which puts its command into the third COMMANDS
            // block as "SetRowHeight 0,50".
            Assert.Equal("SetRowHeight 0,50", root.SelectNodes("COMMANDS")[2].InnerText);
        }

        [Fact]
        public void PrintRow_WithUseRepIDZero_UsesPublicTemplateOfType()
        {
            // The private row is inserted first, so the match must come from IsPublic = 1 and not
            // from row order.
            Execute("insert into Tb_System_Report (RepType, RepEtCell, IsPublic) values ('Pub', 'Private', 0), ('Pub', 'Public', 1)");
            DataTable dt = RowTable();

            // ID 0 falls back to Tb_System_Report for this type instead of using module templates.
            string url = new AppPrint().PrintRow(ref dt, 13, "Pub", 0);

            Assert.Matches(@"wj=Public\d+_13_\.xml&et=Public\.et$", url);
        }

        [Fact]
        public void PrintRow_WithoutUseRepID_TakesFirstLiveModuleTemplate()
        {
            // The deleted template has the lowest ID, so "Live" is the first live row and "Later"
            // is never reached.
            AddUseRep(14, "Row", "Deleted", "'', '', ''", "'', '', ''", 1);
            AddUseRep(14, "Row", "Live", "'', '', ''", "'', '', ''", 0);
            AddUseRep(14, "Row", "Later", "'', '', ''", "'', '', ''", 0);
            DataTable dt = RowTable();

            AppPrint print = new AppPrint();

            string url = print.PrintRow(ref dt, 14, "Row");

            Assert.Matches(@"wj=Live\d+_14_\.xml&et=Live\.et$", url);
            // Both rows of RowTable are written.
            Assert.Equal(2, Load(print.PrintFileName).SelectNodes("ROWDATA/ROW").Count);
        }

        [Fact]
        public void Print_WithoutTemplate_ReturnsEmptyAndWritesNothing()
        {
            DataTable dt = RowTable();
            AppPrint print = new AppPrint();

            // When nothing matches, both entry points return "", PrintFileName stays empty, and no
            // file carrying module 15 is written.
            Assert.Equal("", print.Print(ref dt, 15, "None"));
            Assert.Equal("", print.PrintRow(ref dt, 15, "None", 0));
            Assert.Equal("", print.PrintFileName);
            Assert.False(Directory.Exists(XmlPath) && Directory.GetFiles(XmlPath, "*_15_*", SearchOption.AllDirectories).Length > 0);
        }

        [Fact]
        public void PrintRow_PublicTemplateTypeWithQuote_IsFound()
        {
            // The apostrophe is doubled only in this SQL literal; the lookup is given the plain
            // "O'Neil" and must still find the row.
            Execute("insert into Tb_System_Report (RepType, RepEtCell, IsPublic) values ('O''Neil', 'Quoted', 1)");
            DataTable dt = RowTable();

            Assert.EndsWith("et=Quoted.et", new AppPrint().PrintRow(ref dt, 16, "O'Neil", 0));
        }
    }
}
