/*
 * Stores one keyed, type-tagged value and converts it to and from a VL_Data image. Each typed
 * constructor picks the VK_DATA_TYPE tag from the C# type of its argument. The VL_Data constructor
 * reads the key string, then a one-byte type id, then a value decoded according to that id.
 * Len_VLdata predicts the packed size, and Pack uses it to allocate a VL_Data before PackAppend
 * writes key, type byte and value in the same order the reader expects.
 */
using System;
using System.Text;

namespace Telrarel.RDAM
{
	/// <summary>
	/// This is a class for data in VL_Data according to the pattern
	///    Key:
	///    string for identifying the data
	///    Type:
	///    1-byte VK_DATA_TYPE id
	///    - string: ASCII, Shift-JIS or UTF-8
	///    - signed/unsigned 16/32/64-bit integers, byte
	///    - float, double, decimal
	///    - bool, char
	///    - TimeSpan, DateTime
	///    - byte array image
	///    - VL data image
	///    Val:
	///    the value in the format given by Type
	/// </summary>
	public class VK_Data
	{
		public string Key { get; private set; }
		public VK_DATA_TYPE Type { get; private set; }
		/// <summary>
		/// Val holds the boxed value. PackAppend unboxes it with the exact type that matches Type,
		/// so a three-argument call that pairs, say, a boxed int with VK_DATA_LONG succeeds here
		/// but throws InvalidCastException when packed.
		/// </summary>
		public Object Val { get; private set; }

		/// <summary>
		/// constructors
		/// </summary>
		public VK_Data(String key, VK_DATA_TYPE type, Object val)
		{
			Key = key;
			Type = type;
			Val = val;
		}

		/// <summary>
		/// With typed val, VK_Data class will identify the type automatically
		/// </summary>
		public VK_Data(String key, String val) :
			this(key, VK_DATA_TYPE.VK_DATA_STR_UT8, val)
		{ }
		/// <summary>
		/// A true flag selects Shift-JIS and false selects UTF-8. No typed overload produces
		/// VK_DATA_STR_ASC; only the three-argument constructor can.
		/// </summary>
		public VK_Data(String key, String val, bool isShiftJis) :
			this(key, isShiftJis ? VK_DATA_TYPE.VK_DATA_STR_SJ : VK_DATA_TYPE.VK_DATA_STR_UT8, val)
		{ }
		public VK_Data(String key, bool val) :
			this(key, VK_DATA_TYPE.VK_DATA_BOOL, val)
		{ }
		public VK_Data(String key, Char val) :
			this(key, VK_DATA_TYPE.VK_DATA_CHAR, val)
		{ }
		public VK_Data(String key, short val) :
			this(key, VK_DATA_TYPE.VK_DATA_SHORT, val)
		{ }
		public VK_Data(String key, ushort val) :
			this(key, VK_DATA_TYPE.VK_DATA_USHORT, val)
		{ }
		public VK_Data(String key, int val) :
			this(key, VK_DATA_TYPE.VK_DATA_INT, val)
		{ }
		public VK_Data(String key, uint val) :
			this(key, VK_DATA_TYPE.VK_DATA_UINT, val)
		{ }
		public VK_Data(String key, long val) :
			this(key, VK_DATA_TYPE.VK_DATA_LONG, val)
		{ }
		public VK_Data(String key, ulong val) :
			this(key, VK_DATA_TYPE.VK_DATA_ULONG, val)
		{ }
		public VK_Data(String key, float val) :
			this(key, VK_DATA_TYPE.VK_DATA_FLOAT, val)
		{ }
		public VK_Data(String key, double val) :
			this(key, VK_DATA_TYPE.VK_DATA_DOUBLE, val)
		{ }
		public VK_Data(String key, TimeSpan val) :
			this(key, VK_DATA_TYPE.VK_DATA_TIMESPAN, val)
		{ }
		public VK_Data(String key, DateTime val) :
			this(key, VK_DATA_TYPE.VK_DATA_DATETIME, val)
		{ }
		public VK_Data(String key, byte val) :
			this(key, VK_DATA_TYPE.VK_DATA_BYTE, val)
		{ }
		public VK_Data(String key, byte[] val) :
			this(key, VK_DATA_TYPE.VK_DATA_ARRAY, val)
		{ }
		public VK_Data(String key, VL_Data val) :
			this(key, VK_DATA_TYPE.VK_DATA_VLDATA, val)
		{ }
		public VK_Data(String key, decimal val) :
			this(key, VK_DATA_TYPE.VK_DATA_DECIMAL, val)
		{ }

