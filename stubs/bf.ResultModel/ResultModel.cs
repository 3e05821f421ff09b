// Stand-in for the outside library bf.ResultModel: result and step codes used with the ERP calls.
// SUCCESS is 0 like the other ERP results (ErpBLL treats non-zero as failure); the step numbers are
// those ErpBLL writes to ERPBJ (1 submitted, 2 paid, 3 cancelled, 4 delivered).
namespace bf.ResultModel
{
    public enum COMMON_RETURN_TYPE { SUCCESS = 0 }

    public enum STEP_TYPE { SUBMIT = 1, PAYMENT = 2, CANCEL = 3, DELIVERGOODS = 4 }
}
