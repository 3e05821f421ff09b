/*
 * Checks that the web application's start handler deletes the report temp folder and rewrites
 * sys_config.js with a fixed client-side configuration script.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace BrireTo.Tests
{
    public class GlobalTests
    {
        [Fact]
        public void ApplicationStartEmptiesTempFoldersAndWritesSysConfig()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            string temp = root + "PRJ-BASE/reporthtml_show/";
            Directory.CreateDirectory(temp);
            File.WriteAllText(Path.Combine(temp, "old.html"), "x");
            // The file is pre-filled with 5000 characters, so the exact-match assertion below only
            // passes if the handler overwrites the file rather than appending to it or leaving it
            // in place.
            File.WriteAllText(root + "/sys_config.js", new string('z', 5000));

            // Application_Start is a non-public instance method, so it is reached through
            // reflection with a null sender.
            typeof(BrireTo.Order.Global).GetMethod("Application_Start", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(new BrireTo.Order.Global(), new object[] { null, EventArgs.Empty });

            Assert.False(Directory.Exists(temp));
            string js = File.ReadAllText(root + "/sys_config.js");
            Assert.Equal("$.Baseutils.isLoadedConfig=1;$.Baseutils.projectName='/shop/';$.Baseutils.dialogType='layer';"
                + "$.Baseutils.PopModelDisplayMode='dialog';$.Baseutils.PopModelDisplaySize='800,600';"
                + "$.Baseutils.bflibGlobFuncUrl='/bflib/';InitGlobFunc($.Baseutils.bflibGlobFuncUrl);", js);
        }
    }
}