		/// <summary>
		/// constructor from VL_Data
		/// </summary>
		public VK_Data(VL_Data vd, bool readFromBeginning)
		{
			// The parameterless UnpackData call is made only when readFromBeginning is true. The
			// one-argument constructor passes true, so callers already positioned inside the image
			// must pass false.
			if (readFromBeginning) vd.UnpackData();
			String ky;
			vd.UnpackData(out ky);
			byte tp;
			vd.UnpackData(out tp); // type id
			Key = ky;
			// Type is cast from the raw byte before the switch. An id with no case reaches default
			// and throws, so no object is returned with an unsupported type.
			Type = (VK_DATA_TYPE)tp;
			switch ((VK_DATA_TYPE)tp)
			{
				case VK_DATA_TYPE.VK_DATA_STR_ASC:
						String ascVal;
						// The type id alone chooses the text encoding, and PackAppend uses the
						// same mapping. A string must therefore be read back with the encoding its
						// tag names, or the text will not survive the round trip.
						vd.UnpackData(Encoding.ASCII, out ascVal);
						Val = ascVal;
						break;
				case VK_DATA_TYPE.VK_DATA_STR_SJ:
						String sjVal;
						vd.UnpackData(Encoding.GetEncoding("Shift_JIS"), out sjVal);
						Val = sjVal;
						break;
				case VK_DATA_TYPE.VK_DATA_STR_UT8:
						String ut8Val;
						vd.UnpackData(Encoding.UTF8, out ut8Val);
						Val = ut8Val;
						break;
				case VK_DATA_TYPE.VK_DATA_BOOL:
						bool bVal;
						vd.UnpackData(out bVal);
						Val = bVal;
						break;
				case VK_DATA_TYPE.VK_DATA_CHAR:
						Char cVal;
						vd.UnpackData(out cVal);
						Val = cVal;
						break;
				case VK_DATA_TYPE.VK_DATA_SHORT:
						short sVal;
						vd.UnpackData(out sVal);
						Val = sVal;
						break;
				case VK_DATA_TYPE.VK_DATA_USHORT:
						ushort usVal;
						vd.UnpackData(out usVal);
						Val = usVal;
						break;
				case VK_DATA_TYPE.VK_DATA_INT:
						int iVal;
						vd.UnpackData(out iVal);
						Val = iVal;
						break;
				case VK_DATA_TYPE.VK_DATA_UINT:
						uint uiVal;
						vd.UnpackData(out uiVal);
						Val = uiVal;
						break;
				case VK_DATA_TYPE.VK_DATA_LONG:
						long lVal;
						vd.UnpackData(out lVal);
						Val = lVal;
						break;
				case VK_DATA_TYPE.VK_DATA_ULONG:
						ulong ulVal;
						vd.UnpackData(out ulVal);
						Val = ulVal;
						break;
				case VK_DATA_TYPE.VK_DATA_FLOAT:
						float fVal;
						vd.UnpackData(out fVal);
						Val = fVal;
						break;
				case VK_DATA_TYPE.VK_DATA_DOUBLE:
						double dVal;
						vd.UnpackData(out dVal);
						Val = dVal;
						break;
				case VK_DATA_TYPE.VK_DATA_TIMESPAN:
						TimeSpan tsVal;
						vd.UnpackData(out tsVal);
						Val = tsVal;
						break;
				case VK_DATA_TYPE.VK_DATA_DATETIME:
						DateTime dtVal;
						vd.UnpackData(out dtVal);
						Val = dtVal;
						break;
				case VK_DATA_TYPE.VK_DATA_BYTE:
						byte bytVal;
						vd.UnpackData(out bytVal);
						Val = bytVal;
						break;
				case VK_DATA_TYPE.VK_DATA_ARRAY:
						byte[] aryVal;
						vd.UnpackData(out aryVal);
						Val = aryVal;
						break;
				case VK_DATA_TYPE.VK_DATA_VLDATA:
						VL_Data vlVal;
						vd.UnpackData(out vlVal);
						Val = vlVal;
						break;
				case VK_DATA_TYPE.VK_DATA_DECIMAL:
						decimal dcVal;
						vd.UnpackData(out dcVal);
						Val = dcVal;
						break;
				default:
						throw new Exception(String.Format("Unsupported type {0}", tp));
			}
		}

		/// <summary>
		/// Same as passing true, so the parameterless UnpackData runs before the key is read.
		/// </summary>
		public VK_Data(VL_Data vd)
			: this(vd, true)
		{ }

