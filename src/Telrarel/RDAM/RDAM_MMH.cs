/*
 * Keeps the measurement index of a multi-measurement file as one fixed-size block. The block holds
 * a 4-byte slot count, a 4-byte entry count, then one 8-byte file position per slot, all in
 * BitConverter's machine byte order. Entries are appended in memory with Add, given positions with
 * UpdatePos, and serialized by Write, which pads unused slots with -1. Read parses a stored block
 * and first resizes it when the file's slot count differs. The slot count is static, so all
 * instances share the value set by the last constructor or Read.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Telrarel.RDAM
{
    /// <summary>
    /// One index entry. It holds either an in-memory header whose position is not yet known, or a
    /// position read from the file with no header; -1 marks an unknown position.
    /// </summary>
    internal class MMH_Ent
    {
        internal RDAM_MesHeader Header { get; set; }
        internal Int64 Fpos { get; set; }

        internal MMH_Ent(RDAM_MesHeader hdr)
        {
            Header = hdr;
            Fpos = -1;
        }

        internal MMH_Ent(Int64 fpos)
        {
            Header = null;
            Fpos = fpos;
        }

        internal MMH_Ent()
        {
            Header = null;
            Fpos = -1;
        }
    }

    internal class RDAM_MMH : RDAMfileDataBlock
    {
        internal const int DefaultMaxCount = 1000;

        /// <summary>
        /// Static: each new block sets it to its own slot count, and Read to the count of the file
        /// read.
        /// </summary>
        internal static int MaxCount = DefaultMaxCount;
        public int Count { get { return headersList.Count; } }
        /// <summary>
        /// Taken from the static MaxCount when the instance is created; change_len_MMH sets it, len
        /// and actualLen to the same value afterwards.
        /// </summary>
        int len_MMH = (8 + (MaxCount * 8));

        List<MMH_Ent> headersList = new List<MMH_Ent>();

        private void change_len_MMH()
        {
            // For example, MaxCount 2000 gives 8 + 2000 * 8 = 16008 bytes.
            actualLen = len = len_MMH = 8 + MaxCount * 8;
        }

        /// <summary>
        /// Counts at or below 1000 fall back to 1000 slots, so the block is never smaller than 8008
        /// bytes; a larger count also changes the shared MaxCount for later blocks.
        /// </summary>
        internal RDAM_MMH(int maxCnt, RDAMfileDataAccess facc, RDAMfileDataBlock prev)
            : base(maxCnt> DefaultMaxCount? (8+ (maxCnt* 8)) : 8008, facc, prev)
        {
            if (maxCnt > DefaultMaxCount)
            {
                MaxCount = maxCnt;
                change_len_MMH();
            }
            else
                MaxCount = DefaultMaxCount;
            // The buffer is allocated only after len has its final value.
            img = new Byte[len];

            fpos_MMH = fpos;
        }

        internal RDAM_MMH(RDAMfileDataAccess facc, RDAMfileDataBlock prev)
            : this(DefaultMaxCount, facc, prev)
        {
        }

        internal void Add(RDAM_MesHeader mesInfo)
        {
            headersList.Add(new MMH_Ent(mesInfo));
        }

        internal void Add()
        {
            headersList.Add(new MMH_Ent());
        }

        internal void UpdatePos(Int64 fpos, int nMes)
        {
            headersList[nMes].Fpos = fpos;
        }

        internal void UpdatePos(Int64 fpos)
        {
            // Targets the entry added last; with no entries the index is -1 and the list throws.
            UpdatePos(fpos, (headersList.Count - 1));
        }

        internal Int64 Fpos(int n)
        {
            return headersList[n].Fpos;
        }

        internal RDAM_MesHeader MesHeader(int n)
        {
            return headersList[n].Header;
        }

        public override void Write()
        {
            long currentPosition = facc.Position;

            if (RDAMfileDataAccess.DEBUG)
            {
                Console.WriteLine(">>> Writing MMH, CurrPos={0}, WritePos={1}",
                    currentPosition, fpos);
                Console.WriteLine("Number of Measurement is {0}", Count);
            }

            // At most MaxCount entries, one a slot, as Read accepts.
            if (Count > MaxCount)
            {
                throw new NotSupportedException("Multi Measurement count exceeds the limit:" +
                    String.Format(" CurrentCount={0} Limit={1}", Count, MaxCount));
            }

            LocateStart();

            // Trace with 3 entries and 1000 slots: bytes 0-3 hold 1000, bytes 4-7 hold 3, bytes
            // 8-31 hold the three positions, and the other 997 slots fill bytes 32-8007 with -1.
            Byte[] imgU = BitConverter.GetBytes(MaxCount);
            int j, i = 0;
            for (j = 0; j < imgU.Length; j++, i++)
            {
                img[i] = imgU[j];
            }

            imgU = BitConverter.GetBytes(Count);
            for (j = 0; j < imgU.Length; j++, i++)
            {
                img[i] = imgU[j];
            }

            for (j = 0; j < Count; j++)
            {
                imgU = BitConverter.GetBytes(headersList[j].Fpos);

                for (int k = 0; k < imgU.Length; k++, i++)
                {
                    img[i] = imgU[k];
                }
            }
            imgU = BitConverter.GetBytes((Int64)(-1));
            for (; j < MaxCount; j++)
            {
                for (int k = 0; k < imgU.Length; k++, i++)
                {
                    img[i] = imgU[k];
                }
            }
            base.Write();

            // Returns the stream to the caller's position, since LocateStart moved it to the
            // block.
            if (currentPosition != fpos)
            {
                facc.Seek(currentPosition, System.IO.SeekOrigin.Begin);
            }
        }

        internal override void Read()
        {
            // Read appends to the list, so a second call would duplicate entries.
            if (Count > 0) throw new Exception("RDAM_MMH already has data when Reader called");

            // This first read uses the current length only to learn the stored slot count.
            base.Read();//same as fixed data block
            
            int cnt = BitConverter.ToInt32(img, 0);

            // MaxCount should not be negative and the block length must fit in an int
            if (cnt < 0 || cnt > (int.MaxValue - 8) / 8)
                throw new Exception(String.Format("Invalid MMH MaxCount value {0}", cnt));

            // When the file's slot count differs, the buffer is resized and the whole block is
            // read again; a stored 2000, for example, means 16008 bytes. The bound checked above,
            // (int.MaxValue - 8) / 8, keeps 8 + cnt * 8 within an int.
            if(cnt != MaxCount)
            {
                MaxCount = cnt;
                change_len_MMH();
                img = new Byte[len];

                base.Read();
                cnt = BitConverter.ToInt32(img, 0);
            }
            // read number of MMH
           
            int j = 4;
            // The entry count sits at offset 4 and must lie between 0 and MaxCount.
            cnt = BitConverter.ToInt32(img, j);
            j += 4;

            // number of entries cannot exceed the slots in the block
            if (cnt < 0 || cnt > MaxCount)
                throw new Exception(String.Format("Invalid MMH count value {0}", cnt));

            for (int i = 0; i < cnt; i++)
            {
                Int64 fpos = BitConverter.ToInt64(img, j);
                j += 8;

                // Fpos should not be negative
                if (fpos < 0)
                    throw new Exception(String.Format("Invalid MMH Fpos value {0} at {1}", fpos, i));

                // Entries read from a file carry only positions; Header stays null, so MesHeader
                // returns null for them.
                headersList.Add(new MMH_Ent(fpos));
            }
        }
    }
}
