/*
 * Saves, checks and deletes freight import batches. Each runs in one transaction on the shared
 * _dataProvider, committed at the end and aborted on any exception. Saving inserts or updates the
 * head and replaces its whole set of lines. Checking first moves an unchecked head to checked, and
 * only then copies each line's freight onto the waybills and orders with the same PSDJH. Save and
 * check report failure through a false return and msg; delete rethrows instead.
 */
using System;
using BrireTo.Order.EntifyModel.Auto;

namespace BrireTo.Order.DAL
{
    /// <summary>
    /// Freight import batches (B2C_DHDYFDRD with its lines B2C_DHDYFDRDITEM): saving, checking (which books the
    /// imported freight PSJESJ onto the waybills B2C_EXPRESS and the orders B2C_DHD of the same PSDJH) and deleting.
    /// </summary>
    public class OrderYFDRDAL : BaseDAL
    {
        /// <summary>保存运费导入单: 新单(jlbh 为空)取号插入, 否则更新; 明细整体替换</summary>
        public bool SaveYFDRD(B2C_DHDYFDRDInfo head, B2C_DHDYFDRDITEMInfo[] items, ref string jlbh, ref string msg)
        {
            var dao = _dataProvider.GetDao();
            _dataProvider.BeginTransaction();
            try
            {
                bool isNew = string.IsNullOrEmpty(jlbh);
                // The number is drawn inside the transaction and written straight into the ref
                // parameter. If a later step throws, the caller still holds the new number
                // although nothing was committed.
                if (isNew) jlbh = GetBHZT("B2C_DHDYFDRD").ToString();
                head.JLBH = jlbh;
                if (isNew) dao.Insert(head); else dao.Update(head);
                // Deleting and then re-inserting makes the passed items the whole set of lines. A
                // null or empty items array leaves the batch with no lines.
                _dataProvider.ExecuteNonQuery("delete from B2C_DHDYFDRDITEM where JLBH=:JLBH", new { JLBH = jlbh });
                foreach (B2C_DHDYFDRDITEMInfo item in items ?? new B2C_DHDYFDRDITEMInfo[0])
                {
                    item.JLBH = jlbh;
                    dao.Insert(item);
                }
                _dataProvider.CommitTransaction();
                return true;
            }
            catch (Exception e)
            {
                _dataProvider.AbortTransaction();
                msg = e.Message;
                _log.Error("保存运费导入单", jlbh, e);
                return false;
            }
        }

        /// <summary>审核运费导入单: 未审核(STATUS=0)的单据置为已审核, 导入的实际运费写入同运单号的物流单</summary>
        public bool CheckYFDRD(string jlbh, string zxr, string zxrmc, ref string msg)
        {
            _dataProvider.BeginTransaction();
            try
            {
                // The STATUS=0 condition lets a batch be checked once only. A second call updates
                // no row, aborts and returns false before any freight is written.
                if (_dataProvider.ExecuteNonQuery("update B2C_DHDYFDRD set STATUS=1,ZXR=:ZXR,ZXRMC=:ZXRMC,ZXRQ=sysdate where JLBH=:JLBH and STATUS=0",
                    new { JLBH = jlbh, ZXR = zxr, ZXRMC = zxrmc }) <= 0)
                {
                    _dataProvider.AbortTransaction();
                    msg = "运费导入单不存在或已审核";
                    return false;
                }
                // max() yields one value when several lines of the batch share a PSDJH; lines of
                // 12 and 15 give 15. Waybills whose PSDJH is not in the batch are left untouched.
                _dataProvider.ExecuteNonQuery(@"update B2C_EXPRESS E set PSJESJ=(select max(I.PSJESJ) from B2C_DHDYFDRDITEM I where I.JLBH=:JLBH and I.PSDJH=E.PSDJH)
                    where E.PSDJH in (select PSDJH from B2C_DHDYFDRDITEM where JLBH=:JLBH)", new { JLBH = jlbh });
                // 订单的实际运费(运费核对): 同运单号的订单中单号最小的一张记整单运费, 其余记0
                _dataProvider.ExecuteNonQuery(@"update B2C_DHD D set PSJESJ=case when D.JLBH=(select min(O.JLBH) from B2C_DHD O where O.PSDJH=D.PSDJH)
                    then (select max(I.PSJESJ) from B2C_DHDYFDRDITEM I where I.JLBH=:JLBH and I.PSDJH=D.PSDJH) else 0 end
                    where D.PSDJH in (select PSDJH from B2C_DHDYFDRDITEM where JLBH=:JLBH)", new { JLBH = jlbh });
                _dataProvider.CommitTransaction();
                return true;
            }
            catch (Exception e)
            {
                _dataProvider.AbortTransaction();
                msg = e.Message;
                _log.Error("审核运费导入单", jlbh, e);
                return false;
            }
        }

        /// <summary>删除运费导入单及其明细</summary>
        public void DeleteYFDRD(string jlbh)
        {
            _dataProvider.BeginTransaction();
            try
            {
                // Lines go before the head, inside one transaction, so a failure leaves both in
                // place.
                _dataProvider.ExecuteNonQuery("delete from B2C_DHDYFDRDITEM where JLBH=:JLBH", new { JLBH = jlbh });
                _dataProvider.ExecuteNonQuery("delete from B2C_DHDYFDRD where JLBH=:JLBH", new { JLBH = jlbh });
                _dataProvider.CommitTransaction();
            }
            catch
            {
                _dataProvider.AbortTransaction();
                throw;
            }
        }
    }
}
