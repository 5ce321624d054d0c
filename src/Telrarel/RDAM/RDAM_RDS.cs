/*
 * Writes and reads the raw-data section of an RDAM file, a run of length-prefixed records closed
 * by a zero-length end marker. Writing is one fixed sequence: Write_RDS_start, then any number of
 * Write_RDS_funcElem and Write_RDS_eachRec calls, then Write_RDS_complete. Each record's start
 * offset is handed to the linked VLS block, which is placed and written right after the section
 * once it ends. Reading starts from a function's start offset, taken from the VLS, and ReadScan
 * then yields spectra until a record fails to parse or the section ends. fpos_curr_RDS holds the
 * stream position the next call expects, so moving the shared stream in between makes the next
 * write or default scan throw.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Telrarel.RDAM
{
    /// <summary>
    /// Sits in the block chain between the block passed as prev and the VLS, which becomes its next
    /// block.
    /// </summary>
    public class RDAM_RDS : RDAMfileDataBlock
    {
        /// <summary>
        /// Receives the start offset of every record written here, and when reading supplies the
        /// start position of each function.
        /// </summary>
        private RDAM_VLS vls;
        internal RDAM_RDS(RDAMfileDataAccess facc, RDAMfileDataBlock prev, RDAM_VLS vls)
            : base(0, facc, prev)
        {
            // Splices this block in front of the VLS in both directions, so the VLS follows the
            // raw data in the chain.
            this.vls = vls;
            vls.Prev = this;
            this.next = vls;
        }

        internal override void UpdateFposByCurrent()
        {
            // Also stores the position in the static fpos_RDS, which Write_RDS_start reads back;
            // being static, it is one value for the whole process, not one per file.
            base.UpdateFposByCurrent();
            RDAMfileDataBlock.fpos_RDS = this.fpos;
        }

        internal override void Read()
        {
            // The section has no single image, so it is only handled record by record through the
            // methods below.
            throw new Exception("default Read method cannot be applicable for RDS");
        }

        public override void Write()
        {
            throw new Exception("default Write method cannot be applicable for RDS");
        }

        /// <summary>
        /// -1 until a write start, reset, seek or read sets the position that the next call must
        /// find the stream at.
        /// </summary>
        long fpos_curr_RDS = -1;
        public void Write_RDS_start()
        {
            LocateStart();
            // Takes the expected position from fpos_RDS rather than from the stream, so
            // UpdateFposByCurrent must have run first; if the two differ, the first record write
            // throws.
            fpos_curr_RDS = RDAMfileDataBlock.fpos_RDS;
        }
        public void Write_RDS_funcElem(RDAM_FunctionElem funcE)
        {
            // Refuses to write once anything has moved the shared stream since the last record,
            // because the offset stored in the VLS would then be wrong.
            if (facc.Position != fpos_curr_RDS)
                throw new Exception(string.Format("write RDS file position mismatch, {0} should be {1}", facc.Position, fpos_curr_RDS));
            // Offset of the record's 4-byte length prefix; it is stored in the VLS with the
            // element.
            long fp = facc.Position;
            VL_Data vd = funcE.ToVLImage();
            facc.Write(vd);

            fpos_curr_RDS = facc.Position;
            // Stored after the bytes are written, so a failed write leaves no VLS entry pointing
            // at it.
            vls.Add(funcE, fp);
        }
        public void Write_RDS_eachRec(RDAM_Spectrum rSpec, RDAM_FunctionElem funcE)
        {
            if (facc.Position != fpos_curr_RDS)
                throw new Exception(string.Format("write RDS file position mismatch, {0} should be {1}", facc.Position, fpos_curr_RDS));
            long fp = facc.Position;
            // Spectra go into the same run of records as function elements; the VLS entry ties
            // each one to its function and offset.
            VL_Data vd = rSpec.ToVLImage();
            facc.Write(vd);

            fpos_curr_RDS = facc.Position;
            vls.Add(rSpec, funcE, fp);
        }

        public void Write_RDS_complete()
        {
            if (facc.Position != fpos_curr_RDS)
                throw new Exception(string.Format("write RDS file position mismatch, {0} should be {1}", facc.Position, fpos_curr_RDS));
            // A 4-byte zero length is the end-of-section mark; at it the reader returns null and
            // stops.
            facc.WriteEOS();

            // Covers everything from the block start to just past the marker, e.g. a start at 1000
            // with 200 bytes of records ends at 1204, giving 204.
            this.actualLen = facc.Position - this.Fpos;
            // The VLS is placed at the current position, right after the marker, and is written
            // only now that every offset is known.
            vls.UpdateFposByCurrent();
            vls.Write();
        }

        // ------- Read Scans --------
        internal void ReadScan_Reset(int funcNo)
        {
            LocateStart();
            long sp = vls.RawDataStartPosition(funcNo);
            if (sp < 0 || sp > facc.Length)
                throw new ArgumentOutOfRangeException(string.Format("fpos {0} exceeds the range", sp));
            // Jumps straight to the function's first record, the function element written by
            // Write_RDS_funcElem.
            facc.Seek(sp, SeekOrigin.Begin);
            fpos_curr_RDS = facc.Position;
            // Drops the length the reader had cached from an earlier read, so the next Read takes
            // the length prefix at the new position.
            facc.ResetRead();
            // A function starts with its element, whatever an earlier, unfinished scan left.
            _readScan_firstRead = true;
        }

        /// <summary>
        /// True while the next record may be a function element that the scan must skip rather than
        /// yield.
        /// </summary>
        bool _readScan_firstRead = true; // workaround to read scan correctly
        internal IEnumerable<RDAM_Spectrum> ReadScan()
        {
            foreach (RDAM_Spectrum rSpec in ReadScan(false))
                yield return rSpec;
        }
        /// <summary>
        /// The parameter lets a caller scan from wherever the stream is now, skipping the check
        /// that it matches the last recorded position.
        /// </summary>
        internal IEnumerable<RDAM_Spectrum> ReadScan(bool forceToStartReadingAtCurrentPosition)
        {
            if (!forceToStartReadingAtCurrentPosition)
                if (facc.Position != fpos_curr_RDS)
                    throw new Exception(string.Format("ReadScan current position is invalid: {0} should be {1}; {2}", facc.Position, fpos_curr_RDS, "Has ReadScan_Reset() been called ?"));
            VL_Data vd;
            // Read returns null at the zero-length end marker, which ends the loop.
            while ((vd = facc.Read()) != null)
            {
                // Updated before parsing so that, even when the scan stops here, the next scan
                // starts after this record.
                fpos_curr_RDS = facc.Position;

                if (_readScan_firstRead)
                {
                    _readScan_firstRead = false;
                    // Only the first record of a scan is tried as a function element; if it
                    // parses, it is skipped, and if not, it is parsed below as a spectrum.
                    try
                    {
                        RDAM_FunctionElem tmp = new RDAM_FunctionElem(null, vd);
                        continue;
                    }
                    catch { /* goto the spec */ }
                }
                RDAM_Spectrum rSpec;
                // A record that is not a spectrum, such as the next function's element, ends the
                // scan; the flag is set again so a following scan will skip that element.
                try
                {
                    rSpec = new RDAM_Spectrum(vd);
                }
                catch
                {
                    _readScan_firstRead = true;
                    yield break;
                }

                yield return rSpec;
            }
            // Reached at the end of the section, so the next scan again expects a function element
            // first.
            _readScan_firstRead = true;
        }
        internal RDAM_Spectrum ReadSpec(long fpos)
        {
            // An offset equal to the file length passes this check; Read then finds no length and
            // returns null.
            if (fpos < 0 || fpos > facc.Length)
                throw new ArgumentOutOfRangeException(string.Format("fpos {0} exceeds the range", fpos));
            facc.Seek(fpos, SeekOrigin.Begin);
            fpos_curr_RDS = facc.Position;
            facc.ResetRead();

            VL_Data vd;
            if ((vd = facc.Read()) != null)
            {
                // Moves the expected position past the spectrum, so a following ReadScan(false)
                // continues with the next record.
                fpos_curr_RDS = facc.Position;
                RDAM_Spectrum rSpec = new RDAM_Spectrum(vd);
                // The records after a spectrum are spectra, none of them a function element.
                _readScan_firstRead = false;
                return rSpec;
            }
            return null;
        }
        /// <summary>
        /// Returns the raw record for the caller to parse, and leaves the first-read flag
        /// unchanged.
        /// </summary>
        internal VL_Data ReadFuncElem(long fpos)
        {
            if (fpos < 0 || fpos > facc.Length)
                throw new ArgumentOutOfRangeException(string.Format("fpos {0} exceeds the range", fpos));
            facc.Seek(fpos, SeekOrigin.Begin);
            fpos_curr_RDS = facc.Position;
            facc.ResetRead();

            VL_Data vd;
            if ((vd = facc.Read()) != null)
            {
                fpos_curr_RDS = facc.Position;
                return vd;
            }
            return null;
        }
    }
}
