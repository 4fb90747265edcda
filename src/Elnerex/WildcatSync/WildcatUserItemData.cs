/*
 * Extends the REST client's user type with role and account id strings, each a data member stored
 * in a private field, so a data contract serializer reads and writes them.
 */
using System.Runtime.Serialization;
using Elnerex.Wildcat.RestClient;

namespace Elnerex.WildcatSync
{
    [DataContract]
    internal class WildcatUserItemData : WildcatUser
    {
        #region Private Data
        private string m_role;
        private string m_accountId;
        #endregion Private Data

        #region Public Data

        [DataMember]
        public string Role
        {
            get { return m_role; }
            set { m_role = value; }
        }

        [DataMember]
        public string AccountId
        {
            get { return m_accountId; }
            set { m_accountId = value; }
        }

        #endregion Public Data

    }
}
