/*
 * Holds one comparison finding: the node that reported it, the node it was compared against, the
 * object kind, Missing or OutOfDate, and a free-text description.
 */
using Cisco.Utility;

namespace ConnectionNetworkAnalyzer.NetworkAnalyzer
{
	/// <summary>
	/// One difference found when a node's directory is compared with another node's.
	/// </summary>
	public class NetworkNodeInconsistency
	{
		public NetworkNode Node;
		public NetworkNode OtherNode;
		public UnityObjectType ObjectType;
		public InconsistencyTypeEnum InconsistencyType;
		public string Description;

		public NetworkNodeInconsistency(NetworkNode pNode, NetworkNode pOtherNode, UnityObjectType pObjectType, InconsistencyTypeEnum pInconsistencyType, string pDescription)
		{
			Node = pNode;
			OtherNode = pOtherNode;
			ObjectType = pObjectType;
			InconsistencyType = pInconsistencyType;
			Description = pDescription;
		}

		public override string ToString()
		{
			// Both nodes print through their own ToString; FormMain writes this text as one report
			// line.
			return string.Format("{0} vs {1}: {2} {3}: {4}", Node, OtherNode, InconsistencyType, ObjectType, Description);
		}
	}
}
