/*
 * Keeps an in-memory index of VL entries for an RDAM file, one entry per written spectrum
 * (function, scan, MS level, polarity, retention time, file position) plus one per function
 * element. On the write side, Add collects entries as records are written, and Write sorts them
 * and emits each as a VL image followed by an end-of-section marker. On the read side, Read loads
 * entries back in stored order. Both sides set VLSdataOK, which every lookup requires; lookups
 * binary-search vlsList by function and scan, or vlsByRT by function and retention time, with
 * fallbacks when nothing matches exactly.
 */
using System;
using System.Collections.Generic;

using Telrarel.Common;

namespace Telrarel.RDAM
{
    public class RDAM_VLS : RDAMfileDataBlock
    {
        /// <summary>
        /// Filled only by Read, from entries whose scan number, MS level and polarity are all zero;
        /// entries added on the write side never reach it.
        /// </summary>
        internal List<long> GetAllFunctionElemFP {
            get {
                return vlsFuncElem;
            }
        }

        /// <summary>
        /// Searched with BinarySearch, so it must be in sorted order: CompleteList sorts it on the
        /// write side, and on read the file already holds the sorted order.
        /// </summary>
        private List<VLS_Ent> vlsList = new List<VLS_Ent>();
        /// <summary>
        /// Retention-time index used by RT2Scan; it holds spectrum entries only, never function
        /// elements.
        /// </summary>
        private List<VLS_T2S> vlsByRT = new List<VLS_T2S>();
        private List<long> vlsFuncElem = new List<long>();
        /// <summary>
        /// Set by CompleteList or Read; lookups throw while it is false.
        /// </summary>
        private bool VLSdataOK = false;

        internal RDAM_VLS(RDAMfileDataAccess facc) : base(0, -1, facc) {
        }

        #region FilePosition I/O

        /// <summary>
        /// Besides this block's own position, publishes it to the static fpos_VLS shared by all
        /// blocks.
        /// </summary>
        internal override void UpdateFposByCurrent() {
            base.UpdateFposByCurrent();
            RDAMfileDataBlock.fpos_VLS = fpos;
        }

        #endregion FilePosition I/O

        #region Write side

        public override void Write() {
            if (RDAMfileDataAccess.DEBUG) {
                Console.WriteLine(">>> Called VLS Writer");
                Dump();
            }
            // Sorting happens here, so entries may be added in any order before Write.
            CompleteList();
            LocateStart();
            foreach (VLS_Ent vle in GetLoop()) {
                facc.Write(vle.ToVLImage());
            }
            facc.WriteEOS();
            // Length is how far the stream advanced from the block start, end marker included.
            actualLen = facc.Position - Fpos;
            // The following block is placed directly after this one.
            if (next != null) {
                next.UpdateFposByCurrent();
            }
        }

        /// <summary>
        /// Called per written spectrum with fPos as the start of its record; the entry also goes
        /// into the RT index.
        /// </summary>
        internal void Add(RDAM_Spectrum rSpec, RDAM_Function fnc, long fPos) {
            vlsList.Add(new VLS_Ent(fnc.FuncType, fnc.FuncNo, rSpec.ScanNum, rSpec.MsLevel, rSpec.Polarity, rSpec.RT, fPos));
            vlsByRT.Add(new VLS_T2S(fnc.FuncNo, fnc.FuncType, rSpec.ScanNum, rSpec.RT));
        }

        /// <summary>
        /// Function elements go only into vlsList.
        /// </summary>
        internal void Add(RDAM_FunctionElem fnc, long fPos) {
            vlsList.Add(new VLS_Ent(fnc.FuncType, fnc.FuncNo, fPos));
        }

        #endregion Write side

        #region Read Side
        /// <summary>
        /// Nothing is sorted here: entries come back in the order Write stored them, which
        /// CompleteList had sorted.
        /// </summary>
        internal override void Read() {
            LocateStart();
            foreach (VL_Data vd in facc.ReadLoop()) {
                Add(vd);
            }
            VLSdataOK = true;
        }