		// Calculate length required to store as member of VL_Data
		public uint Len_VLdata()
		{
			uint ret;

			// The value's share is computed per type. VL_Data adds 4 to DatLen, and byte arrays
			// add 4 to the estimated image size. Shift-JIS and UTF-8 use the encoded byte count
			// plus 2, while ASCII and all other types use EstimateImageSize alone. For example,
			// UTF-8 "abc" counts 3 + 2 = 5 bytes.
			switch (Type)
			{
				case VK_DATA_TYPE.VK_DATA_VLDATA:
						{
							ret = ((VL_Data)Val).DatLen + 4;
							break;
						}
				case VK_DATA_TYPE.VK_DATA_ARRAY:
						ret = (uint)(VL_Data.EstimateImageSize(Val) + 4);
						break;
				case VK_DATA_TYPE.VK_DATA_STR_ASC:
						ret = (uint)VL_Data.EstimateImageSize(Val);
						break;
				case VK_DATA_TYPE.VK_DATA_STR_SJ:
						ret = (uint)(Encoding.GetEncoding("Shift_JIS").GetByteCount((string)Val) + 2);
						break;
				case VK_DATA_TYPE.VK_DATA_STR_UT8:
						ret = (uint)(Encoding.UTF8.GetByteCount((string)Val) + 2);
						break;
				default:
						ret = (uint)VL_Data.EstimateImageSize(Val);
						break;
			}
			// Key size and the one type byte are added after the value. For UTF-8 "abc" the total
			// is 5 + EstimateImageSize(Key) + 1.
			ret += (uint)VL_Data.EstimateImageSize(Key);
			ret += 1;  // type byte
			return ret;
		}

		// pack to the image
		public VL_Data Pack()
		{
			// The buffer is sized from Len_VLdata, so any change to what PackAppend writes for a
			// type needs a matching change in Len_VLdata.
			uint bsz = Len_VLdata();
			VL_Data ret = new VL_Data(bsz);
			PackAppend(ret);
			return ret;
		}
		public void PackAppend(VL_Data vd)
		{
			// Key, type byte, then value is the same order the reading constructor unpacks in.
			// Changing it breaks reading packed data back.
			vd.PackData(Key);
			vd.PackData((byte)Type);

			switch (Type)
			{
				case VK_DATA_TYPE.VK_DATA_ARRAY:
						vd.DumpImage();
						vd.PackData((byte[])Val, ((byte[])Val).Length);
						break;
				case VK_DATA_TYPE.VK_DATA_BOOL:
						{
							vd.PackData((bool)Val);
							break;
						}
				case VK_DATA_TYPE.VK_DATA_CHAR:
						vd.PackData((Char)Val);
						break;
				case VK_DATA_TYPE.VK_DATA_SHORT:
						vd.PackData((short)Val);
						break;
				case VK_DATA_TYPE.VK_DATA_USHORT:
						vd.PackData((ushort)Val);
						break;
				case VK_DATA_TYPE.VK_DATA_INT:
						vd.PackData((int)Val);
						break;
				case VK_DATA_TYPE.VK_DATA_UINT:
						vd.PackData((uint)Val);
						break;
				case VK_DATA_TYPE.VK_DATA_LONG:
						vd.PackData((long)Val);
						break;
				case VK_DATA_TYPE.VK_DATA_ULONG:
						vd.PackData((ulong)Val);
						break;
				case VK_DATA_TYPE.VK_DATA_FLOAT:
						vd.PackData((float)Val);
						break;
				case VK_DATA_TYPE.VK_DATA_DOUBLE:
						vd.PackData((double)Val);
						break;
				case VK_DATA_TYPE.VK_DATA_TIMESPAN:
						vd.PackData((TimeSpan)Val);
						break;
				case VK_DATA_TYPE.VK_DATA_DATETIME:
						vd.PackData((DateTime)Val);
						break;
				case VK_DATA_TYPE.VK_DATA_BYTE:
						vd.PackData((byte)Val);
						break;
				case VK_DATA_TYPE.VK_DATA_STR_ASC:
						vd.PackData((String)Val, Encoding.ASCII);
						break;
				case VK_DATA_TYPE.VK_DATA_STR_SJ:
						vd.PackData((String)Val, Encoding.GetEncoding("Shift_JIS"));
						break;
				case VK_DATA_TYPE.VK_DATA_STR_UT8:
						vd.PackData((String)Val, Encoding.UTF8);
						break;
				case VK_DATA_TYPE.VK_DATA_VLDATA:
						vd.PackData((VL_Data)Val);
						break;
				case VK_DATA_TYPE.VK_DATA_DECIMAL:
						vd.PackData((decimal)Val);
						break;					
				default:
						// Reached when Type came from the three-argument constructor with a value
						// outside the listed tags.
						throw new ArgumentException(String.Format("Unsupported type {0}", Type));
			}
		}
		public void Dump()
		{
			// Writes to standard output, with Val formatted by its own ToString.
			Console.WriteLine("VK_Data {0} Key={1} Val={2}", Type, Key, Val);
		}
	}
}
