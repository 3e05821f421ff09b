/*
 * Holds a recursive tree of nodes, each with a name, description strings and child nodes.
 */
using System.Collections.Generic;
using System.Web;

namespace NORLATEC.Web.controls.ReportModel
{
    public class EchartModel
    {
        public string name { get; set; }
        /// <summary>
        /// Stays "1" unless assigned.
        /// </summary>
        public string value = "1";
        public List<string> description = new List<string> { };
        public List<EchartModel> children = new List<EchartModel> { };
    }
}
