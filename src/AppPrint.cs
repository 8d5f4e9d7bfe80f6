/*
 * Builds the XML data file that drives an ET report print and returns a link to the print page
 * that opens it. A print call first loads a saved layout for the module and report type, parsing
 * its command, cell and computed-column text into ordered lists kept on the instance. It then
 * either fills the caller's DataTable or reads prebuilt row markup from it, and writes one EtCell
 * document into a per-day folder holding head commands, row data, positioned cell values and foot
 * commands. Callers may add cells and commands through the public setters before printing, and
 * those entries share the same lists as the loaded ones. The lists are never cleared, so a second
 * print on the same instance also writes everything added for the first.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Data;

using System.Xml;

using System.IO;

using ICSharpCode.SharpZipLib.Zip;

using BusinessRule;

namespace CallCenter
{
    public class AppPrint
    {
        #region Code From API

        /// <summary>
        /// Set by Print and PrintRow to the template file name, e.g. "R1.et"; stays empty when no
        /// template name was loaded.
        /// </summary>
        public string PrintEtFileName { get; set; }

        /// <summary>
        /// Set to the generated XML file name, without its folder, on a print that found a
        /// template; empty otherwise.
        /// </summary>
        public string PrintFileName { get; set; }








        /// <summary>
        /// Replaces the $UserName$ token in cell values and computed-column formats, so it must be
        /// set before printing to take effect.
        /// </summary>
        string _UserName = "";
        /// <summary>
        /// Last part of the generated XML file name; an empty code still gives a name ending in
        /// "_.xml".
        /// </summary>
        string _UserCode = "";
        /// <summary>
        /// Part of the XML file name; when blank at print time it is filled from
        /// AppGlobal.ReportRnd and then kept, so later prints on the same instance reuse it.
        /// </summary>
        string _Rnd = "";

        string _ETFile = "";
        string _XMLFile = "";

        string _ApplicationPath = "";
        string _TmpPath = "\\reports\\tmp\\";


        /// <summary>
        /// Raw layout text, one entry per line with fields separated by '|'; parsed by
        /// DealCommandData, DealCellData and DealColData respectively.
        /// </summary>
        string _CommandData = "";//命令值
        string _CellData = "";//单元格值
        string _ColData = "";//新增列值

        /// <summary>
        /// User-specific layout text loaded with the template; each non-empty one replaces the
        /// matching base text before parsing.
        /// </summary>
        string _UseCommandData = "";
        string _UseCellData = "";
        string _UseColData = "";



        /// <summary>
        /// Template base name; Print and PrintRow write a file only when it is non-blank after
        /// loading.
        /// </summary>
        string _RepEtCell = "";//打印文件名称

        /// <summary>
        /// When positive, short reports are padded with empty ROW elements up to this count and
        /// foot cells are placed below it; zero turns both off.
        /// </summary>
        int _FillRow = 0; //多少行填充一次到打印
        /// <summary>
        /// Row count of the last exported data, used for padding and to place foot cells when
        /// FillRow is zero.
        /// </summary>
        int _DataRow = 0; //数据行合计

        bool _IsSerialNum = false;//是否要显示序号
        bool _IsFormatDate = false;//是否需要把日期格式为 '****年**月**日'



        /// <summary>
        /// All three lists keep insertion order, which is the order written to the XML; entries
        /// build up over every load and setter call on the instance.
        /// </summary>
        ArrayList _cell = new ArrayList();//单元格的排序列表
        ArrayList _Command = new ArrayList();//命令的排序列表

        ArrayList _NewCol = new ArrayList();//新生成的列的列表



        public AppPrint()
        {
            this.PrintEtFileName = "";
            this.PrintFileName = "";
        }





        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }

        /// <summary>
        /// 用户编码
        /// </summary>
        public string UserCode
        {
            get { return _UserCode; }
            set { _UserCode = value; }
        }

        /// <summary>
        /// 随机数
        /// </summary>
        public string Rnd
        {
            get { return _Rnd; }
            set { _Rnd = value; }
        }


        /// <summary>
        /// 打印ET文件
        /// </summary>
        public string ETFile
        {
            get { return _ETFile; }
        }

        /// <summary>
        /// 打印XML文件
        /// </summary>
        public string XMLFile
        {
            get { return _XMLFile; }
        }



        /// <summary>
        /// 应用路径
        /// </summary>
        public string ApplicationPath
        {
            get { return _ApplicationPath; }
            set { _ApplicationPath = value; }
        }
               


        /// <summary>
        /// ET报表文件
        /// </summary>
        public string RepEtCell
        {
            get { return _RepEtCell; }
            set { _RepEtCell = value; }
        }


        /// <summary>
        /// 是否要显示序号
        /// </summary>
        public bool IsSerialNum
        {
            get { return _IsSerialNum; }
            set { _IsSerialNum = value; }
        }

        /// <summary>
        /// 是否需要把日期格式为 '****年**月**日'
        /// </summary>
        public bool IsFormatDate
        {
            get { return _IsFormatDate; }
            set { _IsFormatDate = value; }
        }



        /// <summary>
        /// 多少行填充一次到打印 uint
        /// </summary>
        public int FillRow
        {
            get { return _FillRow; }
            set { _FillRow = value; }
        }

        /// <summary>
        /// Both export methods overwrite this, so a value set here before printing does not survive
        /// the print.
        /// </summary>
        public int DataRow
        {
            get { return _DataRow; }
            set { _DataRow = value; }
        }

        #endregion




        #region 辅助方法

        /// <summary>
        /// Creates the child in xmlD, the document that owns xmlE, because an element made by
        /// another document could not be appended to it.
        /// </summary>
        void SetXmlElement(ref XmlDocument xmlD, ref XmlElement xmlE, string strxmlE, string xmlEValue)
        {
            XmlElement obj = xmlD.CreateElement(strxmlE);
            obj.InnerText = xmlEValue;
            xmlE.AppendChild(obj);
        }

        /// <summary>
        /// Inserts as the first child instead, so repeated calls end up in reverse call order.
        /// </summary>
        void SetXmlElementPre(ref XmlDocument xmlD, ref XmlElement xmlE, string strxmlE, string xmlEValue)
        {
            XmlElement obj = xmlD.CreateElement(strxmlE);
            obj.InnerText = xmlEValue;
            xmlE.PrependChild(obj);
        }

        /// <summary>
        /// Adds an empty element with the given name under the node.
        /// </summary>
        void SetXmlElement(ref XmlDocument xmlD, ref XmlNode xmlN, string strxmlE)
        {
            XmlElement obj = xmlD.CreateElement(strxmlE);
            xmlN.AppendChild(obj);
        }


        /// <summary>
        /// Registers a computed column: sign is the new column name, format a template with
        /// {0},{1}… and val the source column names joined by ",,,". An entry equal to one already
        /// stored is not added again.
        /// </summary>
        void SetNewCol(string sign, string format, string val)
        {
            stNewCol obj;
            obj.colsign = sign;
            obj.colformat = format;
            obj.colval = val;
            if (!_NewCol.Contains(obj))
            {
                _NewCol.Add(obj);
            }
        }

        #endregion





        /// <summary>
        /// 导出XML报表文件
        /// </summary>
        /// <param name="dTable">报表数据源数据表，内存表对象</param>
        /// <param name="destFileName">导出XML文件的磁盘路径加文件名称</param>
        /// <remarks>
        /// 请把该方法的调用放在存储过程方法的联合数据查询语句前面
        /// </remarks>
        public void GetPint_Xml(ref DataTable dTable, string destFileName)
        {
            string DSName = "";
            string DTName = "";
            // Counted before any padding; the new column's DefaultValue then gives every existing
            // row this total, e.g. 25 in each row of a 25-row table.
            _DataRow = dTable.Rows.Count;

            // The table must not already hold Report_RowCount, SerialNum, the F_ date columns or a
            // computed column name, since Columns.Add throws on a repeated name; calling this
            // twice on one table therefore fails.
            DataColumn dc = new DataColumn("Report_RowCount", typeof(int));
            dc.DefaultValue = _DataRow;
            dTable.Columns.Add(dc);
            dTable.AcceptChanges();

            if (_IsSerialNum)
            {
                // Numbers rows from 1 in their current order, so the third row gets 3.
                dTable.Columns.Add("SerialNum", typeof(Int32));//如果需要显示序号
                int i = 0;
                foreach (DataRow dr in dTable.Rows)
                {
                    i++;
                    dr["SerialNum"] = i;//如果需要显示序号，赋值
                }
                dTable.AcceptChanges();
            }

            if (_IsFormatDate)//是否需要把日期格式为 '****年**月**日'
            {
                bool bhasRoomSigns = false;
                string cRoomSigns = "RoomSigns";
                string cclm = "";
                // Collects DateTime column names into a '|'-joined list and adds a string twin
                // "F_" plus the name for each; the added columns are strings, so later passes of
                // this loop never pick them up again.
                for (var i = 0; i < dTable.Columns.Count; i++)//如果需要转换日期，增加一个格式化的字符型列
                {
                    DataColumn dcc = dTable.Columns[i];
                    if (dcc.DataType == Type.GetType("System.DateTime"))
                    {
                        string clm = "F_" + dcc.ColumnName;
                        dTable.Columns.Add(clm, typeof(string));

                        if (cclm == "")
                        {
                            cclm = dcc.ColumnName;
                        }
                        else
                        {
                            cclm = cclm + "|" + dcc.ColumnName;
                        }
                    }
                    if (dcc.DataType == Type.GetType("System.String"))
                    {
                        // A string column named RoomSigns, matched case-insensitively, is flagged
                        // so its "<br>" markers become CRLF line breaks in the printed cell.
                        if (dcc.ColumnName.ToUpper() == cRoomSigns.ToUpper())
                        {
                            bhasRoomSigns = true;
                        }
                    }
                }
                dTable.AcceptChanges();
                string[] arrstr = cclm.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (DataRow dr in dTable.Rows)
                {
                    foreach (string ss in arrstr)
                    {
                        if (dr[ss] != null)
                        {
                            // Fills the twin column from the date's string form via
                            // AppGlobal.StrDateToDate; the original column keeps its value.
                            dr["F_" + ss] = AppGlobal.StrDateToDate(dr[ss].ToString());//如果需要转换日期，赋值
                        }
                    }
                    if (bhasRoomSigns)
                    {
                        if (dr[cRoomSigns] != null)
                        {
                            dr[cRoomSigns] = dr[cRoomSigns].ToString().Replace("<br>", "\r\n");//如果需要转换为换行格式
                        }
                    }
                }
                dTable.AcceptChanges();
            }


            //添加新列，并赋值 

            foreach (stNewCol obj in _NewCol)
            {
                string cformat = obj.colformat;
                string cval = obj.colval;
                // ",,," stands in for '|' inside the value field because '|' already separates
                // layout fields; "A,,,B" becomes ["A","B"].
                cval = cval.Replace(",,,", "|");
                string[] arrColVal = cval.Split('|');
                dTable.Columns.Add(obj.colsign, typeof(string));
                foreach (DataRow dr in dTable.Rows)
                {
                    string ccformat = cformat;
                    // Each row starts from a fresh copy of the format, resolves $UserName$, then
                    // replaces {i} with the row's value in the i-th source column: format
                    // "{0}-{1}" with A=1 and B=2 gives "1-2". A source name that is not a column
                    // makes dr[st] throw.
                    ccformat = this.Evaluate(ccformat);
                    int ii = 0;
                    foreach (string st in arrColVal)
                    {
                        ccformat = ccformat.Replace("{" + ii.ToString() + "}", dr[st].ToString());
                        ii++;
                    }
                    dr[obj.colsign] = ccformat;
                }
                dTable.AcceptChanges();
            }

            DSName = "ROWDATA";
            DTName = "ROW";

            DataSet ds = new DataSet(DSName);
            // The caller's table is renamed ROW and attached to this DataSet and keeps both
            // afterwards; a table already in another DataSet makes Tables.Add throw.
            dTable.TableName = DTName;//数据集命名后才能添加
            ds.Tables.Add(dTable);//向数据集中添加表

            // IgnoreSchema writes plain ROWDATA/ROW elements with one child per column; the file
            // is only scratch, read back below and then overwritten by the final document at the
            // same path.
            ds.WriteXml(destFileName, XmlWriteMode.IgnoreSchema);//导出XML文件


            //生成组合XML文件

            XmlDocument xmlDocument = new XmlDocument();
            // Save writes the file in the encoding named in this declaration, so the output is
            // GB2312 rather than UTF-8.
            XmlDeclaration xmlDocument_Declaration = xmlDocument.CreateXmlDeclaration("1.0", null, null);
            xmlDocument_Declaration.Encoding = "gb2312";//设置XML的编码方式

            xmlDocument.AppendChild(xmlDocument_Declaration);
            XmlElement xmlEtCell = xmlDocument.CreateElement("EtCell");
            xmlDocument.AppendChild(xmlEtCell);

            this.SetXmlElement(ref xmlDocument, ref xmlEtCell, "ID", "ets.et");
            this.SetXmlElement(ref xmlDocument, ref xmlEtCell, "version", "2.5");


            // Final layout under EtCell: ID, version, head COMMANDS, ROWDATA, CELLDATA, foot
            // COMMANDS; each command's IsFoot decides which COMMANDS block receives it.
            XmlElement xmlEHead_Commands = xmlDocument.CreateElement("COMMANDS");

            foreach (stCommand obj in this._Command)
            {
                if (obj.IsFoot == false)
                    this.SetXmlElement(ref xmlDocument, ref xmlEHead_Commands, "COMMAND", obj.val.ToString());
            }
            xmlEtCell.AppendChild(xmlEHead_Commands);

            XmlDocument xmlDocument_row = new XmlDocument();
            xmlDocument_row.Load(destFileName);
            // The deep import copies the whole ROWDATA subtree into the target document, which is
            // required before it can be appended there.
            XmlNode xmlBodyRow = xmlDocument.ImportNode(xmlDocument_row.SelectSingleNode(DSName), true);

            // Pads only when there are fewer data rows than FillRow: with FillRow 10 and 3 rows,
            // 10 - 3 % 10 = 7 empty ROW elements make 10 rows; with 0 rows all 10 are added; with
            // 12 rows none are.
            if (_FillRow > 0 && _DataRow < _FillRow) //生成空行模板
            {
                for (int i = 0; i < _FillRow - _DataRow % _FillRow; i++)
                {
                    XmlElement xmlERow = xmlDocument.CreateElement("ROW");
                    xmlBodyRow.AppendChild(xmlERow);
                }
            }
            xmlEtCell.AppendChild(xmlBodyRow);

            XmlElement xmlECellData = xmlDocument.CreateElement("CELLDATA");
            foreach (stCell obj in this._cell)
            {
                int crow = obj.row;
                // Foot cells are offset below the body: FillRow 10 and cell row 2 give row 12;
                // FillRow 0 with 25 data rows gives 27. Head cells keep their own row.
                if (obj.IsFoot)
                {
                    if (_FillRow > 0)
                    {
                        crow = _FillRow + obj.row;
                    }
                    else
                    {
                        crow = _DataRow + obj.row;
                    }
                }

                XmlElement xmlEItem = xmlDocument.CreateElement("CELL");
                this.SetXmlElement(ref xmlDocument, ref xmlEItem, "ROW", crow.ToString());

                this.SetXmlElement(ref xmlDocument, ref xmlEItem, "COL", obj.col.ToString());
                // The value goes in as inner text, so markup characters in it are escaped rather
                // than parsed.
                this.SetXmlElement(ref xmlDocument, ref xmlEItem, "VALUE", obj.val.ToString());

                xmlECellData.AppendChild(xmlEItem);
            }
            xmlEtCell.AppendChild(xmlECellData);

            XmlElement xmlEFoot_Commands = xmlDocument.CreateElement("COMMANDS");
            foreach (stCommand obj in this._Command)
            {
                if (obj.IsFoot == true)
                    this.SetXmlElement(ref xmlDocument, ref xmlEFoot_Commands, "COMMAND", obj.val.ToString());
            }
            xmlEtCell.AppendChild(xmlEFoot_Commands);

            // Replaces the scratch data file with the combined document.
            xmlDocument.Save(destFileName);

        }


        /// <summary>
        /// XmlRow导出XML报表文件
        /// </summary>
        /// <param name="dTable">报表数据源数据表，内存表对象</param>
        /// <param name="destFileName">导出XML文件的磁盘路径加文件名称</param>
        /// <remarks>
        /// 请把该方法的调用放在存储过程方法的联合数据查询语句前面
        /// </remarks>
        void GetPint_XmlRow(ref DataTable dTable, string destFileName)
        {
            // Reads prebuilt markup instead of table columns: each row's Rowdata holds ROW
            // elements and its CommandData holds command markup; the table itself is not changed
            // and no file is read back.
            string DSName = "ROWDATA";


            //生成组合XML文件

            XmlDocument xmlDocument = new XmlDocument();
            XmlDeclaration xmlDocument_Declaration = xmlDocument.CreateXmlDeclaration("1.0", null, null);
            xmlDocument_Declaration.Encoding = "gb2312";//设置XML的编码方式

            xmlDocument.AppendChild(xmlDocument_Declaration);
            XmlElement xmlEtCell = xmlDocument.CreateElement("EtCell");
            xmlDocument.AppendChild(xmlEtCell);

            this.SetXmlElement(ref xmlDocument, ref xmlEtCell, "ID", "ets.et");
            this.SetXmlElement(ref xmlDocument, ref xmlEtCell, "version", "2.5");


            XmlElement xmlEHead_Commands = xmlDocument.CreateElement("COMMANDS");

            foreach (stCommand obj in this._Command)
            {
                if (obj.IsFoot == false)
                    this.SetXmlElement(ref xmlDocument, ref xmlEHead_Commands, "COMMAND", obj.val.ToString());
            }
            xmlEtCell.AppendChild(xmlEHead_Commands);




            #region Body


            StringBuilder strQLRows = new StringBuilder("");
            // Rowdata texts are joined unescaped inside a ROWDATA root, so together they must form
            // well-formed XML or LoadXml throws; an empty table yields an empty ROWDATA element.
            strQLRows.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<" + DSName + ">\r\n");
            foreach (DataRow dr in dTable.Rows)
            {
                strQLRows.Append("\r\n" + dr["Rowdata"].ToString());
            }
            strQLRows.Append("\r\n</" + DSName + ">");


            // Counts literal "<ROW>" tags in the built text, so a ROW written with attributes or
            // as "<ROW/>" is not counted in DataRow.
            this._DataRow = this.GetStrInTimes(strQLRows.ToString(), "<ROW>");//写入行数计数器
            XmlDocument xmlDocument_row = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities referenced in the
            // row text.
            xmlDocument_row.XmlResolver = null;
            xmlDocument_row.LoadXml(strQLRows.ToString());
            XmlNode xmlBodyRow = xmlDocument.ImportNode(xmlDocument_row.SelectSingleNode(DSName), true);



            if (_FillRow > 0 && _DataRow < _FillRow) //生成空行模板
            {
                for (int i = 0; i < _FillRow - _DataRow % _FillRow; i++)
                {
                    XmlElement xmlERow = xmlDocument.CreateElement("ROW");
                    xmlBodyRow.AppendChild(xmlERow);
                }
            }
            xmlEtCell.AppendChild(xmlBodyRow);

            #endregion




            XmlElement xmlECellData = xmlDocument.CreateElement("CELLDATA");
            foreach (stCell obj in this._cell)
            {
                int crow = obj.row;
                if (obj.IsFoot)
                {
                    if (_FillRow > 0)
                    {
                        crow = _FillRow + obj.row;
                    }
                    else
                    {
                        crow = _DataRow + obj.row;
                    }
                }

                XmlElement xmlEItem = xmlDocument.CreateElement("CELL");
                this.SetXmlElement(ref xmlDocument, ref xmlEItem, "ROW", crow.ToString());

                this.SetXmlElement(ref xmlDocument, ref xmlEItem, "COL", obj.col.ToString());
                this.SetXmlElement(ref xmlDocument, ref xmlEItem, "VALUE", obj.val.ToString());

                xmlECellData.AppendChild(xmlEItem);
            }
            xmlEtCell.AppendChild(xmlECellData);

            XmlElement xmlEFoot_Commands = xmlDocument.CreateElement("COMMANDS");
            foreach (stCommand obj in this._Command)
            {
                if (obj.IsFoot == true)
                    this.SetXmlElement(ref xmlDocument, ref xmlEFoot_Commands, "COMMAND", obj.val.ToString());
            }
            xmlEtCell.AppendChild(xmlEFoot_Commands);






            #region QueryData


            // The per-row command markup goes into a third COMMANDS element placed after the foot
            // commands.
            string DTArrayData = "COMMANDS";//打印格式和普通报表一样



            StringBuilder strQDRows = new StringBuilder("");

            strQDRows.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<" + DTArrayData + ">\r\n");
            int ii = 0;
            foreach (DataRow dr in dTable.Rows)
            {
                string chtml = dr["CommandData"].ToString();
                if (chtml != "")
                {
                    // $RowNum$ becomes the zero-based row index, e.g. "1" for the second row; the
                    // counter advances even for rows with empty CommandData, so indexes stay
                    // aligned with row positions.
                    chtml = chtml.Replace("$RowNum$", ii.ToString());
                }
                strQDRows.Append("\r\n" + chtml);
                ii++;
            }
            strQDRows.Append("\r\n</" + DTArrayData + ">");

            XmlDocument xmlDocument_QDrow = new XmlDocument();
            xmlDocument_QDrow.XmlResolver = null;
            xmlDocument_QDrow.LoadXml(strQDRows.ToString());
            XmlNode xmlQDRow = xmlDocument.ImportNode(xmlDocument_QDrow.SelectSingleNode(DTArrayData), true);
            xmlEtCell.AppendChild(xmlQDRow);


            #endregion





            // Nothing was written to this path earlier in this method, so this creates or replaces
            // the file.
            xmlDocument.Save(destFileName);

        }


        #region 命令方法

        string Evaluate(string val)
        {
            // Only the $UserName$ token is expanded; any other $...$ text passes through
            // unchanged.
            string cval = val;

            cval = cval.Replace("$UserName$", _UserName); //单元格内容值的内置命令都将在此识别
            return cval;
        }


        /// <summary>
        /// 设置打印命令处理
        /// </summary>
        void DealCommandData()
        {//把成功的命令 赋进打印命令表
            // Entries are separated by CRLF or a lone CR; lines with fewer than four '|' fields,
            // blank ones included, are skipped.
            _CommandData = _CommandData.Replace("\n", "");
            string[] arr = _CommandData.Split('\r');
            string ss = "";
            foreach (string item in arr)
            {
                string[] arrItem = item.Split('|');
                if (arrItem.Length < 4)
                {
                    continue;
                }
                // Field 2 is a format with {0},{1}… and field 3 its values joined by ",,,":
                // "x|y|CMD {0},{1}|5,,,8" yields "CMD 5,8", added as a head command. Fields 0 and
                // 1 are not read.
                string cformat = arrItem[2];
                string val = arrItem[3];
                val = val.Replace(",,,", "|");
                string[] arrColVal = val.Split('|');
                int iA = 0;
                ss = cformat;
                foreach (string st in arrColVal)
                {
                    ss = ss.Replace("{" + iA.ToString() + "}", st);
                    iA++;
                }
                // An empty result is dropped; SetCommand ignores a command equal to one already
                // stored.
                if (ss != "")
                {
                    SetCommand(ss);
                    ss = "";
                }

            }
        }

        /// <summary>
        /// 设置打印表格处理
        /// </summary>
        void DealCellData()
        {
            // Needs six fields: field 2 equal to "1" marks a foot cell, fields 3 and 4 are row and
            // column via AppGlobal.StrToInt, field 5 the value. "a|b|1|2|3|Total" puts "Total" in
            // column 3, two rows past FillRow, or past the data rows when FillRow is 0.
            _CellData = _CellData.Replace("\n", "");
            string[] arr = _CellData.Split('\r');
            string ss = "";
            foreach (string item in arr)
            {
                string[] arrItem = item.Split('|');
                if (arrItem.Length < 6)
                {
                    continue;
                }
                bool IsFoot = false;
                if (arrItem[2] == "1")
                {
                    IsFoot = true;
                }
                int row = AppGlobal.StrToInt(arrItem[3]);
                int col = AppGlobal.StrToInt(arrItem[4]);
                string val = arrItem[5];//赋值不能有细微差别，所以以下代码的val不能使用Replace
                // The value only gets token expansion, so its text otherwise reaches the cell
                // exactly as stored.
                ss = Evaluate(val);
                SetCell(row, col, ss, IsFoot);
            }
        }

        /// <summary>
        /// 设置打印列处理
        /// </summary>
        void DealColData()
        {
            // Needs five fields, and name, format and source list must all be non-empty or the
            // entry is skipped; "a|b|Full|{0} {1}|First,,,Last" defines a column Full from First
            // and Last.
            _ColData = _ColData.Replace("\n", "");
            string[] arr = _ColData.Split('\r');
            foreach (string item in arr)
            {
                string[] arrItem = item.Split('|');
                if (arrItem.Length < 5)
                {
                    continue;
                }
                string sign = arrItem[2];
                string format = arrItem[3];
                string val = arrItem[4];
                if (sign != "" && format != "" && val != "")
                {
                    SetNewCol(sign, format, val);
                }
            }
        }

        /// <summary>
        /// 加载打印设置
        /// </summary>
        /// <param name="CommID">模块ID</param>
        /// <param name="RegType">报表类型</param>
        void LoadPrintSet(int CommID, string RegType)
        {//加载打印设置
            // Only the first returned row is used; with no rows nothing is loaded and the lists
            // keep whatever they held.
            DataTable dt = new TWBusinRule().System_UseRep_ListFilter(CommID, RegType);
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                _RepEtCell = dr["RepEtCell"].ToString();
                _CommandData = dr["CommandData"].ToString();
                _CellData = dr["CellData"].ToString();
                _ColData = dr["ColData"].ToString();

                _UseCommandData = dr["UseCommandData"].ToString();
                _UseCellData = dr["UseCellData"].ToString();
                _UseColData = dr["UseColData"].ToString();

                // Overrides apply per section: a non-empty UseCellData alone replaces the cell
                // layout while base commands and columns stay.
                if (_UseCommandData != "")
                {
                    _CommandData = _UseCommandData;
                }
                if (_UseCellData != "")
                {
                    _CellData = _UseCellData;
                }
                if (_UseColData != "")
                {
                    _ColData = _UseColData;
                }

                // Parsing appends to the instance lists, so a second load adds to what the first
                // one left.
                this.DealCommandData();
                this.DealCellData();
                this.DealColData();
            }
            dt.Dispose();
        }

        void LoadPrintSet(int CommID, string RegType, long UseRepID)
        {//加载打印设置

            // A non-zero UseRepID selects the stored user layout with that ID for this module that
            // is not marked deleted; 0 selects the public report for the type.
            if (UseRepID != 0)
            {
                // Both values are numbers, so their text goes into the filter directly.
                string cSqlEx = " and CommID = " + CommID.ToString() + " and UseRepID = " + UseRepID + " and IsDelete = 0  ";
                DBComTables.Sys.TbSystemUseRep model = new DBComTables.Sys.TbSystemUseRep();
                model.SQLEx = cSqlEx;
                DataTable dt = new TWBusinRule().System_UseRep_Base_Filter(ref model);
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    _RepEtCell = dr["RepEtCell"].ToString();
                    _CommandData = dr["CommandData"].ToString();
                    _CellData = dr["CellData"].ToString();
                    _ColData = dr["ColData"].ToString();

                    _UseCommandData = dr["UseCommandData"].ToString();
                    _UseCellData = dr["UseCellData"].ToString();
                    _UseColData = dr["UseColData"].ToString();

                    if (_UseCommandData != "")
                    {
                        _CommandData = _UseCommandData;
                    }
                    if (_UseCellData != "")
                    {
                        _CellData = _UseCellData;
                    }
                    if (_UseColData != "")
                    {
                        _ColData = _UseColData;
                    }

                    this.DealCommandData();
                    this.DealCellData();
                    this.DealColData();
                }
                dt.Dispose();
            }
            else
            {
                // Apostrophes in RegType are doubled so the value stays inside the quoted SQL
                // literal; null becomes an empty string.
                string cSqlEx = " and RepType = '" + (RegType ?? "").Replace("'", "''") + "' and IsPublic = 1 ";
                DBComTables.Sys.TbSystemReport model = new DBComTables.Sys.TbSystemReport();
                model.SQLEx = cSqlEx;
                DataTable dt = new TWBusinRule().System_Report_Base_Filter(ref model);
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    _RepEtCell = dr["RepEtCell"].ToString();
                    _CommandData = dr["CommandData"].ToString();
                    _CellData = dr["CellData"].ToString();
                    _ColData = dr["ColData"].ToString();

                    // Public reports carry no user overrides, so these are cleared; the checks
                    // below then keep the base texts, and values from an earlier load are not left
                    // in these fields.
                    _UseCommandData = "";
                    _UseCellData = "";
                    _UseColData = "";

                    if (_UseCommandData != "")
                    {
                        _CommandData = _UseCommandData;
                    }
                    if (_UseCellData != "")
                    {
                        _CellData = _UseCellData;
                    }
                    if (_UseColData != "")
                    {
                        _ColData = _UseColData;
                    }

                    this.DealCommandData();
                    this.DealCellData();
                    this.DealColData();
                }
                dt.Dispose();
            }
        }

        #endregion




        /// <summary>
        /// 返回指定字符串在源字符串中出现的次数
        /// </summary>
        /// <param name="SouceStr">源字符串</param>
        /// <param name="SubStr">搜索字符串</param>
        /// <returns>int</returns>
        int GetStrInTimes(string SouceStr, string SubStr)
        {
            // Counts by removing every occurrence and dividing the characters lost by the search
            // length: "<ROW>a</ROW><ROW>b</ROW>" loses 10 characters, and 10 / 5 = 2. An empty
            // SubStr makes Replace throw.
            string str = SouceStr.Replace(SubStr, "");
            int len = SouceStr.Length - str.Length;

            int result = 0;
            if (len > 0)
            {
                result = len / SubStr.Length;
            }
            return result;
        }








        #region Code From C#库

        /// <summary>
        /// 设置单元格内容
        /// </summary>
        /// <param name="row">行标</param>
        /// <param name="col">列标</param>
        /// <param name="val">内容</param>
        public void SetCell(int row, int col, string val)
        {
            // Head cells keep their row as given. An entry with the same row, column, value and
            // flag is not added twice, but a different value at the same position is written as
            // another CELL.
            stCell obj;
            obj.row = row;
            obj.col = col;
            obj.val = val;
            obj.IsFoot = false;
            if (!_cell.Contains(obj))
            {
                _cell.Add(obj);
            }
        }

        /// <summary>
        /// 设置单元格内容
        /// </summary>
        /// <param name="row">行标</param>
        /// <param name="col">列标</param>
        /// <param name="val">内容</param>
        /// <param name="IsFoot">是否组合到尾部XML表</param>
        public void SetCell(int row, int col, string val, bool IsFoot)
        {
            stCell obj;
            obj.row = row;
            obj.col = col;
            obj.val = val;
            obj.IsFoot = IsFoot;
            if (!_cell.Contains(obj))
            {
                _cell.Add(obj);
            }
        }

        /// <summary>
        /// 设置打印命令
        /// </summary>
        /// <param name="val">打印命令，这是针对主报表</param>
        public void SetCommand(string val)
        {
            // Head commands are written before the row data.
            stCommand obj;
            obj.val = val;
            obj.IsFoot = false;
            if (!_Command.Contains(obj))
            {
                _Command.Add(obj);
            }
        }

        /// <summary>
        /// 设置打印命令
        /// </summary>
        /// <param name="val">打印命令</param>
        /// <param name="IsFoot">是否组合到尾部XML表</param>
        public void SetCommand(string val, bool IsFoot)
        {
            // Foot commands are written after CELLDATA.
            stCommand obj;
            obj.val = val;
            obj.IsFoot = IsFoot;
            if (!_Command.Contains(obj))
            {
                _Command.Add(obj);
            }
        }

        /// <summary>
        /// 设置行高
        /// <para>(0.1毫米)</para>
        /// </summary>
        /// <param name="nRow">要设置的行标</param>
        /// <param name="nNewHeight">要设置的行高</param>
        public void SetRowHeight(int nRow, int nNewHeight)
        {
            // Row 3 at height 50 becomes the foot command "SetRowHeight 3,50".
            SetCommand("SetRowHeight " + nRow + "," + nNewHeight, true);//命令的Body

        }

        #endregion





        #region 打印设置 xml是终端启动ET的

        /// <summary>
        /// 打印 返回http路径 xml是Web服务器启动ET的
        /// </summary>
        /// <param name="dTable">报表数据源数据表，内存表对象</param>
        /// <param name="CommID">模块ID</param>
        /// <param name="RegType">报表类型</param>
        public string Print(ref DataTable dTable, int CommID, string RegType)
        {
            string cPrintFile = string.Empty;
            string cPrintXmlFile = string.Empty;
            string cPrintEtFile = string.Empty;

            // When no template name results, nothing is written, an empty string is returned and
            // the file-name properties keep their earlier values.
            this.LoadPrintSet(CommID, RegType);

            if (!string.IsNullOrWhiteSpace(_RepEtCell))
            {
                if (string.IsNullOrWhiteSpace(_Rnd))
                    _Rnd = AppGlobal.ReportRnd();

                cPrintEtFile = _RepEtCell + ".et";
                // With RepEtCell "R1", Rnd "7", CommID 5 and UserCode "u", the name is
                // "R17_5_u.xml". An empty Rnd gets a random number, so repeated prints don't
                // overwrite each other; the module ID and user code keep names distinct between
                // modules and users.
                cPrintXmlFile = _RepEtCell + _Rnd + "_" + CommID.ToString() + "_" + _UserCode + ".xml";//文件名称中追加模块ID---2013年1月5日 在生成XML/et到web静态目录时，文件名称不一致导致出现404错误


                #region 按天生成文件夹
                //按天生成文件夹
                string cBaseUrl = string.Format("{0}\\{1}\\", Common.Global_Var.PrintXmlFilePath, System.DateTime.Now.ToString("yyyyMMdd"));

                // Files go under PrintXmlFilePath in a folder named by the current year, month and
                // day as eight digits, created on first use; the returned link carries only the
                // file name, not this folder.
                DirectoryInfo dicInfo = new DirectoryInfo(cBaseUrl);
                if (!dicInfo.Exists)
                    dicInfo.Create();
                #endregion


                // This call adds columns to the caller's table and renames it ROW.
                this.GetPint_Xml(ref dTable, cBaseUrl + cPrintXmlFile);


                // The link joins PrintEtFilePath with the print page, passing the XML name as wj
                // and the template name as et.
                cPrintFile = string.Format("{0}/include/print.aspx?wj={1}&et={2}", Common.Global_Var.PrintEtFilePath, cPrintXmlFile, cPrintEtFile);


                // The read-only ETFile and XMLFile and the settable name properties all receive
                // the same two names.
                this._ETFile = cPrintEtFile;
                this._XMLFile = cPrintXmlFile;



                this.PrintEtFileName = cPrintEtFile;
                this.PrintFileName = cPrintXmlFile;
            }

            return cPrintFile;
        }


        /// <summary>
        /// PrintRow 返回http路径 xml是Web服务器启动ET的 2013年1月6日
        /// </summary>
        /// <param name="dTable">报表数据源数据表，内存表对象</param>
        /// <param name="CommID">模块ID</param>
        /// <param name="RegType">报表类型</param>
        public string PrintRow(ref DataTable dTable, int CommID, string RegType)
        {
            // -1 routes to the two-argument loader; 0 and above use the ID-based loader.
            return PrintRow(ref dTable, CommID, RegType, -1);
        }

        /// <summary>
        /// PrintRow 返回http路径 xml是Web服务器启动ET的 2013年1月6日
        /// </summary>
        /// <param name="dTable">报表数据源数据表，内存表对象</param>
        /// <param name="CommID">模块ID</param>
        /// <param name="RegType">报表类型</param>
        public string PrintRow(ref DataTable dTable, int CommID, string RegType, long UseRepID)
        {
            string cPrintFile = string.Empty;
            string cPrintXmlFile = string.Empty;
            string cPrintEtFile = string.Empty;

            // Negative IDs use the module and type lookup, 0 the public report for the type,
            // positive IDs a stored user layout.
            if (UseRepID >= 0)
            {
                this.LoadPrintSet(CommID, RegType, UseRepID);
            }
            else
            {
                this.LoadPrintSet(CommID, RegType);
            }

            if (!string.IsNullOrWhiteSpace(_RepEtCell))
            {
                if (string.IsNullOrWhiteSpace(_Rnd)) _Rnd = AppGlobal.ReportRnd();

                cPrintEtFile = _RepEtCell + ".et";
                cPrintXmlFile = _RepEtCell + _Rnd + "_" + CommID.ToString() + "_" + _UserCode + ".xml";//文件名称中追加模块ID---2013年1月5日 在生成XML/et到web静态目录时，文件名称不一致导致出现404错误


                #region 按天生成文件夹
                //按天生成文件夹
                string cBaseUrl = string.Format("{0}\\{1}\\", Common.Global_Var.PrintXmlFilePath, System.DateTime.Now.ToString("yyyyMMdd"));

                DirectoryInfo dicInfo = new DirectoryInfo(cBaseUrl);
                if (!dicInfo.Exists) dicInfo.Create();
                #endregion


                // Unlike Print, the XML comes from the table's Rowdata and CommandData columns,
                // and the table is left unchanged.
                this.GetPint_XmlRow(ref dTable, cBaseUrl + cPrintXmlFile);


                // Same link shape as Print, so the print page receives the same two parameters.
                cPrintFile = string.Format("{0}/include/print.aspx?wj={1}&et={2}", Common.Global_Var.PrintEtFilePath, cPrintXmlFile, cPrintEtFile);


                this._ETFile = cPrintEtFile;
                this._XMLFile = cPrintXmlFile;



                this.PrintEtFileName = cPrintEtFile;
                this.PrintFileName = cPrintXmlFile;
            }

            return cPrintFile;
        }




        #endregion
    }
}
