/*
 * Adds a file id string to the REST client's file version type, marked as a data member so
 * serialized version records carry it.
 */
using System.Runtime.Serialization;
using Elnerex.Wildcat.RestClient;

namespace Elnerex.WildcatSync
{
    [DataContract]
    internal class WildcatFileVersionItemData : WildcatFileVersion
    {
        #region Private Data
        private string m_fileId;
        #endregion Private Data

        #region Public Data

        [DataMember]
        public string FileId
        {
            get { return m_fileId; }
            set { m_fileId = value; }
        }
        #endregion Public Data
    }
}
