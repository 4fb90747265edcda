/*
 * Extends the REST client's user ACL type with a Wildcat id and a group name, both exposed as data
 * members so a data contract serializer includes them.
 */
using Elnerex.Wildcat.RestClient;
using System.Runtime.Serialization;

namespace Elnerex.WildcatSync
{
    [DataContract]
    internal class WildcatAclItemData : WildcatUserAcl
    {
        #region Private Data
        private string m_wildcatId;
        private string m_groupName;
        #endregion Private Data

        #region Public Data

        /// <summary>
        /// Under [DataContract], only members marked [DataMember] are serialized; these accessors
        /// simply pass through to the backing fields.
        /// </summary>
        [DataMember]
        public string WildcatId
        {
            get { return m_wildcatId; }
            set { m_wildcatId = value; }
        }

        [DataMember]
        public string GroupName
        {
            get { return m_groupName; }
            set { m_groupName = value; }
        }

        #endregion Public Data
    }
}
