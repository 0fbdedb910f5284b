/*
 * A directory user record compared and hashed by ObjectId alone, so one node's copy matches the
 * other node's copy even when name, extension or version differ.
 */
using System;

namespace ConnectionNetworkAnalyzer
{
	/// <summary>
	/// A user of the directory, as read by NetworkNode; identity is the ObjectId alone.
	/// </summary>
	public class Subscriber : IEquatable<Subscriber>
	{
		public int ObjectVersion;
		public string ObjectId;
		public string DisplayName;
		public string DtmfAccessId;
		public string LocationObjectId;

		/// <summary>
		/// Takes the DTMF id before the location id, the reverse of PublicDistributionList's
		/// constructor.
		/// </summary>
		public Subscriber(string pObjectId, string pDisplayName, string pDtmfAccessId, string pLocationObjectId, int pObjectVersion)
		{
			ObjectId = pObjectId;
			DisplayName = pDisplayName;
			DtmfAccessId = pDtmfAccessId;
			ObjectVersion = pObjectVersion;
			LocationObjectId = pLocationObjectId;
		}

		public bool Equals(Subscriber other)
		{
			return other != null && ObjectId == other.ObjectId;
		}

		public override int GetHashCode()
		{
			return ObjectId.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("Subscriber: {0} x{1} [{2}]", DisplayName, DtmfAccessId, ObjectId);
		}
	}
}
