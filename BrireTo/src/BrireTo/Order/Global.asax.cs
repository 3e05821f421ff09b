/*
 * Runs once when the web application starts. It removes two temporary HTML folders under the
 * application root, then regenerates sys_config.js in that root from appSettings values. The
 * generated script assigns fields on $.Baseutils and ends by calling InitGlobFunc, so pages that
 * load it receive the server's configuration. The remaining application and session handlers are
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Configuration;
using System.Text;
using System.IO;

namespace BrireTo.Order
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            // Any exception is rethrown, so a failure here makes application startup fail, for
            // example a folder or file that is locked or cannot be written.
            try
            {
                /**初始化时删除临时文件夹**/
                string reportTempPath = AppDomain.CurrentDomain.BaseDirectory + "PRJ-BASE/reporthtml_show/";
                // Directory.Delete throws on a missing folder, so it is only called after Exists.
                // The true flag removes every file and subfolder as well; the same applies to the
                // pophtml_show folder below.
                if (System.IO.Directory.Exists(reportTempPath))
                {
                    System.IO.Directory.Delete(reportTempPath,true);
                }

                string popTempPath = AppDomain.CurrentDomain.BaseDirectory + "PRJ-BASE/pophtml_show/";
                if (System.IO.Directory.Exists(popTempPath))
                {
                    System.IO.Directory.Delete(popTempPath, true);
                }


                string confpath = AppDomain.CurrentDomain.BaseDirectory + "/sys_config.js";
                // Deleting first matters because FileMode.OpenOrCreate does not truncate. Writing
                // shorter content over an older, longer file would otherwise leave the old
                // trailing bytes at the end of the script.
                if (System.IO.File.Exists(confpath))
                {
                    System.IO.File.Delete(confpath);
                }

                FileStream fs = new FileStream(confpath, FileMode.OpenOrCreate, FileAccess.Write);
                StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.UTF8);
                Dictionary<string, string> dic = new Dictionary<string, string>();

                string projectName = System.Configuration.ConfigurationManager.AppSettings["projectName"] == null ? "/" : System.Configuration.ConfigurationManager.AppSettings["projectName"].ToString();

                // A missing setting defaults to "/". A value with no slash is wrapped as a path
                // segment, so Order becomes /Order/. The default "/" and any value that already
                // contains a slash, such as a/b, are kept unchanged.
                if (!projectName.Contains("/"))
                {
                    projectName = "/" + projectName + "/";
                }

                string dialogType = System.Configuration.ConfigurationManager.AppSettings["dialogType"] == null ? "art" : System.Configuration.ConfigurationManager.AppSettings["dialogType"].ToString();

                string bflibGlobFuncUrl = System.Configuration.ConfigurationManager.AppSettings["bflibGlobFuncUrl"] == null ? "" : System.Configuration.ConfigurationManager.AppSettings["bflibGlobFuncUrl"].ToString();

                // The script is built as one line of JavaScript statements, with each setting
                // placed in single quotes. The flag assigned first marks the configuration as
                // loaded.
                string content = "$.Baseutils.isLoadedConfig=1;";



                string PopModelDisplayMode = System.Configuration.ConfigurationManager.AppSettings["PopModelDisplayMode"] == null ? "" : System.Configuration.ConfigurationManager.AppSettings["PopModelDisplayMode"].ToString();
                string PopModelDisplaySize = System.Configuration.ConfigurationManager.AppSettings["PopModelDisplaySize"] == null ? "" : System.Configuration.ConfigurationManager.AppSettings["PopModelDisplaySize"].ToString();

                content += "$.Baseutils.projectName='" + projectName + "';";
                content += "$.Baseutils.dialogType='" + dialogType + "';";
                content += "$.Baseutils.PopModelDisplayMode='" + PopModelDisplayMode + "';";
                content += "$.Baseutils.PopModelDisplaySize='" + PopModelDisplaySize + "';";

                
                content += "$.Baseutils.bflibGlobFuncUrl='" + bflibGlobFuncUrl + "';";


                // InitGlobFunc is called last, so it runs after bflibGlobFuncUrl has been
                // assigned.
                content += "InitGlobFunc($.Baseutils.bflibGlobFuncUrl);";


                sw.Write(content);
                // Closing the writer flushes the text and also closes the underlying FileStream.
                sw.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {

        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {

        }
    }
}
