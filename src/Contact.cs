/*
 * Holds a contact's directory fields as public fields set once by the constructor. Equality and
 * hashing use only ObjectId, so contacts with the same ObjectId count as one item in sets and
 * dictionary keys, whatever their other fields.
 */
using System;

namespace ConnectionNetworkAnalyzer
{
    /// <summary>
    /// A modified contact class which intentionally doesn't use lazy loading for properties.
    /// </summary>
    public class Contact : IEquatable<Contact>
    {
        public int ObjectVersion;
        public string ObjectId;
        public string DisplayName;
        public string DtmfAccessId;
        public string LocationObjectId;

        /// <summary>
        /// ObjectVersion stays -1 when the caller passes no version.
        /// </summary>
        public Contact(string pObjectId, string pDisplayName, string pDtmfAccessId, string pLocationObjectId, int pObjectVersion = -1)
        {
            ObjectId = pObjectId;
            DisplayName = pDisplayName;
            DtmfAccessId = pDtmfAccessId;
            ObjectVersion = pObjectVersion;
            LocationObjectId = pLocationObjectId;
        }
		
        public bool Equals(Contact other)
        {
            // A null other gives false; name, extension, location and version are ignored.
            return other != null && ObjectId == other.ObjectId;
        }
		
        public override int GetHashCode()
        {
            return ObjectId.GetHashCode();
        }
		
        public override string ToString()
        {
            // The DTMF access ID is shown after an "x", like an extension.
            return string.Format("Contact: {0} x{1} [{2}]", DisplayName, DtmfAccessId, ObjectId);
        }
    }
}
