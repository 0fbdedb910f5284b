namespace ConnectionNetworkAnalyzer.NetworkAnalyzer
{
	/// <summary>
	/// Another location of the network, as this node's directory lists it.
	/// </summary>
	public class RemoteNetworkNode
	{
		public int DestinationType;
		public string HostAddress;
		public string LocationName;
		public string LocationObjectId;
		public string SystemVersion;
	}
}
