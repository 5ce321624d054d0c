/*
 * Defines a file-format code, a fixed-layout peak record and a one-byte data-type tag. All three
 * are plain values with no behaviour. Their numeric values and field layout are what matter, so
 * they should be changed with care.
 */
using System.Runtime.InteropServices;

namespace Telrarel.RDAM {
    /// <summary>
    /// The values are explicit and not contiguous: 1–4 and 11–20 form two blocks. Renumbering a
    /// member changes the integer every stored or exchanged value maps to.
    /// </summary>
    public enum RawFileType {
        Undef = 0,
        MzXml = 1,
        MzML = 2,
        MzData = 3,
        netCDF = 4,
        ThermoRaw = 11,
        WatersRaw = 12,
        AbWiff = 13,
        AgilentD = 14,
        ShimadzuLCD = 15,
        ShimadzuMALDI = 16,
        ShimadzuLCMS = 17,
        ShimadzuGCMS = 18,
        BrukerD = 19,
        SlsNc = 20,
        TestConversionServer = 88,
        Any = 90,
        Unsupported = 98,
        Unknown = 99,
        None = 100
    }

    /// <summary>
    /// Sequential layout with Pack = 1 keeps the fields in declared order with no padding. That
    /// makes the record 6 × 4 = 24 bytes; reordering or adding a field changes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SIGNPOST_PEAK {
        public int ScanNum;
        public float RT;
        public float Mz;
        public float SigInt;
        public int SpotId;
        public float IntegVol;
    };

    /// <summary>
    /// Members without explicit values count up from zero, so VK_DATA_DECIMAL is 19. Inserting a
    /// member shifts every later value, while VK_DATA_UNKNOWN stays at 0x63.
    /// </summary>
    public enum VK_DATA_TYPE : byte {
        VK_DATA_NOT_SPECIFY,
        VK_DATA_STR_ASC,        // C style string using ASCII-code
        VK_DATA_STR_SJ,         // Shift-JIS coded string
        VK_DATA_STR_UT8,        // UTF8 string
        VK_DATA_BOOL,
        VK_DATA_CHAR,
        VK_DATA_SHORT,
        VK_DATA_USHORT,
        VK_DATA_INT,
        VK_DATA_UINT,
        VK_DATA_LONG,
        VK_DATA_ULONG,
        VK_DATA_FLOAT,
        VK_DATA_DOUBLE,
        VK_DATA_TIMESPAN,
        VK_DATA_DATETIME,
        VK_DATA_BYTE,
        VK_DATA_ARRAY,
        VK_DATA_VLDATA,
        VK_DATA_DECIMAL,
        VK_DATA_UNKNOWN = 0x63
    }
}
