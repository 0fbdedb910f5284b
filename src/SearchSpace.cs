/*
 * A search space record compared and hashed by ObjectId alone; name, location and ObjectVersion
 * play no part in equality, so two copies with different versions still match.
 */
using System;

namespace ConnectionNetworkAnalyzer
{
	/// <summary>
	/// A search space of the directory; identity is the ObjectId alone.
	/// </summary>
	public class SearchSpace : IEquatable<SearchSpace>
	{
		public int ObjectVersion;
		public string ObjectId;
		public string Name;
		public string LocationObjectId;

		public SearchSpace(string pObjectId, string pName, string pLocationObjectId, int pObjectVersion)
		{
			ObjectId = pObjectId;
			Name = pName;
			ObjectVersion = pObjectVersion;
			LocationObjectId = pLocationObjectId;
		}

		public bool Equals(SearchSpace other)
		{
			return other != null && ObjectId == other.ObjectId;
		}

		public override int GetHashCode()
		{
			return ObjectId.GetHashCode();
		}

		public override string ToString()
		{
			// The id ends the text in brackets, as it does in the other directory records.
			return string.Format("Search space: {0} [{1}]", Name, ObjectId);
		}
	}
}
