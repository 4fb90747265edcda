/*
 * Extends WildcatFile with a last-accessed time that DataContract serialization writes and reads
 * as a data member.
 */
using System;
using System.Runtime.Serialization;
using Elnerex.Wildcat.RestClient.Wildcat;
using Elnerex.Wildcat.RestClient;

[DataContract]
class WildcatFileItemData : WildcatFile
{
    /// <summary>
    /// Holds DateTime.MinValue, the default for the type, until the setter is called.
    /// </summary>
    private DateTime m_lastAccessedDate;

    /// <summary>
    /// Last access time of the file.
    /// </summary>
    [DataMember]
    public DateTime LastAccessedDate
    {
        get
        {
            return m_lastAccessedDate;
        }
        set
        {
            m_lastAccessedDate = value;
        }
    }
}
