using System;

namespace ConnectionNetworkAnalyzer
{
	/// <summary>
	/// A VPIM location of the directory; it carries no version, and identity is the ObjectId alone.
	/// </summary>
	public class VpimLocation : IEquatable<VpimLocation>
	{
		public string ObjectId;
		public string DisplayName;
		public string LocationObjectId;

		public VpimLocation(string pObjectId, string pDisplayName, string pLocationObjectId)
		{
			ObjectId = pObjectId;
			DisplayName = pDisplayName;
			LocationObjectId = pLocationObjectId;
		}

		public bool Equals(VpimLocation other)
		{
			return other != null && ObjectId == other.ObjectId;
		}

		public override int GetHashCode()
		{
			return ObjectId.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("VPIM location: {0} [{1}]", DisplayName, ObjectId);
		}
	}
}
