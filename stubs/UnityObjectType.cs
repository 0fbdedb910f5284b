// Stand-in for the maker's object type list: the kinds of directory object that the program reports on.
namespace Cisco.Utility
{
	public enum UnityObjectType
	{
		Subscriber,
		SystemContact,
		DistributionList,
		Partition,
		Location,
		Searchspace
	}
}