        internal void Add(VL_Data vd) {
            VLS_Ent vle = new VLS_Ent(vd);
            vlsList.Add(vle);
            // An entry with scan 0, level 0 and polarity 0 is taken as a function element.
            if (vle.ScanNum == 0 && vle.MsLevel == 0 && vle.Polarity == 0) {
                vlsFuncElem.Add(vle.FPos);
            }
            else {
                vlsByRT.Add(new VLS_T2S(vle.FuncNo, vle.FuncType, vle.ScanNum, vle.RT));
            }
        }
        #endregion Read Side

        internal void CompleteList() {
            vlsList.Sort();
            vlsByRT.Sort();
            VLSdataOK = true;
        }

        /// <summary>
        /// Yields lazily in list order; adding to vlsList during enumeration makes the List
        /// enumerator throw.
        /// </summary>
        internal IEnumerable<VLS_Ent> GetLoop() {
            List<VLS_Ent>.Enumerator iter = vlsList.GetEnumerator();
            while (iter.MoveNext()) {
                yield return iter.Current;
            }
        }

        #region Seek Functions

        public uint? RT2Scan(int funcNo, TimeSpan rt) {
            if (!VLSdataOK) {
                throw new ApplicationException("VLS data is not ready yet");
            }
            // With no exact match, the insertion point is used, i.e. the next later entry; past
            // the end of funcNo's entries, its last entry.
            int ndx = vlsByRT.BinarySearch(new VLS_T2S(funcNo, rt));
            if (ndx < 0) {
                ndx = ~ndx;
            }
            // Example: function 1 has entries at 1.0, 2.0 and 3.0 min for scans 1 to 3. A request
            // for 2.5 min lands on index 2 (scan 3), and 3.5 min lands past them and steps back to
            // scan 3.
            if (ndx >= vlsByRT.Count || vlsByRT[ndx].FuncNo != funcNo) {
                ndx--;
            }
            return vlsByRT[ndx].ScanNum;
        }

        public uint? RT2Scan(int funcNo, double RTmin) {
            return RT2Scan(funcNo, TimeSpan.FromMinutes(RTmin));
        }

        /// <summary>
        /// With msLevel and polarity both 0, returns the scan RT2Scan picks for rt. Otherwise it
        /// walks backward through consecutive scan numbers that have exact entries, then forward
        /// from the next scan, returning the first scan rt2ScanSub accepts; each walk stops at the
        /// first number with no entry. With no match, it returns the fallback rt2ScanSub recorded,
        /// or null.
        /// </summary>
        public uint? RT2Scan(int funcNo, TimeSpan rt, uint msLevel, char polarity) {
            uint? scan, fs, firstFoundWoCond = null;
            scan = fs = RT2Scan(funcNo, rt);
            if (!fs.HasValue) {
                return fs;
            }
            if (msLevel == 0 && polarity == 0) {
                return fs;
            }
            int ndx;
            while ((ndx = getIndex(funcNo, scan.Value)) >= 0) {
                if (rt2ScanSub(scan, vlsList[ndx], msLevel, polarity, ref firstFoundWoCond)) {
                    return scan;
                }
                scan = scan.HasValue ? scan.Value - 1 : default(uint?);
            }
            scan = fs.HasValue ? fs.Value + 1 : default(uint?);
            while ((ndx = getIndex(funcNo, scan.Value)) >= 0 && ndx < vlsList.Count) {
                if (rt2ScanSub(scan, vlsList[ndx], msLevel, polarity, ref firstFoundWoCond)) {
                    return scan;
                }
                scan = scan.HasValue ? scan.Value + 1 : default(uint?);
            }
            return firstFoundWoCond;

        }
        /// <summary>
        /// Only the non-zero requested values must match: with msLevel 0 polarity alone decides,
        /// with polarity 0 the level alone decides, and otherwise both must match. On rejection, it
        /// records the first scan whose entry has level 0 and polarity 0 as a fallback.
        /// </summary>
        private bool rt2ScanSub(uint? srchSn, VLS_Ent vlsEnt, uint msLevel, char polarity, ref uint? firstFoundWoCond) {
            if (msLevel == 0 && vlsEnt.Polarity == polarity) {
                return true;
            }
            if (vlsEnt.MsLevel == msLevel && polarity == 0) {
                return true;
            }
            if (vlsEnt.MsLevel == msLevel && vlsEnt.Polarity == polarity) {
                return true;
            }
            if (!firstFoundWoCond.HasValue && vlsEnt.MsLevel == 0 && vlsEnt.Polarity == 0) {
                firstFoundWoCond = srchSn;
            }
            return false;
        }

