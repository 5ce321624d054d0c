using System;
using System.IO;

namespace Telrarel.RDAM
{
    /// <summary>
    /// Base of every block of the file. A block sits at fpos; fixed blocks hold an image of len
    /// bytes, variable ones (len 0) learn their actualLen when written or read. The positions of
    /// the current file's blocks are also kept in the statics below.
    /// </summary>
    public abstract class RDAMfileDataBlock
    {
        internal static long fpos_FLS = -1, fpos_RDS = -1, fpos_VLS = -1, fpos_PDS = -1,
                             fpos_MMH = -1, fpos_XAL = -1, fpos_XENC = -1, fpos_XAS = -1;

        internal static void ClearFPOS()
        {
            fpos_FLS = fpos_RDS = fpos_VLS = fpos_PDS = fpos_MMH = fpos_XAL = fpos_XENC = fpos_XAS = -1;
        }

        internal int len;
        internal long actualLen;
        internal byte[] img;
        internal long fpos;
        internal RDAMfileDataAccess facc;
        internal RDAMfileDataBlock next;
        internal RDAMfileDataBlock prev;

        public long Fpos { get { return fpos; } set { fpos = value; } }
        internal RDAMfileDataBlock Prev { set { prev = value; } }

        /// <summary>
        /// The block starts where prev ends, or is not yet placed (-1) when prev is not.
        /// </summary>
        internal RDAMfileDataBlock(int len, RDAMfileDataAccess facc, RDAMfileDataBlock prev)
            : this(len, prev.fpos < 0 ? -1 : prev.fpos + prev.actualLen, facc, prev)
        {
        }

        internal RDAMfileDataBlock(int len, long fpos, RDAMfileDataAccess facc)
        {
            this.len = len;
            this.actualLen = len;
            this.fpos = fpos;
            this.facc = facc;
        }

        internal RDAMfileDataBlock(int len, long fpos, RDAMfileDataAccess facc, RDAMfileDataBlock prev)
            : this(len, fpos, facc)
        {
            this.prev = prev;
            prev.next = this;
        }

        /// <summary>
        /// Seeks to the block start, ready for a fresh variable-length read.
        /// </summary>
        internal void LocateStart()
        {
            facc.Seek(fpos, SeekOrigin.Begin);
            facc.ResetRead();
        }

        public virtual void Write()
        {
            LocateStart();
            facc.Write(img, 0, len);
            actualLen = len;
        }

        internal virtual void Read()
        {
            LocateStart();
            int got = 0, n;
            while (got < len && (n = facc.Read(img, got, len - got)) > 0) got += n;
            if (got < len)
                throw new EndOfStreamException(string.Format("{0} at {1} needs {2} bytes", GetType().Name, fpos, len));
            facc.ResetRead();
        }

        internal virtual void UpdateFposByCurrent()
        {
            fpos = facc.Position;
        }

        public virtual object GetInternalData(string key)
        {
            switch (key)
            {
                case "fpos": return fpos;
                case "len": return len;
                case "actualLen": return actualLen;
                default: return null;
            }
        }

        internal virtual void Dump()
        {
            Console.WriteLine("--- {0}: fpos={1} len={2} actualLen={3}", GetType().Name, fpos, len, actualLen);
        }
    }
}
