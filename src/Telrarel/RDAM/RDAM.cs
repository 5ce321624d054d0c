/*
 * VLS_Ent is one index entry that locates a function's scan in the file by function number, scan
 * number, retention time and byte position, and it converts to and from VL_Data with the fields in
 * a fixed order. RDAM_FunctionSet loads its child RDAM_FunctionElem objects by asking the
 * measurement's caller for every function element file position and reading each one. It keeps a
 * map from function number to list index and a current index. GetByIndex, GetByType and GetNext
 * move that current index, and GetCurrent, FuncNo and FuncType read it. RDAM_FunctionCollection
 * exposes a set's count and its indexer.
 */
using System;

namespace Telrarel.RDAM {
	/// <summary>
	/// VLS のエントリ
	/// </summary>
	public class VLS_Ent: IComparable {
		/// <summary>
		/// 関数タイプ
		/// </summary>
		public RDAM_FUNC_TYPE FuncType {get; internal set; }
		/// <summary>
		/// -1 means unset, and CompareTo treats -1 in the compared-against entry as "any function".
		/// </summary>
		public int FuncNo {get; internal set; }		// 何番目の Function を扱っているか
		/// <summary>
		/// スキャン番号（１～）
		/// </summary>
		public uint ScanNum {get; internal set; }	// 0:ALL (not specified)
		/// <summary>
		/// 0xffffffff is the unset value that the constructors assign and that CompareTo skips as a
		/// wildcard.
		/// </summary>
		public uint MsLevel {get; internal set; }
		public char Polarity {get; internal set; }	// '\0': Undef, '+':Positive, '-':Negative
		/// <summary>
		/// リテンションタイム
		/// </summary>
		public TimeSpan RT {get; internal set; }
		/// <summary>
		/// ファイル先頭からの位置
		/// </summary>
		public long FPos {get; internal set; }		//  file position in byte bounded

		/// <summary>
		/// 分単位でのリテンションタイム
		/// </summary>
		public double RTmin {
			// Both RTmin and RTsec are views of RT, so setting either replaces RT; for example,
			// RTsec = 90 gives RTmin = 1.5.
			get { return RT.TotalMinutes; }
			internal set { RT =  TimeSpan.FromMinutes(value); }
		}
		/// <summary>
		/// 秒単位でのリテンションタイム
		/// </summary>
		public double RTsec {
			get { return RT.TotalSeconds; }
			internal set { RT =  TimeSpan.FromSeconds(value); }
		}
		/// <summary>
		/// Stays 0xffffffff unless the entry is built by the copy constructor that takes an index.
		/// </summary>
		public uint NdxNum {get; internal set; }

		#region コンストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		internal VLS_Ent() { 
			FuncType = RDAM_FUNC_TYPE.RDAM_FUNC_UNDEF;
			FuncNo = -1;
			ScanNum = 0xffffffff;
			MsLevel = 0;
			Polarity = '\0';
			// A TimeSpan of Int64.MaxValue ticks marks an unset retention time, and CompareTo
			// checks for exactly this value.
			RT = new TimeSpan (Int64.MaxValue);
			FPos = -1;
			NdxNum = 0xffffffff;
		}

		internal VLS_Ent(RDAM_FUNC_TYPE type, int funcNo, uint scanNum, uint msLevel, char polarity, TimeSpan rt, long fPos) {
			FuncType = type;
			FuncNo = funcNo;
			ScanNum = scanNum;
			MsLevel = msLevel;
			Polarity = polarity;
			RT = rt;
			FPos = fPos;
			NdxNum = 0xffffffff;
		}
		/// <summary>
		/// コンストラクタ (位置のみ)
		/// </summary>
		/// <param name="fPos">ファイル先頭からの位置</param>
		internal VLS_Ent(RDAM_FUNC_TYPE type, int funcNo, long fPos) : 
			this(type, funcNo, 0, 0, '\0', new TimeSpan (0), fPos) { }

		/// <summary>
		/// コンストラクタ (binary data から値を得て初期化)
		/// </summary>
		internal VLS_Ent(VL_Data vd) {
			// The reads below must keep the same order and types as the writes in ToVLImage, or
			// every later field is read from the wrong offset.
			vd.UnpackData();
			vd.UnpackData(out byte tByte);
			FuncType = (RDAM_FUNC_TYPE)tByte;
			vd.UnpackData(out int tint);
			FuncNo = tint;
			vd.UnpackData(out uint tuint);
			ScanNum = tuint;
			vd.UnpackData(out tuint);			// ver 00.73 以降
			MsLevel = tuint;
			vd.UnpackData(out char tchar);
			Polarity = tchar;
			vd.UnpackData(out double tdouble);
			RTsec = tdouble;
			vd.UnpackData(out long tlong);
			FPos = tlong;
			NdxNum = 0xffffffff;
		}

