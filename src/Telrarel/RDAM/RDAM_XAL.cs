using System;
using System.Text;

namespace Telrarel.RDAM
{
    //Transparent Annotation list to retrieve annotation information
    //* XENC (fpos) * XAS (fpos)
    //it does NOT include XENC data to write, but include just an offset fpos_XENC
    //so that xrdam can read XENC at whenever it needs
    internal class RDAM_XAL : RDAMfileDataBlock
    {
        protected const int len_fposImg = 8;

        /// <summary>
        /// The block holds two 8-byte file positions, XENC first and XAS second, so it is 16 bytes
        /// long.
        /// </summary>
        protected const int len_XAL = RDAM_XAL.len_fposImg * 2;

        private long prev_XENC = -1;
        private long prev_XAS = -1;

        internal RDAM_XAL(RDAMfileDataAccess facc, RDAMfileDataBlock prev)
            : base(RDAM_XAL.len_XAL, facc, prev)
        {
            img = new Byte[len];

            fpos_XAL = fpos;
        }

        public override void Write()
        {
            // Skips the write when neither position changed since the last Write or Read, so
            // repeated calls cost no I/O.
            if (fpos_XENC == prev_XENC && fpos_XAS == prev_XAS) return;

            // Saved so the caller's stream position survives writing this block at its own
            // location.
            long currPos = facc.Position;

            if (RDAMfileDataAccess.DEBUG)
            {
                Console.WriteLine(">>> Writing XAL, CurrPos={0}", currPos);
                Dump();
            }

            // BitConverter uses machine byte order, and Read decodes with the same class, so both
            // sides must stay on BitConverter.
            Byte[] imgU = BitConverter.GetBytes(fpos_XENC);

            int j, i = 0;
            for (j = 0; j < imgU.Length; j++, i++)
            {
                img[i] = imgU[j];
            }

            imgU = BitConverter.GetBytes(fpos_XAS);
            for (j = 0; j < imgU.Length; j++, i++)
            {
                img[i] = imgU[j];
            }

            base.Write();
            // Noted only once written, so a failed write is tried again by the next call.
            prev_XENC = fpos_XENC;
            prev_XAS = fpos_XAS;

            //restore position
            facc.Seek(currPos, System.IO.SeekOrigin.Begin);
        }

        //in general it reads fpos of XENC and then XAS
        internal override void Read()
        {
            base.Read();
            // Setting prev_* here keeps a Write right after Read from rewriting unchanged
            // positions.
            prev_XENC = fpos_XENC = BitConverter.ToInt64(img, 0);
            prev_XAS = fpos_XAS = BitConverter.ToInt64(img, RDAM_XAL.len_fposImg);
        }

        //this is used when reading annotation data
        //it updates the positions of XENC and XAS
        internal void ReadUpdate(RDAM_XENC xenc, RDAM_XAS xas)
        {
            //XAL read
            Read();

            if (RDAMfileDataAccess.DEBUG)
                Console.WriteLine("XAL ReadUpdate: xenc.fpos={0} xas.fpos={1}",
                    fpos_XENC, fpos_XAS);

            // The annotation blocks get their positions from this table before anything is read
            // from them.
            xenc.Fpos = fpos_XENC;
            xas.Fpos = fpos_XAS;
        }

        public override object GetInternalData(string key)
        {
            switch (key)
            {
                case "fpos_XAL": return fpos_XAL;
                case "fpos_XENC": return fpos_XENC;
                case "fpos_XAS": return fpos_XAS;
                default: return base.GetInternalData(key);
            }
        }

        internal override void Dump()
        {
            base.Dump();
            Console.WriteLine(" fpos_XAL={0}", fpos_XAL);
            Console.WriteLine(" fpos_XENC={0}", fpos_XENC);
            Console.WriteLine(" fpos_XAS={0}", fpos_XAS);
        }
    }
}
