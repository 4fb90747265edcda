/*
 * Extends WildcatFolder with a serialized flag that records whether the folder's file list has
 * been retrieved.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Elnerex.Wildcat.RestClient.Wildcat;
using Elnerex.Wildcat.RestClient;

[DataContract]
class WildcatFolderItemData : WildcatFolder
{
    /// <summary>
    /// False by default, so a new folder counts as not yet retrieved until the setter is called.
    /// </summary>
    private Boolean m_isFileListRetrieved;

    /// <summary>
    /// Returns true if retrieved, false otherwise.
    /// </summary>
    [DataMember]
    public Boolean FileListRetrieved
    {
        // U1 marshals the bool as a single byte for native callers, and the setter's parameter
        // uses the same form.
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return m_isFileListRetrieved;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            m_isFileListRetrieved = value;
        }
    }
}