		/// <summary>
		/// Copies every field of src and attaches the given index number.
		/// </summary>
		internal VLS_Ent(VLS_Ent src, uint ndx) {
			FuncType = src.FuncType;
			FuncNo = src.FuncNo;
			ScanNum = src.ScanNum;
			MsLevel = src.MsLevel;
			Polarity = src.Polarity;
			RT = src.RT;
			FPos = src.FPos;
			NdxNum = ndx;
		}

		/// <summary>
		/// Only FuncNo and ScanNum are set, so RT is TimeSpan.Zero and not the unset value.
		/// Comparing against an entry made as (2, 5) orders by function 2 and then scan 5, and it
		/// returns 0 for an entry with both equal.
		/// </summary>
		internal VLS_Ent(int funcNo, uint scanNum) {
			FuncNo = funcNo;
			ScanNum = scanNum;
		}
		#endregion

		#region 同値, 比較
		/// <summary>
		/// The argument acts as a search key whose unset fields are skipped. A function number is
		/// compared only when it differs. The scan number is compared unless it is unset or both
		/// scans are 0, which means all scans. RT is compared last. For example, this (fno 2, scan
		/// 4) against (fno 2, scan 7) gives -1. When every key is unset, the result is 1, never 0.
		/// </summary>
		public int CompareTo(object obj) {
			if (obj == null) return 1;
			if (this.GetType() != obj.GetType()) throw new ArgumentException ("Type must be VLS_Ent", "obj");
			VLS_Ent target = (VLS_Ent)obj;
			if (target.FuncNo != -1 && target.FuncNo != FuncNo) return (FuncNo.CompareTo(target.FuncNo));
			if (target.ScanNum != 0xffffffff && (ScanNum != 0 || target.ScanNum != 0)) return ScanNum.CompareTo(target.ScanNum);
			if (target.RT != new TimeSpan(Int64.MaxValue)) return (RT.CompareTo(target.RT));
			return 1;
		}
		#endregion

