/*
 * Runs the order data-access classes against the database. Each test opens a DAL in a using block,
 * writes rows through it and checks what its reads return, sometimes going straight to SQL with
 * Db.Exec and Db.Table. Each test uses its own ids or type (901, 9101–9105, 9201–9202, 9301–9303)
 * and filters on them. Numeric columns come back as decimal, so expected values are written as
 * 301m or 9202m.
 */
using System.Data;
using System.Linq;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using Xunit;

namespace BrireTo.Tests
{
    /// <summary>The data layer on the data provider stand-in and MariaDB.</summary>
    public class DataLayerTests
    {
        /// <summary>
        /// The second call passes the name in lower case and still expects the next number after
        /// the first call, so numbering ignores case. Another name is expected to start at 1.
        /// </summary>
        [Fact]
        public void RecordNumbersCountUpPerTable()
        {
            using (var dal = new BaseDAL())
            {
                int first = dal.GetBHZT("TEST_BHZT_A");
                Assert.Equal(first + 1, dal.GetBHZT("test_bhzt_a"));
                Assert.Equal(1, dal.GetBHZT("TEST_BHZT_B"));
            }
        }

        [Fact]
        public void EntityIsInsertedFoundUpdatedAndDeleted()
        {
            using (var dal = new BaseDAL())
            {
                dal.InsertObject(new B2C_DEFINEInfo { TYPE = "901", ID = "1", MC = "first" });
                dal.InsertObject(new B2C_DEFINEInfo { TYPE = "901", ID = "2", MC = "second" });
                // Sorting first means the check does not depend on the order in which the DAL
                // returns rows.
                Assert.Equal(new[] { "first", "second" }, dal.GetB2C_DefineInfoList("901").Select(d => d.MC).OrderBy(m => m));

                // The update and the lookups go by TYPE and ID. The check on ID 1 shows that only
                // the matching row changed.
                dal.UpdateObject(new B2C_DEFINEInfo { TYPE = "901", ID = "2", MC = "changed" });
                Assert.Equal("changed", dal.GetObject(new B2C_DEFINEInfo { TYPE = "901", ID = "2" }).MC);
                Assert.Equal("first", dal.GetObject(new B2C_DEFINEInfo { TYPE = "901", ID = "1" }).MC);

                dal.DeleteObject(new B2C_DEFINEInfo { TYPE = "901", ID = "1" });
                Assert.False(dal.IsExistObject(new B2C_DEFINEInfo { TYPE = "901", ID = "1" }));
                Assert.True(dal.IsExistObject(new B2C_DEFINEInfo { TYPE = "901", ID = "2" }));
            }
        }

        [Fact]
        public void PagedReadCountsAllAndReturnsOnePage()
        {
            using (var dal = new FkfsDAL())
            {
                for (int i = 0; i < 5; i++)
                    dal.InsertObject(new B2C_FKFSInfo { ID = (9101 + i).ToString(), NAME = "paged" + i, TYPE = "1", ISSHOW = "1" });
                int count = 0;
                // Five rows match "paged", and count reports all of them. The expected rows show
                // that page numbers count from 0: with a page size of 2, page 1 skips paged0 and
                // paged1 and returns paged2 and paged3.
                DataTable page = dal.ShowB2cFkfs(1, 2, new B2C_FKFSInfo { NAME = "paged" }, ref count);
                Assert.Equal(5, count);
                Assert.Equal(new[] { "paged2", "paged3" }, page.Rows.Cast<DataRow>().Select(r => (string)r["NAME"]));
            }
        }

        [Fact]
        public void OuterJoinKeepsRowsWithoutMatch()
        {
            using (var dal = new FkfsDAL())
            {
                dal.InsertObject(new B2C_FKFSInfo { ID = "9201", NAME = "mapped" });
                dal.InsertObject(new B2C_FKFSInfo { ID = "9202", NAME = "unmapped" });
                Db.Exec("insert into ERP_SKFS (SHDM, SKFSID, SKFSMC) values ('S92', 'E1', 'cash')");
                dal.InsertObject(new B2C_FKFSDZInfo { SHDM = "S92", B2CFKFS = "9201", ERPFKFS = "E1" });

                // Single() also asserts that the join gives exactly one row for the payment
                // method.
                DataRow mapped = dal.GetErpDz("9201").Rows.Cast<DataRow>().Single();
                Assert.Equal("cash", mapped["SKFSMC"]);
                DataRow unmapped = dal.GetErpDz("9202").Rows.Cast<DataRow>().Single();
                // The unmapped method still gives a row with its own key, read back as a decimal,
                // while the ERP name is DBNull.
                Assert.Equal(9202m, unmapped["B2CFKFS"]);
                Assert.Equal(System.DBNull.Value, unmapped["SKFSMC"]);
            }
        }

        [Fact]
        public void BindBesideQuotedColonIsSent()
        {
            using (var dal = new HyxxDAL())
            {
                dal.InsertObject(new B2C_HYXXInfo { ID = "9301", NAME = "member" });
                // Each call changes one row, sets DRSJ to the time given and adds one to DRCS, so
                // two calls leave DRCS at 2.
                Assert.Equal(1, dal.UpdateDj("9301", "2026-03-04 05:06:07"));
                Assert.Equal(1, dal.UpdateDj("9301", "2026-03-05 05:06:07"));
                Assert.Equal("2026-03-05 05:06:07", dal.GetObject(new B2C_HYXXInfo { ID = "9301" }).DRSJ);
                Assert.Equal(2m, Db.Table("select DRCS from B2C_HYXX where ID = 9301").Rows[0]["DRCS"]);
                // Only SCSJ is checked here, and it is expected to hold today's date, not the time
                // passed in.
                Assert.Equal(1, dal.UpdateDr_Dj("9301", "2026-03-06 05:06:07"));
                Assert.Equal(System.DateTime.Today, ((System.DateTime)Db.Table("select SCSJ from B2C_HYXX where ID = 9301").Rows[0]["SCSJ"]).Date);

                dal.InsertObject(new B2C_HYXXInfo { ID = "9302", NAME = "paged", MPHONE = "13900009302" });
                dal.InsertObject(new B2C_HYXXInfo { ID = "9303", NAME = "paged", MPHONE = "13900009302" });
                int count = 0;
                // Two members share the phone number. A page of size 1 holds one of them, while
                // count still reports both.
                Assert.Single(dal.GetHyxxList(1, 1, new B2C_HYXXInfo { MPHONE = "13900009302" }, ref count));
                Assert.Equal(2, count);
            }
        }
    
        [Fact]
        public void SeedLookupsAreThere()
        {
            // The ids are requested as 1501,301 and expected back in ascending order, 301 then
            // 1501.
            using (var cfg = new BFCONFIGDAL())
                Assert.Equal(new[] { 301m, 1501m }, cfg.GetConfig("1501,301").Rows.Cast<DataRow>().Select(r => (decimal)r["JLBH"]));
            using (var fkfs = new FkfsDAL())
            {
                Assert.Contains(fkfs.getallfkfs().Rows.Cast<DataRow>(), r => (decimal)r["ID"] == 1m);
                Assert.NotEmpty(fkfs.GetMDDY(new B2C_MDDYInfo()));
            }
            using (var query = new OrderQueryDAL())
                Assert.Equal(new[] { "01", "02" }, query.getshdm().Rows.Cast<DataRow>().Select(r => (string)r["SHDM"]).OrderBy(x => x));
        }
    }
}
