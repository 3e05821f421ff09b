// Stand-in for the report library's Stimulsoft.Report: loads a template saved as XML, fills its data
// sources from the registered databases and renders a plain document (title, variables, one table per data
// source) as HTML for the web viewer, or exported as a simple PDF or Word (.docx) file.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Stimulsoft.Report.Dictionary;

namespace Stimulsoft.Report
{
    /// <summary>
    /// Only these two formats exist in this stub, while Stimulsoft's StiExportFormat has many more,
    /// such as Excel, HTML and text.
    /// </summary>
    public enum StiExportFormat { Pdf, Word2007 }

    public class StiReport : IDisposable
    {
        private List<KeyValuePair<string, DataTable>> _data;

        public StiReport() { Dictionary = new StiDictionary(); }

        public StiDictionary Dictionary { get; private set; }
        public string ReportName { get; set; }

        /// <summary>
        /// Only the Dictionary and ReportName elements are read, and the text must be XML.
        /// Stimulsoft loads the whole template, including its pages and components, so any layout
        /// in the template is ignored here.
        /// </summary>
        public void LoadFromString(string template)
        {
            XElement root = XDocument.Parse(template).Root;
            Dictionary.Load(root.Element("Dictionary"));
            ReportName = (string)root.Element("ReportName") ?? ReportName;
            _data = null;
        }

        /// <summary>
        /// Only the data is fetched here. Stimulsoft builds the report pages from the template's
        /// bands, while this stub always gives the fixed layout of Lines and Html.
        /// </summary>
        public void Render() { _data = Dictionary.GetData(); }

        internal bool IsRendered { get { return _data != null; } }

        // the document as text lines: title, variables, then each data source with a header line
        internal List<string> Lines()
        {
            var lines = new List<string> { ReportName ?? "" };
            lines.AddRange(Dictionary.Variables.Select(v => v.Name + ": " + v.Value));
            foreach (var t in _data ?? new List<KeyValuePair<string, DataTable>>())
            {
                lines.Add("");
                lines.Add(t.Key);
                lines.Add(string.Join("  ", t.Value.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                lines.AddRange(t.Value.Rows.Cast<DataRow>().Select(r => string.Join("  ", r.ItemArray.Select(Convert.ToString))));
            }
            return lines;
        }

        internal string Html()
        {
            Func<object, string> e = o => WebUtility.HtmlEncode(Convert.ToString(o));
            var sb = new StringBuilder("<h3>" + e(ReportName) + "</h3>");
            foreach (StiVariable v in Dictionary.Variables) sb.Append("<div>" + e(v.Name) + ": " + e(v.Value) + "</div>");
            foreach (var t in _data ?? new List<KeyValuePair<string, DataTable>>())
            {
                sb.Append("<h4>" + e(t.Key) + "</h4><table border=\"1\" style=\"border-collapse:collapse\"><tr>");
                foreach (DataColumn c in t.Value.Columns) sb.Append("<th>" + e(c.ColumnName) + "</th>");
                sb.Append("</tr>");
                foreach (DataRow r in t.Value.Rows) sb.Append("<tr><td>" + string.Join("</td><td>", r.ItemArray.Select(e)) + "</td></tr>");
                sb.Append("</table>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// The settings argument is ignored, whereas Stimulsoft applies the export settings it is
        /// given.
        /// </summary>
        public void ExportDocument(StiExportFormat format, Stream stream, object settings)
        {
            if (format == StiExportFormat.Pdf) WritePdf(stream); else WriteDocx(stream);
        }

        // PDF with the standard (not embedded) Chinese font STSong-Light, text as UCS-2 codes, 60 lines a page
        private void WritePdf(Stream stream)
        {
            List<string> lines = Lines();
            int pages = Math.Max(1, (lines.Count + 59) / 60);
            var objs = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Count " + pages + " /Kids [" + string.Join(" ", Enumerable.Range(0, pages).Select(i => (6 + 2 * i) + " 0 R")) + "] >>",
                "<< /Type /Font /Subtype /Type0 /BaseFont /STSong-Light /Encoding /UniGB-UCS2-H /DescendantFonts [4 0 R] >>",
                "<< /Type /Font /Subtype /CIDFontType0 /BaseFont /STSong-Light /CIDSystemInfo << /Registry (Adobe) /Ordering (GB1) /Supplement 2 >> /DW 1000 /W [1 95 500] /FontDescriptor 5 0 R >>",
                "<< /Type /FontDescriptor /FontName /STSong-Light /Flags 6 /FontBBox [-25 -254 1000 880] /ItalicAngle 0 /Ascent 880 /Descent -120 /CapHeight 880 /StemV 93 >>"
            };
            for (int p = 0; p < pages; p++)
            {
                var content = new StringBuilder("BT /F1 10 Tf 14 TL 40 800 Td\n");
                foreach (string line in lines.Skip(p * 60).Take(60))
                    content.Append("<" + string.Concat(line.Select(ch => ((int)ch).ToString("X4"))) + "> Tj T*\n");
                content.Append("ET");
                objs.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (7 + 2 * p) + " 0 R >>");
                objs.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objs.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append((i + 1) + " 0 obj\n" + objs[i] + "\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 " + (objs.Count + 1) + "\n0000000000 65535 f \n");
            foreach (int o in offsets) pdf.Append(o.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objs.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF");
            byte[] bytes = Encoding.ASCII.GetBytes(pdf.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        // minimal Word 2007 package: one paragraph per line
        private void WriteDocx(Stream stream)
        {
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            var doc = new XElement(w + "document", new XAttribute(XNamespace.Xmlns + "w", w), new XElement(w + "body",
                Lines().Select(l => new XElement(w + "p", new XElement(w + "r", new XElement(w + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), l))))));
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                Action<string, string> add = (name, text) => { using (var sw = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false))) sw.Write(text); };
                add("[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
                add("_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
                add("word/document.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + doc);
            }
        }

        public void Dispose() { Dictionary.Disconnect(); }
    }
}
