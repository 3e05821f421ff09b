/*
 * Two fixed codes: 0 for Defualt and 1 for B2CCW.
 */
namespace BrireTo.Order.BLL
{
	public enum WeiXinInfoType
	{
		Defualt = 0,
		B2CCW = 1
	}
}
