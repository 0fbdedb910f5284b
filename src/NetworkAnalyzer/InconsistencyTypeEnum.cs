/*
 * The two kinds of finding that a directory comparison records in NetworkNodeInconsistency.
 */
namespace ConnectionNetworkAnalyzer.NetworkAnalyzer
{
	public enum InconsistencyTypeEnum
	{
		Missing,
		OutOfDate
	}
}
