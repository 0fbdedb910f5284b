/*
 * A partition record whose equality and hash use only ObjectId, so two copies of one partition
 * with different names or versions compare equal and hash alike.
 */
using System;

namespace ConnectionNetworkAnalyzer
{
	/// <summary>
	/// A partition of the directory; identity is the ObjectId alone.
	/// </summary>
	public class Partition : IEquatable<Partition>
	{
		public int ObjectVersion;
		public string ObjectId;
		public string Name;
		public string LocationObjectId;

		public Partition(string pObjectId, string pName, string pLocationObjectId, int pObjectVersion)
		{
			ObjectId = pObjectId;
			Name = pName;
			ObjectVersion = pObjectVersion;
			LocationObjectId = pLocationObjectId;
		}

		public bool Equals(Partition other)
		{
			// An out-of-date copy still matches, since name, location and version are ignored.
			return other != null && ObjectId == other.ObjectId;
		}

		public override int GetHashCode()
		{
			return ObjectId.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("Partition: {0} [{1}]", Name, ObjectId);
		}
	}
}
