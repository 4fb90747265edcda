// Stand-in for the maker's IO libraries: the REST synchronization context, the grid file format
// detection and the conversion options.
using System;
using System.IO;
using System.Threading;

namespace Elnerex.IO.Utilities
{
    /// <summary>
    /// The synchronization context that the REST dialogs run under.
    /// </summary>
    public class RestSyncronizationContext : SynchronizationContext
    {
        public static void SetSynchronizationContext()
        {
            if (!(Current is RestSyncronizationContext))
            {
                SynchronizationContext.SetSynchronizationContext(new RestSyncronizationContext());
            }
        }
    }
}

namespace Elnerex.IO.Utilities.Converters
{
    public interface IConversionOptions
    {
    }

    public class RTFConversionOptions : IConversionOptions
    {
        public bool RemoveFields { get; set; }
    }

    public enum ConversionFormat
    {
    }
}

namespace Elnerex.IO.Grid
{
    public enum ReadFormat
    {
        Excel = 0,
        Csv = 1
    }

    public enum GridValueType
    {
    }

    public static class ReadFactory
    {
        /// <summary>
        /// Csv or Excel by the file's extension, else by its first bytes (a zip or an OLE compound
        /// file is a spreadsheet); null for anything else.
        /// </summary>
        public static ReadFormat? GetFormat(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".csv":
                    return ReadFormat.Csv;
                case ".xls":
                case ".xlsx":
                case ".xlsm":
                    return ReadFormat.Excel;
            }
            byte[] header = new byte[4];
            using (FileStream stream = File.OpenRead(path))
            {
                if (stream.Read(header, 0, 4) == 4)
                {
                    uint magic = BitConverter.ToUInt32(header, 0);
                    if (magic == 0x04034B50u || magic == 0xE011CFD0u)
                    {
                        return ReadFormat.Excel;
                    }
                }
            }
            return null;
        }
    }
}