		#region External から VL_Data へ
		internal VL_Data		ToVLImage()
		{	
			// Polarity is packed as a 2-byte char, giving 1+4+4+4+2+8+8 = 35 bytes, which is the
			// value of len_VLSent.
			VL_Data vd = new VL_Data(len_VLSent);
			vd.PackData((byte)FuncType);
			vd.PackData(FuncNo);
			vd.PackData(ScanNum);
			vd.PackData(MsLevel);
			vd.PackData(Polarity);
			vd.PackData(RTsec);
			vd.PackData(FPos);
			return vd;
		}
		#endregion
		#region デバッグダンプ
		internal void Dump()
		{
			Console.WriteLine("VLS: Func={0} Fno={1} Scan={2} Lvl={3} Pol={4} RT={5} FPos={6}",
				FuncType, FuncNo, ScanNum, MsLevel, Polarity, RT, FPos);
		}
		#endregion
		/// <summary>
		/// This length must match the sizes of the values packed in ToVLImage.
		/// </summary>
		const int len_VLSent = (1+4+4+4+2+8+8);		// func+fno+scan+msLvl+polarity+RT+pos
	}

	/// <summary>
	/// The indexer calls GetByIndex, so reading an item also changes the set's current function.
	/// </summary>
	public class RDAM_FunctionCollection {
		private RDAM_FunctionSet funcSet; 

		internal RDAM_FunctionCollection(RDAM_FunctionSet funcSet) {
			this.funcSet = funcSet;
		}
		public int											Count				{get {return funcSet.Count;}}
		public RDAM_FunctionElem							this [int n]		{get {return funcSet.GetByIndex(n);}}
	}

	public abstract class RDAM_Function {
		/// <summary>
		/// 関数番号が存在しないときの定数
		/// </summary>
		public const int FuncNo_NotExist = -1;
		/// <summary>
		/// 関数が無番号のときの定数
		/// </summary>
		public const int FuncNo_unnum = 0;
		protected internal RDAM_Measurement rMes;

		/// <summary>
		/// 子関数の数
		/// </summary>
		public abstract int									Count {get;}

		/// <summary>
		/// 現在の関数番号を返す
		/// 存在しないときは FuncNo_NotExist
		/// </summary>
		public abstract int									FuncNo {get;}
		public abstract RDAM_FUNC_TYPE						FuncType {get;}

		/// <summary>
		/// カレントの RDAM_Function (RDAM_FUNCTION, RDAM_SPECTRUM) を返す
		/// </summary>
		public abstract RDAM_Function						GetCurrent();
	}

	/// <summary>
	/// RDAM_Function を継承して、RDAM_FunctionElem のコンテナになる
	/// </summary>
	public class RDAM_FunctionSet : RDAM_Function	
	{
		System.Collections.Generic.List<RDAM_FunctionElem>	functions;
		/// <summary>
		/// SortedList.Add throws ArgumentException on a duplicate key, so each function number can
		/// be added only once.
		/// </summary>
		System.Collections.Generic.SortedList<int, int>		funcNo2Ndx;	// function_no と functions のインデクス対応
		/// <summary>
		/// -1 means there is no current function; FuncNo and FuncType then return FuncNo_NotExist
		/// and RDAM_FUNC_UNDEF.
		/// </summary>
		int													currNdx;	// カレントの Function

		//! 子要素の数
		public override int									Count {get {return functions.Count;}}
		/// <inheritdoc />
		public override int									FuncNo {get { return (currNdx >= 0) ? functions[currNdx].FuncNo : FuncNo_NotExist; }}
		/// <inheritdoc />
		public override RDAM_FUNC_TYPE						FuncType {get { return (currNdx >= 0) ? functions[currNdx].FuncType : RDAM_FUNC_TYPE.RDAM_FUNC_UNDEF; }}
		internal RDAM_FunctionSet() {
			functions = new System.Collections.Generic.List<RDAM_FunctionElem>();
			funcNo2Ndx = new System.Collections.Generic.SortedList<int, int>();
			currNdx = -1;
		}

		/// <summary>
		/// リーダーから FunctionSet を構成
		/// </summary>
		public RDAM_FunctionSet(RDAM_Measurement rMes) : this() {
			this.rMes = rMes;

			RDAM_FunctionElem fe;
			int seqNo = 0;
			// seqNo gives each element its 0-based load order.
			foreach (long kv in rMes.caller.VLS.GetAllFunctionElemFP) {
				VL_Data vl = rMes.caller.RDS.ReadFuncElem(kv);
				fe = new RDAM_FunctionElem(rMes, vl, seqNo++);
				Add(fe);
			}
			// After loading, the first element becomes current, if there is one.
			if (functions.Count > 0) currNdx = 0;
		}

		/// <summary>
		/// インデクス番号を使って、収納している子関数を返す
		/// </summary>
		public RDAM_FunctionElem								GetByIndex(int i) { 
			if (i < 0 || i >= Count) throw new ArgumentOutOfRangeException();
			// The current function is set here as a side effect, before the element is returned.
			currNdx = i; 
			return functions[i];
		}

		/// <summary>
		/// 関数番号を使って、収納している子関数を返す
		/// </summary>
		public RDAM_FunctionElem								GetByFuncNo(int funcNo) {
			// An unknown function number returns null and leaves the current index unchanged.
			return funcNo2Ndx.ContainsKey(funcNo) ? GetByIndex(funcNo2Ndx[funcNo]) : null;
		}

		/// <summary>
		/// 指定関数型を持つ子関数を順次返す
		/// </summary>
		/// <param name="type">指定する関数型</param>
		public System.Collections.Generic.IEnumerable<RDAM_FunctionElem> GetByType(RDAM_FUNC_TYPE type) {
			for (int i = 0; i < functions.Count; i++) {
				// currNdx is reset to -1 only when the enumeration runs to the end; stopping early
				// leaves it at the last yielded match.
				if (functions[i].FuncType == type) { currNdx = i; yield return functions[i]; }
			}
			currNdx = -1;
		}

		/// <summary>
		/// 子要素を順次返す (for を回す)
		/// </summary>
		public System.Collections.Generic.IEnumerable<RDAM_Function> GetNext() {
			for (int i = 0; i < functions.Count; i++) {
				// GetCurrent called inside the loop returns the element just yielded.
				currNdx = i;
				yield return functions[i];
			}
			currNdx = -1;
		}

		/// <summary>
		/// 子要素を順次返す (while で回す)
		/// </summary>
		public override RDAM_Function						GetCurrent()
		{
			if (currNdx < 0) return null;
			return functions[currNdx];
		}

		/// <summary>
		/// 収納している子関数の関数番号のリストを返す
		/// </summary>
		public System.Collections.Generic.List<int> ListFunctionNos() {
			System.Collections.Generic.List<int> fnos = new System.Collections.Generic.List<int>();
			foreach (RDAM_FunctionElem fe in functions) {
				fnos.Add(fe.FuncNo);
			}
			return fnos;
		}

		/// <summary>
		/// 収納している子関数の関数タイプのリストを返す
		/// </summary>
		public System.Collections.Generic.List<RDAM_FUNC_TYPE> ListFunctionTypes() {
			System.Collections.Generic.List<RDAM_FUNC_TYPE> ftyps = new System.Collections.Generic.List<RDAM_FUNC_TYPE>();
			foreach (RDAM_FunctionElem fe in functions) {
				ftyps.Add(fe.FuncType);
			}
			return ftyps;
		}

		/// <summary>
		/// この FunctionSet に FunctionElem を追加する
		/// </summary>
		internal void Add(RDAM_FunctionElem fe) {
			functions.Add(fe);
			// function_no      -> Sequence     
			funcNo2Ndx.Add(fe.FuncNo, functions.Count-1);
		}
	}
}
