/*
 * Checks one lookup or query of each business class against seed rows or rows the test inserts
 * itself, reading results back as data tables or lists. Rows made here use their own keys
 * (operator 77, define type 902).
 */
using System.Data;
using System.Linq;
using BrireTo.Order.BLL;
using BrireTo.Order.EntifyModel;
using Xunit;

namespace BrireTo.Tests
{
    /// <summary>One call of each business class that the pages reach, against the seed rows and rows made here.</summary>
    public class BusinessLayerTests
    {
        [Fact]
        public void LookupsOfTheBusinessClassesReturnTheSeedRows()
        {
            Assert.Equal("0", new AOrderBLL().getOederType().Rows[0]["ID"].ToString());
            Assert.Contains(new CarryBLL().GetCarryCompanyList(new B2C_CARRYCOMPANYInfo()), c => c.MC == "中通快递");
            Assert.Contains(new FkfsBLL().ShowAllFKFS().Rows.Cast<DataRow>(), r => (decimal)r["ID"] == 1m);
            Assert.NotEmpty(new PrintBLL().GetPrintDJ(null, null).Rows);
            Assert.Equal("22222", new BFCONFIGBLL().GetBMConfig());
        }

        [Fact]
        public void MenuRightComesFromTheOperatorsRights()
        {
            Db.Exec("insert into XTCZY_QX (PERSON_ID, MSG_ID) values (77, 5001)");
            Assert.True(new QxBLL().EnableMsgItem(77, 5001));
            Assert.False(new QxBLL().EnableMsgItem(77, 5002));
        }

        [Fact]
        public void GridQueriesCountAndSum()
        {
            Db.Exec("insert into B2C_DEFINE (TYPE, ID, MC) values (902, 1, 'a'), (902, 2, 'b'), (902, 4, 'c')");
            const string sql = "select ID from B2C_DEFINE where TYPE = 902";
            Assert.Equal("3", new Report_ExportBLL().GetDataCount(sql));
            // The three inserted IDs are 1, 2 and 4, so the count is 3 and the ID sum is 7.
            Assert.Equal("7", new ControlerBLL().GetSum(sql, "ID"));
            // With the rows ordered 1, 2, 4, the call with arguments (1, 1) yields only ID 2, the
            // second row.
            Assert.Equal(new[] { 2m }, new ControlerBLL().Getdata(1, 1, sql + " order by ID").Rows.Cast<DataRow>().Select(r => (decimal)r["ID"]));
        }
    }
}
