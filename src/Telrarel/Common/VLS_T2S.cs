using System;
using Telrarel.RDAM;

namespace Telrarel.Common
{
    /// <summary>
    /// Retention time to scan entry of RDAM_VLS; sorts by function number, then retention time.
    /// </summary>
    public class VLS_T2S : IComparable<VLS_T2S>
    {
        public int FuncNo { get; private set; }
        public RDAM_FUNC_TYPE FuncType { get; private set; }
        public uint ScanNum { get; private set; }
        public TimeSpan RT { get; private set; }

        public VLS_T2S(int funcNo, RDAM_FUNC_TYPE funcType, uint scanNum, TimeSpan rt)
        {
            FuncNo = funcNo;
            FuncType = funcType;
            ScanNum = scanNum;
            RT = rt;
        }

        /// <summary>
        /// Search key.
        /// </summary>
        public VLS_T2S(int funcNo, TimeSpan rt) : this(funcNo, RDAM_FUNC_TYPE.RDAM_FUNC_UNDEF, 0, rt) { }

        public int CompareTo(VLS_T2S other)
        {
            if (FuncNo != other.FuncNo) return FuncNo.CompareTo(other.FuncNo);
            return RT.CompareTo(other.RT);
        }
    }
}
