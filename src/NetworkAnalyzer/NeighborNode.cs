using System;

namespace ConnectionNetworkAnalyzer.NetworkAnalyzer
{
	/// <summary>
	/// A neighbour that this node synchronises its directory with, and the state of that synchronisation.
	/// </summary>
	public class NeighborNode
	{
		public string DisplayName;
		public string ObjectId;
		public string LocationObjectId;
		public bool IsSynching;
		public long LastUsn;
		public long MaxUsn;
		public int ObjectCount;
		public int DirectorySyncronizationRole;
		public DateTime TimeOfLastSync;
		public bool WarningMode;
	}
}
