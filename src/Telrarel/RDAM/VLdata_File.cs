using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Telrarel.RDAM
{
    // Variable Length Data file
    public class VLdata_File : FileStream, IDisposable
    {
        private string fileName = "";
        private FileAccess fileAccess;
        private FileShare fileShare;

        /// <summary>
        /// Length of the next record: -1 means not yet read (read it from the stream), 0 means the
        /// end-of-section marker was met, and any other value is the prefetched length.
        /// </summary>
        private long nextLen = -1;

        public long NextLen { get { return nextLen; } }

        /// <summary>
        /// Only an existing file opened read-only gets Read access. Sharing is FileShare.None
        /// unless isReadOnly, so writers lock out other openers.
        /// </summary>
        public VLdata_File(string file, FileMode fmode, bool isReadOnly)
            : base((file), fmode, (fmode == FileMode.Open && isReadOnly) ? FileAccess.Read : FileAccess.ReadWrite, (isReadOnly) ? FileShare.Read : FileShare.None)
        {
            fileName = file;
            fileAccess = (fmode == FileMode.Open && isReadOnly) ? FileAccess.Read : FileAccess.ReadWrite;
            fileShare = (isReadOnly) ? FileShare.Read : FileShare.None;
        }

        public VLdata_File(string file, FileMode fmode)
            : this(file, fmode, false)
        {
        }
        public VLdata_File(string file)
            : this(file, FileMode.Open)
        {
        }
        /// <summary>
        /// Builds a second stream on the same OS handle, copying the cached next length and
        /// position so reading can continue from the same point.
        /// </summary>
        public VLdata_File(VLdata_File vlf)
            : base(vlf.SafeFileHandle, vlf.fileAccess)
        {
            fileName = vlf.fileName;
            fileAccess = vlf.fileAccess;
            fileShare = vlf.fileShare;
            nextLen = vlf.nextLen;

            Seek(vlf.Position, SeekOrigin.Begin);
        }

        /// <summary>
        /// Image is written as is, so it must already hold its own 4-byte length prefix that Read
        /// expects.
        /// </summary>
        public void Write(VL_Data vd)
        {
            this.Write(vd.Image, 0, vd.Image.Length);
        }

        // using size=0 for VLimage, as end-of-section
        public void WriteEOS()
        {
            // Writes a 4-byte length of 0, which Read treats as end of section.
            byte[] b = BitConverter.GetBytes((UInt32)0);
            this.Write(b, 0, b.Length);
        }

        public VL_Data Read()
        {
            if (nextLen == 0) // EOS (End Of Section)
                return null;

            // first need read the image length
            byte[] b;
            if (nextLen == -1) // need to read
            {
                b = new byte[4];
                base.Read(b, 0, b.Length);
                nextLen = BitConverter.ToUInt32(b, 0);
                if (nextLen == 0) // EOS, or nothing left to read
                    return null;
            }

            // now read the bytes
            if (this.Position + nextLen > this.Length) // we do not allow read exceeding file size
                throw new System.IO.FileLoadException(string.Format("Read size {0} exceeds the file size {1}", nextLen, this.Length), this.Name);
            VL_Data vd;
            // When at least 4 bytes remain after this record, the following length prefix is read
            // in the same call. For nextLen 10 that is 18 bytes: the previous prefix, the data,
            // and the next prefix.
            if (this.Position + nextLen + 4 < this.Length) // next read length remains
            {
                b = new byte[nextLen + 8]; // more reading to know the next length
                // Steps back over the prefix already consumed so that the buffer layout (data at
                // offset 4) is the same in both branches.
                base.Seek(-4, SeekOrigin.Current);
                base.Read(b, 0, b.Length);
                vd = new VL_Data(b, 4, (int)(nextLen));
                nextLen = BitConverter.ToUInt32(b, b.Length - 4); // for next
                return vd;
            }
            else // there is no next length, i.e. reaches the end of record
            {
                // Near the end of the file nothing follows to prefetch, so reading is assumed
                // finished and the next call returns null.
                b = new byte[nextLen + 4]; // read the last 4-bytes also
                base.Seek(-4, SeekOrigin.Current);
                base.Read(b, 0, b.Length);
                vd = new VL_Data(b, 4, (int)(nextLen));
                nextLen = 0;
                return vd;
            }
        }
        /// <summary>
        /// This must be called after every external Seek, otherwise the cached length from the old
        /// position is used.
        /// </summary>
        public void ResetRead()
        {
            nextLen = -1;
        }

        public IEnumerable<VL_Data> ReadLoop()
        {
            VL_Data vd;
            while ((vd = Read()) != null)
                yield return vd;
            yield break;
        }
    }
}
