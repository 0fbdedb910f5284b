/*
 * A public distribution list record that equals another, and hashes alike, by ObjectId alone,
 * whatever its name, extension or version.
 */
using System;

namespace ConnectionNetworkAnalyzer
{
	/// <summary>
	/// A public distribution list of the directory; identity is the ObjectId alone.
	/// </summary>
	public class PublicDistributionList : IEquatable<PublicDistributionList>
	{
		public int ObjectVersion;
		public string ObjectId;
		public string DisplayName;
		public string DtmfAccessId;
		public string LocationObjectId;

		/// <summary>
		/// Takes the location id before the DTMF id, the reverse of Subscriber's constructor, so
		/// arguments must follow this order.
		/// </summary>
		public PublicDistributionList(string pObjectId, string pDisplayName, string pLocationObjectId, string pDtmfAccessId, int pObjectVersion)
		{
			ObjectId = pObjectId;
			DisplayName = pDisplayName;
			DtmfAccessId = pDtmfAccessId;
			ObjectVersion = pObjectVersion;
			LocationObjectId = pLocationObjectId;
		}

		public bool Equals(PublicDistributionList other)
		{
			return other != null && ObjectId == other.ObjectId;
		}

		public override int GetHashCode()
		{
			return ObjectId.GetHashCode();
		}

		public override string ToString()
		{
			// Prints as, for example, "Distribution list: Sales x5001 [dl-sales]".
			return string.Format("Distribution list: {0} x{1} [{2}]", DisplayName, DtmfAccessId, ObjectId);
		}
	}
}
