using System;
using System.IO;
using System.Text;

namespace Telrarel.RDAM
{
    /// <summary>
    /// The header section of a measurement: one record of the header's text fields followed by
    /// the raw-data summary. RDS starts where it ends.
    /// </summary>
    public class RDAM_FHS : RDAMfileDataBlock
    {
        internal RDAM_FHS(RDAMfileDataAccess facc, RDAMfileDataBlock prev)
            : base(0, facc, prev)
        {
        }

        private static VL_Data toVLImage(RDAM_MesHeader hdr)
        {
            VL_Data smry = hdr.SmryMS.ToVLImage();
            string[] fields = hdr.Fields;
            uint size = (uint)smry.Image.Length;
            foreach (string f in fields) size += (uint)VL_Data.EstimateImageSize(f ?? "");
            VL_Data vd = new VL_Data(size);
            foreach (string f in fields) vd.PackData(f ?? "");
            vd.PackData(smry);
            return vd;
        }

        internal void Write(RDAM_Measurement mes)
        {
            LocateStart();
            facc.Write(toVLImage(mes.Header));
            actualLen = facc.Position - fpos;
            if (next != null) next.UpdateFposByCurrent();
        }

        internal void Read(RDAM_Measurement mes)
        {
            LocateStart();
            VL_Data vd = facc.Read();
            actualLen = vd.DatLen + 4;
            vd.UnpackData();
            string[] fields = mes.Header.Fields;
            for (int i = 0; i < fields.Length; i++) vd.UnpackData(out fields[i]);
            mes.Header.Fields = fields;
            VL_Data smry;
            vd.UnpackData(out smry);
            mes.Header.SmryMS = new RDAM_DATA_RANGE(smry);
        }

        /// <summary>
        /// Once the raw data is written, summarises its spectra into the header and rewrites the
        /// header in place; the stream position is kept.
        /// </summary>
        internal void Update_FixedHeader(RDAM_Measurement mes)
        {
            long curPos = facc.Position;
            RDAM_DATA_RANGE smry = new RDAM_DATA_RANGE();
            foreach (VLS_Ent ve in facc.VLS.GetLoop())
            {
                if (ve.ScanNum > 0) smry.Add(facc.RDS.ReadSpec(ve.FPos));
            }
            mes.Header.SmryMS = smry;
            VL_Data vd = toVLImage(mes.Header);
            if (vd.Image.Length != actualLen)
                throw new InvalidOperationException("Measurement header changed its size after it was written");
            LocateStart();
            facc.Write(vd);
            facc.Seek(curPos, SeekOrigin.Begin);
            facc.ResetRead();
        }

        internal override void Read()
        {
            throw new Exception("default Read method cannot be applicable for FHS");
        }

        public override void Write()
        {
            throw new Exception("default Write method cannot be applicable for FHS");
        }
    }
}
