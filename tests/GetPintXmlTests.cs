/*
 * Tests AppPrint.GetPint_Xml without a database by writing to a temp file and reading back the
 * XML. They check the gb2312 encoding and the order of the top-level elements. They also check the
 * 1-based serial number and row-count columns, dates copied into F_ columns, and filler rows up to
 * FillRow. Further tests cover where footer cells move, empty output for null dates, and "<br>" in
 * roomsigns becoming a line break.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using CallCenter;
using Xunit;

namespace CallCenter.Tests
{
    public class GetPintXmlTests
    {
        /// <summary>
        /// Row i is named "N" plus i and dated 2013-01-05 plus i days, so row 1 is 2013-01-06.
        /// </summary>
        static DataTable NewTable(int rows)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Day", typeof(DateTime));
            for (int i = 0; i < rows; i++)
            {
                dt.Rows.Add("N" + i, new DateTime(2013, 1, 5 + i));
            }
            return dt;
        }

        static XmlElement Write(AppPrint print, DataTable dt)
        {
            // A GUID file name keeps parallel tests apart; the file is deleted once it has been
            // parsed.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            print.GetPint_Xml(ref dt, file);
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            File.Delete(file);
            return doc.DocumentElement;
        }

        [Fact]
        public void GetPint_Xml_WritesCombinedGb2312File()
        {
            AppPrint print = new AppPrint();
            print.IsSerialNum = true;
            print.IsFormatDate = true;
            print.FillRow = 5;
            print.SetCommand("SetColWidth 1,300");
            print.SetCell(1, 2, "标题");
            print.SetCell(2, 3, "合计", true);
            print.SetRowHeight(3, 80);
            DataTable dt = NewTable(2);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

            print.GetPint_Xml(ref dt, file);

            byte[] bytes = File.ReadAllBytes(file);
            File.Delete(file);
            // The raw bytes are decoded as gb2312 so that the declaration and the Chinese date
            // text can be checked as strings.
            string text = Encoding.GetEncoding("gb2312").GetString(bytes);
            Assert.Contains("encoding=\"gb2312\"", text);
            Assert.Contains("2013年01月06日", text);
            XmlDocument doc = new XmlDocument();
            // Parsing starts at the root element, leaving out the XML declaration.
            doc.LoadXml(text.Substring(text.IndexOf("<EtCell")));
            XmlElement root = doc.DocumentElement;
            // There are two COMMANDS blocks: the first holds SetCommand entries and the last holds
            // row heights, with row and cell data between them.
            Assert.Equal(new[] { "ID", "version", "COMMANDS", "ROWDATA", "CELLDATA", "COMMANDS" },
                root.ChildNodes.Cast<XmlNode>().Select(n => n.Name));
            Assert.Equal("SetColWidth 1,300", root.ChildNodes[2].InnerText);
            XmlNodeList rows = root.SelectNodes("ROWDATA/ROW");
            // FillRow 5 with 2 data rows gives 5 ROW elements, and rows[2] is an empty filler.
            Assert.Equal(5, rows.Count);
            Assert.Equal("2", rows[1]["SerialNum"].InnerText);
            Assert.Equal("2", rows[1]["Report_RowCount"].InnerText);
            Assert.Equal("2013年01月05日", rows[0]["F_Day"].InnerText);
            Assert.False(rows[2].HasChildNodes);
            // A cell that is not a footer keeps its row.
            Assert.Equal("1", root.SelectSingleNode("CELLDATA/CELL[VALUE='标题']/ROW").InnerText);
            // The footer cell on row 2 is shifted by FillRow: 5 + 2 = 7.
            Assert.Equal("7", root.SelectSingleNode("CELLDATA/CELL[VALUE='合计']/ROW").InnerText);
            Assert.Equal("SetRowHeight 3,80", root.ChildNodes[5].InnerText);
        }

        /// <summary>
        /// With FillRow 0 the footer is shifted by the row count, 3 + 2 = 5. With FillRow 2 it is
        /// shifted by FillRow, 2 + 2 = 4, even though there are 3 rows. In neither case are filler
        /// rows added.
        /// </summary>
        [Theory]
        [InlineData(0, 5)]
        [InlineData(2, 4)]
        public void FootCells_FollowFillRowOrRowCount_AndNoFillerAtOrAboveFillRow(int fillRow, int footRow)
        {
            AppPrint print = new AppPrint();
            print.FillRow = fillRow;
            print.SetCell(2, 1, "合计", true);

            XmlElement root = Write(print, NewTable(3));

            Assert.Equal(3, root.SelectNodes("ROWDATA/ROW").Count);
            Assert.Equal(footRow.ToString(), root.SelectSingleNode("CELLDATA/CELL/ROW").InnerText);
        }

        [Fact]
        public void FormatDate_KeepsEmptyDateAndBreaksRoomSigns()
        {
            AppPrint print = new AppPrint();
            print.IsFormatDate = true;
            DataTable dt = NewTable(1);
            dt.Columns.Add("roomsigns", typeof(string));
            // A null date gives an empty F_Day instead of formatted text.
            dt.Rows[0]["Day"] = DBNull.Value;
            dt.Rows[0]["roomsigns"] = "A<br>B";

            XmlElement root = Write(print, dt);

            XmlNode row = root.SelectSingleNode("ROWDATA/ROW");
            Assert.Equal("", row["F_Day"].InnerText);
            Assert.Equal("A\r\nB", row["roomsigns"].InnerText);
        }
    }
}
