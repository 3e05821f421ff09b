using System.Data;

namespace BrireTo.Order
{
    /// <summary>
    /// Mono's System.Data.DataSetExtensions throws PlatformNotSupportedException from DataTable.AsDataView().
    /// This one, in a namespace that encloses its callers (BLL and web), is found before it: a new view of all
    /// the table's rows, as the framework's gives.
    /// </summary>
    public static class DataTableViews
    {
        public static DataView AsDataView(this DataTable table)
        {
            return new DataView(table);
        }
    }
}
