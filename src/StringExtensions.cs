namespace ConnectionNetworkAnalyzer
{
	/// <summary>
	/// Conversions of the column text that NetworkNode reads. Text that is no number, such as the "" of a query
	/// that found no row, gives 0; a flag is true when its number is not 0.
	/// </summary>
	internal static class StringExtensions
	{
		internal static int ToInt(this string pText)
		{
			int iValue;
			int.TryParse(pText, out iValue);
			return iValue;
		}

		internal static long ToLong(this string pText)
		{
			long lValue;
			long.TryParse(pText, out lValue);
			return lValue;
		}

		internal static bool ToBool(this string pText)
		{
			return pText.ToInt() != 0;
		}
	}
}
