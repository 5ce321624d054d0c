using System;
using System.Text;

namespace Telrarel.RDAM
{
    /// <summary>
    /// The file-type/version block at the head of the file and of an XENC enclosure: the version
    /// string of RDAM_Version in ASCII, zero-padded to 16 bytes.
    /// </summary>
    internal class RDAM_FTV : RDAMfileDataBlock
    {
        private const int len_FTV = 16;
        private string version = "";
        private RDAM_FILE_COMPAT compat = RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_UNK;

        internal RDAM_FTV(RDAMfileDataAccess facc, RDAM_FILE_COMPAT compat)
            : this(0, facc, compat)
        {
        }

        internal RDAM_FTV(long fpos, RDAMfileDataAccess facc, RDAM_FILE_COMPAT compat)
            : base(len_FTV, fpos, facc)
        {
            img = new byte[len];
            RDAMcompat = compat;
        }

        public string RDAMversion
        {
            get { return version; }
            set { version = value; compat = RDAM_Version.GetCompat(value); }
        }

        public RDAM_FILE_COMPAT RDAMcompat
        {
            get { return compat; }
            set { compat = value; version = RDAM_Version.GetLatestVersion(value); }
        }

        public override void Write()
        {
            Array.Clear(img, 0, len);
            Encoding.ASCII.GetBytes(version, 0, version.Length, img, 0);
            base.Write();
        }

        internal override void Read()
        {
            base.Read();
            RDAMversion = Encoding.ASCII.GetString(img).TrimEnd('\0');
        }

        public override object GetInternalData(string key)
        {
            switch (key)
            {
                case "RDAMversion": return version;
                case "RDAMcompat": return compat;
                default: return base.GetInternalData(key);
            }
        }

        internal override void Dump()
        {
            base.Dump();
            Console.WriteLine(" version={0} compat={1}", version, compat);
        }
    }
}
