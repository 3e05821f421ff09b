/*
 * Gives each B2CMSMQType job kind a fixed integer code, 0 through 6.
 */
namespace BrireTo.Order.BLL
{
	public enum B2CMSMQType
	{
		MSMQCRMORDERSUBMIT = 0,
		MSMQERPORDERSUBMIT = 1,
		MSMQCOUPONCOMMIT = 2,
		MSMQERPPrepareOrderSubmit = 3,
		MSMQORDERPAYMENT = 4,
		B2C_HYJFBDDInfo = 5,
		B2C_ZTQHINFO = 6
	}
}