        public uint? RT2Scan(int funcNo, double RTmin, uint msLevel, char polarity) {
            return RT2Scan(funcNo, TimeSpan.FromMinutes(RTmin), msLevel, polarity);
        }

        /// <summary>
        /// Exact lookup only; returns null when the function has no entry with that scan number.
        /// </summary>
        public TimeSpan? Scan2RT(int funcNo, uint scanNum) {
            VLS_Ent ve = GetVLSent(funcNo, scanNum);
            if (ve == null) {
                return null;
            }
            return ve.RT;
        }

        public double? Scan2RTmin(int funcNo, uint scanNum) {
            TimeSpan? rt = Scan2RT(funcNo, scanNum);
            if (rt.HasValue) {
                return rt.Value.TotalMinutes;
            }
            return null;
        }

        /// <summary>
        /// Returns List.BinarySearch's result: the index on an exact match, otherwise the bitwise
        /// complement of the insertion point.
        /// </summary>
        private int getIndex(int funcNo, uint scanNum) {
            if (!VLSdataOK) {
                throw new ApplicationException("VLS data is not ready yet");
            }
            return vlsList.BinarySearch(new VLS_Ent(funcNo, scanNum));
        }

        /// <summary>
        /// Maps rt to a scan through RT2Scan, then searches that scan exactly, so the match is as
        /// near in time as RT2Scan allows.
        /// </summary>
        private int getIndex(int funcNo, TimeSpan rt) {
            uint? sn = RT2Scan(funcNo, rt);
            return getIndex(funcNo, sn.Value);
        }

        internal VLS_Ent GetVLSent(int funcNo, uint scanNum) {
            int ndx = getIndex(funcNo, scanNum);
            if (ndx >= 0) {
                return vlsList[ndx];
            }
            else {
                return null;
            }
        }

