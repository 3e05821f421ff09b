/*
 * Reads the marketing-plan tables for the Echart reports through the signed-in company's provider
 * inherited from BaseManager. The KPI queries share one private builder that adds an optional
 * period column, and the project-item queries share another that filters by item type. Every query
 * binds its values as parameters.
 */
using System.Data;
using BrireTo.Order.Manager.Manager_Base;

namespace NORLATEC.Manager
{
    /// <summary>
    /// The marketing-plan figures of the Echart reports: monthly targets (JH) and results (SJ) per KPI
    /// (HD_KPI, KPITYPE 0 = total, 1 = by type), the monthly schedule (HD_DQ), the campaigns (HD_PROJECT)
    /// with their items (HD_PROJECTITEM, ITEMTYPE 1 = planning work, 2 = execution, 3 = cost) and the
    /// quarterly budget adjustments (HD_BUDGET).
    /// </summary>
    public class EchartManager : BaseManager
    {
        /// <summary>
        /// With period null the rows are yearly totals per NAME. Otherwise the period expression
        /// becomes the YEARMONTH column, the first grouping key and the first sort key ("order by
        /// 1"). Only the fixed expressions of this class's callers are concatenated into the SQL.
        /// </summary>
        private DataTable Kpi(string year, int kpiType, string period)
        {
            // YEARMONTH must begin with a four-digit year. The year filter compares its first four
            // characters with the string year.
            string sql = "select " + (period == null ? "" : period + " YEARMONTH, ") + "NAME, sum(JH) JH, sum(SJ) \"REAL\" from HD_KPI where substr(YEARMONTH, 1, 4) = :YEAR and KPITYPE = :KPITYPE group by "
                + (period == null ? "" : period + ", ") + "NAME order by " + (period == null ? "" : "1, ") + "NAME";
            return _dataProvider.ExecuteTable(sql, new { YEAR = year, KPITYPE = kpiType });
        }

        public DataTable ShowYearkpi(string year) { return Kpi(year, 0, null); }

        public DataTable ShowYearType(string year) { return Kpi(year, 1, null); }

        /// <summary>
        /// Quarter of a month: for YEARMONTH "202405", substr gives "05", and 5 / 3 is about 1.67,
        /// which ceil turns into 2.
        /// </summary>
        public DataTable ShowSeasonkpi(string year) { return Kpi(year, 0, "ceil(substr(YEARMONTH, 5, 2) / 3)"); }

        public DataTable ShowSeasonType(string year) { return Kpi(year, 1, "ceil(substr(YEARMONTH, 5, 2) / 3)"); }

        /// <summary>
        /// Keeps one row per month and NAME, with the month as given in YEARMONTH.
        /// </summary>
        public DataTable ShowYearmonthkpi(string year) { return Kpi(year, 0, "YEARMONTH"); }

        public DataTable ShowYearmonthType(string year) { return Kpi(year, 1, "YEARMONTH"); }

        public DataTable ShowYearmonthSize(string year)
        {
            return _dataProvider.ExecuteTable("select YEARMONTH, NAME, QS, DAYS from HD_DQ where substr(YEARMONTH, 1, 4) = :YEAR order by YEARMONTH", new { YEAR = year });
        }

        public DataTable ShowHDMC(string jlbh)
        {
            return _dataProvider.ExecuteTable("select JLBH, PROJECT, KSRQ, JSRQ from HD_PROJECT where JLBH = :JLBH", new { JLBH = jlbh });
        }

        /// <summary>
        /// The join repeats the project's name and dates on each item row. Rows come in INX order.
        /// </summary>
        private DataTable Items(string jlbh, int itemType)
        {
            return _dataProvider.ExecuteTable("select P.PROJECT, P.KSRQ, P.JSRQ, I.NAME, I.CONTENT, I.SCORE, I.R_WEIGHT, I.JE, I.USE_JE from HD_PROJECT P, HD_PROJECTITEM I where P.JLBH = I.JLBH and I.JLBH = :JLBH and I.ITEMTYPE = :ITEMTYPE order by I.INX",
                new { JLBH = jlbh, ITEMTYPE = itemType });
        }

        public DataTable ShowQHGZ(string jlbh) { return Items(jlbh, 1); }

        public DataTable ShowZXLD(string jlbh) { return Items(jlbh, 2); }

        public DataTable ShowZJFX(string jlbh) { return Items(jlbh, 3); }

        /// <summary>
        /// Unlike the KPI queries, HD_BUDGET is filtered by its own YEAR and SEASON columns rather
        /// than by slicing YEARMONTH.
        /// </summary>
        public DataTable ShowJDTZ(string year, string season)
        {
            return _dataProvider.ExecuteTable("select NAME, SHRQ, CJE, MJE, ZJE, REASON from HD_BUDGET where YEAR = :YEAR and SEASON = :SEASON order by SHRQ", new { YEAR = year, SEASON = season });
        }
    }
}
