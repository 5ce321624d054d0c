using System;
using System.IO;

namespace Telrarel.RDAM
{
    /// <summary>
    /// Reaches the measurements of a file: the blocks FLS, FHS, RDS, VLS and PDS of the current
    /// measurement, reading one (Get) or appending a new one (AppendStart, WriteMMH). A single
    /// file has one measurement, whose blocks are the file's own.
    /// </summary>
    public class RDAM_MeasurementAccess
    {
        internal RDAMfileDataAccess rdam;
        internal RDAM_FLS FLS;
        internal RDAM_FHS FHS;
        internal RDAM_RDS RDS;
        internal RDAM_VLS VLS;
        internal RDAM_PDS PDS;

        /// <summary>File length before the measurement being appended; -1 when none is.</summary>
        private long rollbackLength = -1;

        public bool IsCreate { get { return rdam.IsCreate; } }
        public bool IsMultiMeasure { get { return rdam.IsMultiMeasure; } }
        public int CountMeasurements { get { return IsMultiMeasure ? rdam.MMH.Count : 1; } }
        public int CurrentMeasurmentNdx { get; private set; }

        public RDAM_MeasurementAccess(RDAMfileDataAccess rdam)
        {
            this.rdam = rdam;
            CurrentMeasurmentNdx = IsMultiMeasure ? -1 : 0;
            if (!IsMultiMeasure) useBlocksOf(rdam.FLS, rdam.FHS, rdam.RDS, rdam.VLS, rdam.PDS);
        }

        /// <summary>
        /// Accessor of one measurement of a multi-measurement file, holding that measurement's
        /// own blocks so that it keeps reading its own data.
        /// </summary>
        private RDAM_MeasurementAccess(RDAMfileDataAccess rdam, int n, bool skip_VLS)
        {
            this.rdam = rdam;
            CurrentMeasurmentNdx = n;
            makeBlocks(rdam.MMH.Fpos(n));
            FLS.ReadUpdate(RDS, VLS, PDS);
            if (!skip_VLS) VLS.Read();
        }

        private void makeBlocks(long flsPos)
        {
            RDAM_FLS fls = new RDAM_FLS(rdam, rdam.MMH);
            fls.Fpos = flsPos;
            RDAM_FHS fhs = new RDAM_FHS(rdam, fls);
            RDAM_VLS vls = new RDAM_VLS(rdam);
            useBlocksOf(fls, fhs, new RDAM_RDS(rdam, fhs, vls), vls, new RDAM_PDS(rdam, vls));
        }

        private void useBlocksOf(RDAM_FLS fls, RDAM_FHS fhs, RDAM_RDS rds, RDAM_VLS vls, RDAM_PDS pds)
        {
            FLS = fls; FHS = fhs; RDS = rds; VLS = vls; PDS = pds;
        }

        /// <summary>
        /// The file's own block fields follow the current measurement, so that its processed
        /// data can be written through them.
        /// </summary>
        private void shareBlocks()
        {
            rdam.FLS = FLS; rdam.FHS = FHS; rdam.RDS = RDS; rdam.VLS = VLS; rdam.PDS = PDS;
        }

        public RDAM_Measurement Measurement { get { return Get(0); } }

        public RDAM_Measurement Get(int n) { return Get(n, false); }

        /// <summary>
        /// Reads measurement n. It becomes the current one, here and in the file's own blocks.
        /// </summary>
        public RDAM_Measurement Get(int n, bool skip_VLS)
        {
            if (!IsMultiMeasure)
            {
                if (n != 0) throw new ArgumentOutOfRangeException("n", "a single-measurement file has measurement 0 only");
                return new RDAM_Measurement(this);
            }
            RDAM_MeasurementAccess one = new RDAM_MeasurementAccess(rdam, n, skip_VLS);
            CurrentMeasurmentNdx = n;
            useBlocksOf(one.FLS, one.FHS, one.RDS, one.VLS, one.PDS);
            shareBlocks();
            return new RDAM_Measurement(one);
        }

        public RDAM_Measurement GetLast() { return Get(CountMeasurements - 1); }

        /// <summary>
        /// Places the blocks of a new measurement: at the end of a multi-measurement file, after
        /// an end mark that closes the processed data of the measurement before it; in a single
        /// file, the file's own blocks.
        /// </summary>
        public void AppendStart()
        {
            if (!IsMultiMeasure) return;
            rdam.Seek(0, SeekOrigin.End);
            rollbackLength = rdam.Position;
            if (CountMeasurements > 0) rdam.WriteEOS();
            makeBlocks(rdam.Position);
            CurrentMeasurmentNdx = CountMeasurements;
            shareBlocks();
        }

        /// <summary>
        /// Enters the appended measurement in the MMH block and writes it.
        /// </summary>
        public void WriteMMH()
        {
            rdam.MMH.Add();
            rdam.MMH.UpdatePos(FLS.Fpos);
            rdam.MMH.Write();
        }

        public void ClearRollbackInfo()
        {
            rollbackLength = -1;
        }
    }

    /// <summary>
    /// The measurements of an opened file.
    /// </summary>
    public class RDAM_MeasurementCollection
    {
        internal RDAM_MeasurementAccess mesAcc;

        public int Count { get { return mesAcc == null ? 0 : mesAcc.CountMeasurements; } }
        public RDAM_Measurement this[int n] { get { return mesAcc.Get(n); } }
    }

    public static class RDAM_Annotation
    {
        public static bool HasAnnotation(string path)
        {
            using (RDAMfileDataAccess acc = new RDAMfileDataAccess(path, true))
            {
                return acc.HasXmlAnnotA;
            }
        }
    }
}
