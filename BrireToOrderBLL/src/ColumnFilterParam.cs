/*
 * Enumerates the column filter comparisons (codes 0–12, from equals to not contained in) and the
 * kind of value compared: string, number or date.
 */
namespace BrireTo.Order.BLL
{
	public enum ColumnFilterParamOpType
	{
		等于 = 0,
		不等于 = 1,
		大于 = 2,
		大于或等于 = 3,
		小于 = 4,
		小于或等于 = 5,
		开头是 = 6,
		开头不是 = 7,
		结尾是 = 8,
		结尾不是 = 9,
		包含 = 10,
		包含于 = 11,
		不包含于 = 12
	}

	public enum ColumnFilterParamValueType
	{
		字符串 = 0,
		数字 = 1,
		日期 = 2
	}
}
