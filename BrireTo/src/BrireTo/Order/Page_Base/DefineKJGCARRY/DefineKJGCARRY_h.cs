/*
 * Handles two AJAX operations chosen by the opType request parameter. The first imports an
 * uploaded Excel sheet and reshapes it into order-number and courier-number rows for preview. The
 * second saves a JSON table of such rows through CarryBLL.Update_KJG. The import resolves the file
 * under the application base directory and refuses any path that falls outside it. It then lists
 * the workbook's sheets through the ACE OLE DB provider, reads the first sheet when no name
 * matches, and returns the rows as JLBH, PSDJH and an empty ZT column. The save returns the table
 * as Update_KJG leaves it.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using BaseUtilsNew;
using BrireTo.Order.BLL;
using System.Data;
using System.IO;
using BrireTo.Order.Model;
using System.Data.OleDb;

using HtmlAgilityPack;
using BrireTo.Order.Manager;

namespace BrireTo.Order.Page_Base.DefineKJGCARRY
{
    public class DefineKJGCARRY_h : BasePage_h
    {
        #region 全局变量
        /// <summary>
        /// Set by Page_Load on each request from the opType parameter, with a missing parameter
        /// stored as an empty string.
        /// </summary>
        private string opType = "";
        #endregion
        
        public override object Page_Load(System.Web.HttpContext context)
        {
            opType = context.Request.Params["opType"] == null ? "" : context.Request.Params["opType"].ToString();

            switch (opType)
            {
                case "savedata":
                    return savedata();
                case "inputdata":
                    return InputExcel();
            }
            // Any opType other than savedata or inputdata, including an empty one, ends here.
            return new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
        }

        private object savedata()
        {
            CarryBLL getinfo = new CarryBLL();
            string json = WebRequest.GetRequestParam("json", FormatType.String);

            // The json parameter must be a JSON array of row objects; Newtonsoft turns each
            // property into a column, and a literal null gives a null table.
            DataTable _dt = Newtonsoft.Json.JsonConvert.DeserializeObject<DataTable>(json);
            if (_dt == null || _dt.Rows.Count == 0)
            {
                return new ResultClass { SuccFlag = 1, ErrorMsg = "请选择要导入的表" };
            }

            // _dt is passed by ref, so the table sent back is whatever Update_KJG leaves in the
            // variable, which may be a changed or replaced table.
            getinfo.Update_KJG(ref _dt, CurrentUsr);
            return new ResultClass { BackObject = _dt };
        }

        private ResultClass InputExcel()
        {
            string excelurl = StringExt.MakeDir(new string[] { System.AppDomain.CurrentDomain.BaseDirectory, WebRequest.GetRequestParam("excelurl") });
            // Throws when the combined path resolves outside the base directory, e.g. an excelurl
            // of ..\..\x.xlsx that climbs above the site root.
            excelurl = GetPathUnderBase(excelurl);
            CarryBLL _orderBll = new CarryBLL();
            // An empty sheet name matches no listed sheet unless one is named empty, so the first
            // sheet is read.
            DataTable _excelDt = InputFromExcel(excelurl, "");

            DataTable _intoDt = new DataTable();
            // ToTable keeps only these two columns, in this order, and keeps duplicate rows
            // because distinct is false; a sheet lacking either header makes it throw.
            _intoDt = _excelDt.DefaultView.ToTable(false, "订单号", "快递单号");
            _intoDt.Columns[0].ColumnName = "JLBH";
            _intoDt.Columns[1].ColumnName = "PSDJH";
            // ZT is added empty for every row; nothing here fills it.
            _intoDt.Columns.Add("ZT");
            return new ResultClass()
            {
                BackObject = new { list = _intoDt, total = _intoDt.Rows.Count }
            };
        }

        /// <summary>
        /// 取得位于站点根目录下的完整路径
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>完整路径</returns>
        private static string GetPathUnderBase(string filePath)
        {
            // The trailing separator makes the prefix test match whole directory names: without it
            // a base of C:\site would also accept C:\site2\a.xlsx.
            string baseDir = Path.GetFullPath(System.AppDomain.CurrentDomain.BaseDirectory);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(filePath);
            // The comparison ignores case, matching how Windows treats paths.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Excel文件不存在！");
            }
            return fullPath;
        }

        /// <summary>
        /// 将excel信息导入到DataTable中
        /// </summary>
        /// <param name="excelFilePath">excel绝对路径</param>
        /// <param name="tableName">工作表名称</param>
        /// <returns>dataTable</returns>
        private DataTable InputFromExcel(string excelFilePath, string tableName)
        {
            if (!File.Exists(excelFilePath))
            {
                throw new Exception("Excel文件不存在！");

            }

            ArrayList SheetList = new ArrayList();
            SheetList = GetExcelTables(excelFilePath);

            // When tableName is not among the sheets, the first sheet from GetExcelTables is used;
            // an empty sheet list makes SheetList[0] throw ArgumentOutOfRangeException.
            if (SheetList.IndexOf(tableName) < 0)
            {
                tableName = SheetList[0].ToString().Trim();
            }

            string strConn, strExcel;
            OleDbDataAdapter myCommand = null;
            DataTable dt = new DataTable();

            // HDR=Yes turns the first row into the column names that InputExcel later selects by
            // header text.
            strConn = "Provider=Microsoft.Ace.OleDb.12.0;" + "Data Source=" + excelFilePath + ";" + "Extended Properties='Excel 12.0; HDR=Yes; IMEX=1'"; //此连接可以操作.xls与.xlsx文件 (支持Excel2003 和 Excel2007 的连接字符串)
            //HDR=Yes，这代表第一行是标题，不做为数据使用;HDR=NO,忽略标题
            //IMEX=1 ，如果列中的数据类型不一致，使用“text”数据类型
            strExcel = "select * from [" + tableName + "$]";
            OleDbConnection _conn = new OleDbConnection(strConn);
            myCommand = new OleDbDataAdapter(new OleDbCommand(strExcel, _conn));

            if (_conn.State == ConnectionState.Closed)
            {
                _conn.Open();//在加载之前打开连接
            }

            // Fill would open a closed connection itself; because it is opened here first, Fill
            // leaves it open and the Close below is what releases it.
            myCommand.Fill(dt);

            if (_conn.State == ConnectionState.Open)
            {
                _conn.Close();
            }

            return dt;
        }

        /// <summary>
        /// 获取文件中的工作表名称
        /// </summary>
        /// <param name="excelFileName"></param>
        /// <returns></returns>
        private static ArrayList GetExcelTables(string excelFileName)
        {
            DataTable tables = new DataTable();
            ArrayList SheetList = new ArrayList();

            if (File.Exists(excelFileName))
            {
                using (OleDbConnection connExcel = new OleDbConnection("Provider=Microsoft.Ace.OleDb.12.0;Extended Properties='Excel 12.0; HDR=Yes; IMEX=1';" + "Data Source=" + excelFileName))
                {
                    connExcel.Open();
                    // The fourth restriction limits schema rows to TABLE_TYPE "TABLE"; catalog,
                    // schema and name are left open.
                    tables = connExcel.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

                    int total = tables.Rows.Count;
                    for (int i = 0; i < total; i++)
                    {
                        // Column 2 of the schema table is TABLE_NAME; trailing $ signs are
                        // removed, so Sheet1$ becomes Sheet1, the form InputFromExcel wraps back
                        // into [name$].
                        string _sheetnameStr = tables.Rows[i][2].ToString().Trim().TrimEnd(new char[] { '$' });
                        // Only the first occurrence of each trimmed name is kept, so list order
                        // follows the schema rows.
                        if (SheetList.IndexOf(_sheetnameStr) < 0)
                        {
                            SheetList.Add(_sheetnameStr);//只将不同的sheet表存入数组
                        }

                    }

                }
            }

            // A missing file gives an empty list rather than an exception.
            return SheetList;
        }

    }
}
