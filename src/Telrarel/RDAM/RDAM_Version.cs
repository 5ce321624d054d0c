/*
 * Maps the version strings stored in RDAM files to compatibility levels, and those levels to file
 * types, through one static table and two switches. One direction goes from a string to a compat
 * with GetCompat(string), then to a type with GetFileType. The other goes from a type to its
 * latest compat with GetCompat(RDAM_FILE_TYPE), then to a string with GetLatestVersion. Unknown
 * strings and unsupported values throw NotSupportedException, except in GetLatestVersion, which
 * returns an empty string.
 */
using System;

namespace Telrarel.RDAM
{
    public struct RDAM_VERSION_ELEM
    {
        public string Version;
        public RDAM_FILE_COMPAT Compat;
        public RDAM_VERSION_ELEM(string ver, RDAM_FILE_COMPAT cmpt) { Version = ver; Compat = cmpt; }
    }

    public class RDAM_Version
    {
        /// <summary>
        /// Order matters: GetLatestVersion returns the first entry with a matching compat, so a
        /// newer string for an existing compat would have to be listed ahead of the older one.
        /// </summary>
        private static RDAM_VERSION_ELEM[] versionList = {
                                    new RDAM_VERSION_ELEM("RDAM v001.01", RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_RP_V1 ),
                                    new RDAM_VERSION_ELEM("RDAM v001.00", RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_OBS ),
                                    new RDAM_VERSION_ELEM("RDAMm v001.00",RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_MR_V1 ),
                                    new RDAM_VERSION_ELEM("RDAMx v001.00",RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_XA_V1 ),
                                    new RDAM_VERSION_ELEM("RDAMa v001.00",RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_AL_V1 ),
                                  };

        /// <summary>
        /// Uses exact, case-sensitive string equality. "RDAM v001.00" yields OBS, which GetFileType
        /// then rejects.
        /// </summary>
        public static RDAM_FILE_COMPAT GetCompat(string version)
        {
            for (int i = 0; i < versionList.Length; i++)
            {
                if (versionList[i].Version == version) return versionList[i].Compat;
            }
            throw new NotSupportedException("Unknown or unsupported version: " + version);
        }

        //Get latest compat. of the type
        public static RDAM_FILE_COMPAT GetCompat(RDAM_FILE_TYPE type)
        {
            switch (type)
            {
                case RDAM_FILE_TYPE.RDAM_FILE_RAWPROC: return RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_RP_V1;
                case RDAM_FILE_TYPE.RDAM_FILE_ALIGN: return RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_AL_V1;
                case RDAM_FILE_TYPE.RDAM_FILE_MULTI_RAW: return RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_MR_V1;
                case RDAM_FILE_TYPE.RDAM_FILE_XMLANNOT: return RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_XA_V1;
                case RDAM_FILE_TYPE.RDAM_FILE_UNDEF: return RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_UNK;
                default: throw new NotSupportedException("Unsupported RDAM_FILE_TYPE: " + type.ToString());
            }
        }

        /// <summary>
        /// UNK has no table entry, so it yields an empty string.
        /// </summary>
        public static string GetLatestVersion(RDAM_FILE_COMPAT compat)
        {
            for (int i = 0; i < versionList.Length; i++)
            {
                if (versionList[i].Compat == compat) return versionList[i].Version;
            }
            return "";
        }

        /// <summary>
        /// Any string that GetCompat does not know throws before a type is looked up.
        /// </summary>
        public static RDAM_FILE_TYPE GetFileType(string version)
        {
            RDAM_FILE_COMPAT compat = GetCompat(version);
            return GetFileType(compat );
        }

        /// <summary>
        /// This is the inverse of GetCompat(RDAM_FILE_TYPE) for every compat except OBS, which
        /// throws instead of mapping to a type.
        /// </summary>
        public static RDAM_FILE_TYPE GetFileType(RDAM_FILE_COMPAT compat)
        {
            switch (compat)
            {
                case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_RP_V1: return RDAM_FILE_TYPE.RDAM_FILE_RAWPROC;
                case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_AL_V1: return RDAM_FILE_TYPE.RDAM_FILE_ALIGN;
                case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_MR_V1: return RDAM_FILE_TYPE.RDAM_FILE_MULTI_RAW;
                case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_XA_V1: return RDAM_FILE_TYPE.RDAM_FILE_XMLANNOT;
                case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_OBS: throw new NotSupportedException("Obsolete RDAM_FILE_COMPAT");
                case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_UNK: return RDAM_FILE_TYPE.RDAM_FILE_UNDEF;
                default: throw new NotSupportedException("Unsupported RDAM_FILE_COMPAT: " + compat.ToString());
            }

        }
    }
}
