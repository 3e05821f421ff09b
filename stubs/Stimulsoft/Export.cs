// Stand-in for the report library's Stimulsoft.Report.Export: the export settings objects the page passes
// (the plain renderer has no export options).
namespace Stimulsoft.Report.Export
{
    public class StiPdfExportSettings { }

    public class StiWord2007ExportSettings { }
}