        internal VLS_Ent GetVLSent(int funcNo, TimeSpan rt) {
            int ndx = getIndex(funcNo, rt);
            if (ndx >= 0) {
                return vlsList[ndx];
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// On the read side, function-element entries are those with scan 0 (and level and polarity
        /// 0), so this looks up the function's element entry.
        /// </summary>
        internal VLS_Ent GetVLSent(int funcNo) {
            return GetVLSent(funcNo, 0);
        }

        /// <summary>
        /// Returns the file position stored in the function's scan-0 entry; that entry must exist,
        /// since GetVLSent returns null otherwise.
        /// </summary>
        internal long RawDataStartPosition(int funcNo) {
            VLS_Ent vle = GetVLSent(funcNo);
            return vle.FPos;
        }

        /// <summary>
        /// Unlike GetVLSent, a miss does not give null: the insertion point is used and clamped to
        /// the last entry. Example: with 10 entries and insertion point 10, entry 9 is returned.
        /// The list index is passed along as the second constructor argument.
        /// </summary>
        private VLS_Ent findVLSent_sub(int ndx) {
            if (!VLSdataOK) {
                throw new ApplicationException("VLS data is not ready yet");
            }
            if (ndx >= 0) {
                return new VLS_Ent(vlsList[ndx], ((uint)ndx)); ;
            }
            ndx = ~ndx;
            if (ndx >= vlsList.Count) {
                ndx = vlsList.Count - 1;
            }
            return new VLS_Ent(vlsList[ndx], ((uint)ndx));
        }


        internal VLS_Ent FindVLSent(int funcNo, uint scanNum) {
            int ndx = getIndex(funcNo, scanNum);
            return findVLSent_sub(ndx);
        }

        internal VLS_Ent FindVLSent(int funcNo, TimeSpan rt) {
            int ndx = getIndex(funcNo, rt);
            return findVLSent_sub(ndx);
        }

        /// <summary>
        /// Scans forward from ndx; with no exact match it starts at the next entry, or the last
        /// one past the end, as findVLSent_sub(ndx) does. Stays within the function of the entry
        /// at ndx, and falls back to its first real scan with level 0.
        /// </summary>
        private VLS_Ent findVLSent_sub(int ndx, uint msLevel) {
            if (!VLSdataOK) {
                throw new ApplicationException("VLS data is not ready yet");
            }
            if (ndx < 0) ndx = Math.Min(~ndx, vlsList.Count - 1);
            int? firstNonNull = null;
            for (int ndx2 = ndx; ndx2 < vlsList.Count && vlsList[ndx2].FuncNo == vlsList[ndx].FuncNo; ndx2++) {
                if (msLevel == vlsList[ndx2].MsLevel) {
                    return new VLS_Ent(vlsList[ndx2], ((uint)ndx2));
                }
                if (!firstNonNull.HasValue && vlsList[ndx2].MsLevel == 0 && vlsList[ndx2].ScanNum > 0) {
                    firstNonNull = ndx2;
                }
            }
            if (firstNonNull.HasValue) {
                return new VLS_Ent(vlsList[firstNonNull.Value], ((uint)firstNonNull.Value));
            }
            return null;
        }

        /// <summary>
        /// Works like the level-only overload, except that with msLevel 0 only polarity must match,
        /// otherwise both must. The fallback entry also needs polarity 0.
        /// </summary>
        private VLS_Ent findVLSent_sub(int ndx, uint msLevel, char polarity) {
            if (!VLSdataOK) {
                throw new ApplicationException("VLS data is not ready yet");
            }
            if (ndx < 0) ndx = Math.Min(~ndx, vlsList.Count - 1);
            int? firstNonNull = null;
            for (int ndx2 = ndx; ndx2 < vlsList.Count && vlsList[ndx2].FuncNo == vlsList[ndx].FuncNo; ndx2++) {
                if (msLevel == 0 && polarity == vlsList[ndx2].Polarity) {
                    return new VLS_Ent(vlsList[ndx2], ((uint)ndx2));
                }
                if (msLevel == vlsList[ndx2].MsLevel && polarity == vlsList[ndx2].Polarity) {
                    return new VLS_Ent(vlsList[ndx2], ((uint)ndx2));
                }
                if (!firstNonNull.HasValue && vlsList[ndx2].MsLevel == 0 && vlsList[ndx2].Polarity == 0 && vlsList[ndx2].ScanNum > 0) {
                    firstNonNull = ndx2;
                }
            }
            if (firstNonNull.HasValue) {
                return new VLS_Ent(vlsList[firstNonNull.Value], ((uint)firstNonNull.Value));
            }
            return null;
        }

        /// <summary>
        /// The overloads reduce step by step: polarity 0 drops to the level overload, and level 0
        /// drops to the plain scan or time lookup, which returns the nearest entry without
        /// filtering.
        /// </summary>
        internal VLS_Ent FindVLSent(int funcNo, uint scanNum, uint msLevel) {
            if (msLevel == 0) {
                return FindVLSent(funcNo, scanNum);
            }
            int ndx = getIndex(funcNo, scanNum);
            return findVLSent_sub(ndx, msLevel);
        }

        internal VLS_Ent FindVLSent(int funcNo, TimeSpan rt, uint msLevel) {
            if (msLevel == 0) {
                return FindVLSent(funcNo, rt);
            }
            int ndx = getIndex(funcNo, rt);
            return findVLSent_sub(ndx, msLevel);
        }

        internal VLS_Ent FindVLSent(int funcNo, uint scanNum, uint msLevel, char polarity) {
            if (polarity == 0) {
                return FindVLSent(funcNo, scanNum, msLevel);
            }
            int ndx = getIndex(funcNo, scanNum);
            return findVLSent_sub(ndx, msLevel, polarity);
        }

        internal VLS_Ent FindVLSent(int funcNo, TimeSpan rt, uint msLevel, char polarity) {
            if (polarity == 0) {
                return FindVLSent(funcNo, rt, msLevel);
            }
            int ndx = getIndex(funcNo, rt);
            return findVLSent_sub(ndx, msLevel, polarity);
        }

        /// <summary>
        /// Query by string key. "count" gives the entry count, and an integer gives the entry at
        /// that list index, where the List indexer throws when out of range. A key with '=' is read
        /// as '/'-separated pairs fn, sn, rt (minutes), ml and pl, with unknown names ignored; fn
        /// is required, sn wins over rt, and extra filters pick the longer FindVLSent overload,
        /// e.g. "fn=2/sn=15/ml=2" calls FindVLSent(2, 15, 2). Any other key goes to the base class.
        /// </summary>
        public override object GetInternalData(string key) {
            int ndx = -1;
            bool idxGiven = false;
            try {
                // A failed parse is swallowed; only a successful parse selects the index branch
                // below.
                ndx = int.Parse(key);
                idxGiven = true;
            }
            catch {  }
            if (key == "count") {
                return vlsList.Count;
            }
            else if (idxGiven) {
                return vlsList[ndx];
            }
            else if (key.Contains("=")) {
                int? fn = null;
                double? rt = null;
                uint? ml = null;
                uint? sn = null;
                char? pl = null;
                string[] elms = key.Split('/');
                foreach (string elm in elms) {
                    string[] kk = elm.Split('=');
                    switch (kk[0]) {
                        case "fn":
                            fn = int.Parse(kk[1]);
                            break;
                        case "rt":
                            rt = double.Parse(kk[1]);
                            break;
                        case "ml":
                            ml = uint.Parse(kk[1]);
                            break;
                        case "sn":
                            sn = uint.Parse(kk[1]);
                            break;
                        case "pl":
                            // char.Parse requires exactly one character.
                            pl = char.Parse(kk[1]);
                            break;
                    }
                }
                if (fn.HasValue && sn.HasValue && ml.HasValue && pl.HasValue) {
                    return FindVLSent(fn.Value, sn.Value, ml.Value, pl.Value);
                }
                else if (fn.HasValue && sn.HasValue && ml.HasValue) {
                    return FindVLSent(fn.Value, sn.Value, ml.Value);
                }
                else if (fn.HasValue && sn.HasValue) {
                    return FindVLSent(fn.Value, sn.Value);
                }
                else if (fn.HasValue && rt.HasValue && ml.HasValue && pl.HasValue) {
                    return FindVLSent(fn.Value, TimeSpan.FromMinutes(rt.Value), ml.Value, pl.Value);
                }
                else if (fn.HasValue && rt.HasValue && ml.HasValue) {
                    return FindVLSent(fn.Value, TimeSpan.FromMinutes(rt.Value), ml.Value);
                }
                else if (fn.HasValue && rt.HasValue) {
                    return FindVLSent(fn.Value, TimeSpan.FromMinutes(rt.Value));
                }
                else {
                    return null;
                }
            }
            return base.GetInternalData(key);
        }

        /// <summary>
        /// Adds the entry count to the base block dump.
        /// </summary>
        internal override void Dump() {
            base.Dump();
            Console.WriteLine("Num of VLS ent = {0}", vlsList.Count);
        }

        /// <summary>
        /// Prints every entry in current list order, which is sorted only after CompleteList or
        /// Read.
        /// </summary>
        internal void DumpAll() {
            Console.WriteLine("Dump of whole VLS");
            foreach (VLS_Ent vle in vlsList) {
                vle.Dump();
            }
        }

        #endregion Seek Functions
    }
}
