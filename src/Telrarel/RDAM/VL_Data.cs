using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Telrarel.RDAM
{
	/// <summary>
	/// Length-prefixed byte record: a 4-byte UInt32 length header followed by DatLen payload bytes,
	/// packed and read sequentially through currPos.
	/// </summary>
	public class VL_Data
	{
		public UInt32 DatLen { get; private set; }
		/// <summary>
		/// Total byte image of this VL_Data.
		/// 4 bytes (initial 4 bytes) means 'Length of Image',
		/// that means, a logical length of the Image excludes the
		/// initial 4-bytes;
		/// </summary>
		public Byte[] Image {
			get { return image; }
			set {
				this.image = value;
				// An image of 4 bytes or fewer gives DatLen 0; the header inside the image is not
				// rewritten here.
				this.DatLen = (UInt32)(value.Length > hdrLen ? value.Length - hdrLen : 0);
			}
		}
		private const Int32 hdrLen = 4;
		private Byte[] image;
		private UInt32 currPos;
        private bool unpackOK;


        public VL_Data() { DatLen = 0; }

		/// <summary>
		/// Constructor with allocation a byte aray which is exact given
		/// by the parameter, byteSize
		/// </summary>
		/// <param name="byteSize">byte size in this VL_Data. The initial 
		/// 4 bytes length indicator will be excluded.</param>
		public VL_Data(UInt32 byteSize) {
			DatLen = byteSize;
			// The header is written on construction, so currPos starts at 4 and packing follows
			// it.
			image = new Byte[DatLen + hdrLen];
			Byte[] data = BitConverter.GetBytes(DatLen);
			for (currPos = 0; currPos < data.Length; currPos++)
				image[currPos] = data[currPos];
		}

		/// <summary>
		/// Constructor with allocation the byte image and set filled 
		/// with the parameter dat
		/// </summary>
		public VL_Data(Byte[] dat) : this((UInt32)dat.Length) {
			Int32 i = 0;
			while (i < dat.Length) {
				image[currPos] = dat[i];
				i++; currPos++;
			}
		}

		/// <summary>
		/// Constructor with partial copying the parameter array with
		/// offset
		/// </summary>
		/// <param name="dat">source byte[] array</param>
		/// <param name="offset">copy from(offset)</param>
		/// <param name="length">copy length</param>
		public VL_Data(Byte[] dat, Int32 offset, Int32 length) : this((UInt32)length) {
			int i = 0;
			for (; i<length; i++) {
				// Source bytes past the end of dat are filled with zero up to length.
				if (i + offset >= dat.Length)
					break; // fill the tail by 0
				image[currPos] = dat[i + offset];
				currPos++;
			}
			for (; i<length; i++) {
				image[currPos] = 0;
				currPos++;
			}
		}
		#region Pack methods
		public void PackData(Byte[] dat) {
			// Bounds include the 4-byte header, since currPos counts from the start of the image.
			if (currPos + dat.Length > (DatLen + hdrLen))
				throw new ArgumentOutOfRangeException("dat", "length of byte[] dat is too long");
			int i = 0;
			while (i < dat.Length) {
				image[currPos] = dat[i];
				i++; currPos++;
			}
		}

		/// <summary>
		/// Pack specified length data from a source dat; zero padding
		/// if the length of source is shorter than specified length.
		/// </summary>
		/// <param name="dat">source data</param>
		/// <param name="len">specified length</param>
		public void PackData(Byte[] dat, Int32 len) {
			// sanity check
			if (currPos + hdrLen + len > (DatLen + hdrLen)) // the 4-byte len, then len bytes
				throw new ArgumentOutOfRangeException("len", "len is too long");
			// put len
			PackData((UInt32)len);

			// write till len, padded by 0 if necessary.
			int i = 0;
			for (; i < len; i++) {
				if (i >= dat.Length)
					break;
				image[currPos] = dat[i];
				currPos++;
			}
			for (; i < len; i++) {
				image[currPos] = 0;
				currPos++;
			}
		}

		public void PackData(Byte dat) {
			if (currPos + 1 > (DatLen + hdrLen))
				throw new ArgumentOutOfRangeException("dat", "byte data exceeded the limit");
			image[currPos++] = dat;
		}
		/// <summary>
		/// Packing string
		/// </summary>
		/// <param name="str">packing string</param>
		/// <param name="enc">encoding of the string</param>
		public void PackData(String str, Encoding enc) {
			Byte[] str_byte = enc.GetBytes(str);
			// String prefix is UInt16, so an encoded string over 65535 bytes cannot be packed.
			if (str_byte.Length > UInt16.MaxValue)
				throw new ArgumentOutOfRangeException("str", "encoded string is too long");
			Byte[] len_data = BitConverter.GetBytes((UInt16)str_byte.Length);
			this.PackData(len_data);
			this.PackData(str_byte);
		}
		/// <summary>
		/// Packing string with default UTF-8 Encoding 
		/// </summary>
		/// <param name="str">packing string</param>
		public void PackData(String str) {
			PackData(str, Encoding.UTF8);
		}
		/// <summary>
		/// Packing ASCII string without length indication.
		/// This length <c><paramref name="len"/></c> must exactly the same as <c><paramref name="str"/></c>
		/// </summary>
		/// <param name="str">ASCII string</param>
		public void PackData(String str, Int32 len) {
			Byte[] str_byte = Encoding.ASCII.GetBytes(str);
			if (str_byte.Length != len)
				throw new ArgumentException("Length of <str> must exactly be <len>");
			this.PackData(str_byte);
		}

		public void PackData(Boolean obj) {
			Byte[] dat = BitConverter.GetBytes(obj);
			this.PackData(dat);
		}
		public void PackData(Char obj) {
			Byte[] dat = BitConverter.GetBytes(obj);
			this.PackData(dat);
		}
		public void PackData(Int16 obj) {
			Byte[] dat = BitConverter.GetBytes(obj);
			this.PackData(dat);
		}
		public void PackData(UInt16 obj) {
			Byte[] dat = BitConverter.GetBytes(obj);
			this.PackData(dat);
		}
		public void PackData(Int32 obj) {
			Byte[] dat = BitConverter.GetBytes(obj);
			this.PackData(dat);
		}
		public void PackData(UInt32 obj) {
			Byte[] dat = BitConverter.GetBytes(obj);
			this.PackData(dat);
		}
		public void PackData(Single obj) {
			Byte[] dat = BitConverter.GetBytes(obj);
			this.PackData(dat);
		}
		public void PackData(Double obj) {
			Byte[] dat = BitConverter.GetBytes(obj);
			this.PackData(dat);
		}
		public void PackData(Int64 obj) {
			Byte[] dat = BitConverter.GetBytes(obj);
			this.PackData(dat);
		}
		public void PackData(UInt64 obj) {
			Byte[] dat = BitConverter.GetBytes(obj);
			this.PackData(dat);
		}
		/// <summary>
		/// Stored as total seconds in a Double, not ticks.
		/// </summary>
		public void PackData(TimeSpan obj) {
			Byte[] dat = BitConverter.GetBytes(obj.TotalSeconds);
			this.PackData(dat);
		}
		public void PackData(DateTime obj) {
			Byte[] dat = BitConverter.GetBytes(obj.ToBinary());
			this.PackData(dat);
		}
		public void PackData(VL_Data obj) {
			this.PackData(obj.Image);
		}
		public void PackData(Decimal obj) {
			byte[] dat = GetBytes(obj);
			this.PackData(dat);
		}
		#endregion

		/// <summary>
		/// Decimal is stored as its four Int32 parts in native byte order, 16 bytes in total.
		/// </summary>
		public static Decimal ToDecimal(byte[] bytes, int pos) {
			Int32[] bits = new Int32[4];
			Buffer.BlockCopy(bytes, pos, bits, 0, 16);
			return new Decimal(bits);
		}
		public static byte[] GetBytes(decimal d) {
			byte[] bytes = new byte[16];
			int[] bits = Decimal.GetBits(d);
			Buffer.BlockCopy(bits, 0, bytes, 0, 16);
			return bytes;
		}

		/// <summary>
		/// Must be called before any typed read: it rewinds to the start, checks the header against
		/// DatLen and enables reading.
		/// </summary>
		public void UnpackData() {
			this.currPos = 0;
			UInt32 len = BitConverter.ToUInt32(this.image, (int)this.currPos);
			this.currPos += hdrLen;
			if (len != this.DatLen)
				throw new InvalidDataException("Inconsistent image data size");
            this.unpackOK = true;
		}

		#region Unpack methods
		/// <summary>
		/// Unpacking string with encoding
		/// </summary>
		public void UnpackData(Encoding enc, out String ret) {
            if (!this.unpackOK)
                throw new System.InvalidOperationException("Need reset of UnpackData");
			UInt16 strLen;
			this.UnpackData(out strLen);
			ret = enc.GetString(this.image, (int)this.currPos, strLen);
			// The bounds check runs after GetString, which itself throws first on overrun.
			if ((this.currPos += strLen) > this.image.Length)
				throw new ArgumentOutOfRangeException("len", "currPos over the length of the image data");
		}

		/// <summary>
		/// Unpacking string with default UTF-8 Encoding
		/// </summary>
		public void UnpackData(out String ret) {
			UnpackData(Encoding.UTF8, out ret);
		}

		/// <summary>
		/// Unpacking ASCII string with length
		/// </summary>
		/// <param name="len">length of ASCII string, in datum</param>
		public void UnpackData(Int32 len, out String ret) {
			// Does not check the unpackOK flag, unlike the other readers.
			ret = Encoding.ASCII.GetString(this.image, (int)this.currPos, len);
			if ((this.currPos += (uint)len) > this.image.Length)
				throw new ArgumentOutOfRangeException("len", "currPos over the length of the image data");
		}

		/// <summary>
		/// Unpacking a byte array image of specified length
		/// </summary>
		/// <param name="len">length of byte array in datum</param>
		public void UnpackData(Int32 len, ref Byte[] ret) {
            if (!unpackOK)
                throw new InvalidOperationException("Need reset of UnpackData");
			if (ret == null)
				throw new ArgumentNullException("ret", "byte[] ret must be constructed");
			int i_ul = 0;
			while (i_ul < len) {
				ret[i_ul] = this.image[currPos];
				// The check runs after the read, so indexing throws before it can trigger.
				if (this.currPos > this.image.Length)
					throw new ArgumentOutOfRangeException("len", "currPos over the length of the image data");
				i_ul++; currPos++;
			}
		}

		/// <summary>
		/// Unpacking byte array with native length indication
		/// </summary>
		public void UnpackData(out Byte[] ret) {
			// Byte array with a UInt32 length prefix; the length is checked against the remaining
			// bytes before allocating.
			UInt32 len0; this.UnpackData(out len0);
			if (len0 > this.image.Length - this.currPos)
				throw new ArgumentOutOfRangeException("ret", "currPos over the length of the image data");
			ret = new Byte[len0];
			int i_ul = 0;
			while (i_ul < len0) {
				ret[i_ul] = this.image[currPos];
				if (this.currPos > this.image.Length)
					throw new ArgumentOutOfRangeException("ret", "currPos over the length of the image data");
				i_ul++; currPos++;
			}
		}

		/// <summary>
		/// Unpacking byte array with UInt16 length indication
		/// </summary>
		public void UnpackData2(out Byte[] ret) {
			// Same as the UInt32-prefixed form but with a 2-byte length.
			UInt16 len0; this.UnpackData(out len0);
			if (len0 > this.image.Length - this.currPos)
				throw new ArgumentOutOfRangeException("ret", "currPos over the length of the image data");
			ret = new Byte[len0];
			int i_ul = 0;
			while (i_ul < len0) {
				ret[i_ul] = this.image[currPos];
				if (this.currPos > this.image.Length)
					throw new ArgumentOutOfRangeException("ret", "currPos over the length of the image data");
				i_ul++; currPos++;
			}
		}

		/// <summary>
		/// Advances the cursor past sz bytes; throws if that moves beyond the image end.
		/// </summary>
		private void UnpackData_chk(Int32 sz) {
			if ((this.currPos += (uint)sz) > this.image.Length)
				throw new ArgumentOutOfRangeException("ret", "currPos over the length of the image data");
		}

		public void UnpackData(out Byte ret)
		{
			// sanity check
            if (!this.unpackOK)
                throw new System.InvalidOperationException("Need reset of UnpackData");
            ret = this.image[this.currPos];
			this.UnpackData_chk(1);
		}

		public void UnpackData(out Boolean ret)
		{
			// sanity check
            if (!this.unpackOK)
                throw new System.InvalidOperationException("Need reset of UnpackData");
			ret = BitConverter.ToBoolean(this.image, (int)this.currPos);
			this.UnpackData_chk(1);
		}
		public void UnpackData(out Char ret)
		{
			// sanity check
            if (!this.unpackOK)
                throw new System.InvalidOperationException("Need reset of UnpackData");
            ret = BitConverter.ToChar(this.image, (int)this.currPos);
			this.UnpackData_chk(2);
		}
		/// <summary>
		/// Unpacking 16-bit signed integer
		/// </summary>
		public void UnpackData(out Int16 ret)
		{
			// sanity check
            if (!this.unpackOK)
                throw new System.Exception("Need reset of UnpackData");
            ret = BitConverter.ToInt16(this.image, (int)this.currPos);
			this.UnpackData_chk(2);
		}
		/// <summary>
		/// Unpacking 16-bit unsigned integer
		/// </summary>
		public void UnpackData(out UInt16 ret)
		{
			// sanity check
            if (!this.unpackOK)
                throw new System.InvalidOperationException("Need reset of UnpackData");
            ret = BitConverter.ToUInt16(this.image, (int)this.currPos);
			this.UnpackData_chk(2);
		}
		/// <summary>
		/// Unpacking 32-bit signed integer
		/// </summary>
		public void UnpackData(out Int32 ret)
		{
			// sanity check
            if (!this.unpackOK)
                throw new System.InvalidOperationException("Need reset of UnpackData");
            ret = BitConverter.ToInt32(this.image, (int)this.currPos);
			this.UnpackData_chk(4);
		}
		/// <summary>
		/// Unpacking 32-bit unsigned integer
		/// </summary>
		public void UnpackData(out UInt32 ret)
		{
			// sanity check
            if (!this.unpackOK)
                throw new System.InvalidOperationException("Need reset of UnpackData");
            ret = BitConverter.ToUInt32(this.image, (int)this.currPos);
			this.UnpackData_chk(4);
		}

		public void UnpackData(out Int64 ret)
		{
			// sanity check
            if (!this.unpackOK)
                throw new System.InvalidOperationException("Need reset of UnpackData");
            ret = BitConverter.ToInt64(this.image, (int)this.currPos);
			this.UnpackData_chk(8);
		}
		public void UnpackData(out UInt64 ret)
		{
			// sanity check
            if (!this.unpackOK)
                throw new System.InvalidOperationException("Need reset of UnpackData");
            ret = BitConverter.ToUInt64(this.image, (int)this.currPos);
			this.UnpackData_chk(8);
		}
		public void UnpackData(out Single ret)
		{
			// sanity check
            if (!this.unpackOK)
                throw new System.InvalidOperationException("Need reset of UnpackData");
            ret = BitConverter.ToSingle(this.image, (int)this.currPos);
			this.UnpackData_chk(4);
		}
		public void UnpackData(out Double ret)
		{
			// sanity check
            if (!this.unpackOK)
                throw new System.InvalidOperationException("Need reset of UnpackData");
            ret = BitConverter.ToDouble(this.image, (int)this.currPos);
			this.UnpackData_chk(8);
		}

		public void UnpackData(out TimeSpan ret)
		{
			// sanity check
            if (!this.unpackOK)
                throw new System.InvalidOperationException("Need reset of UnpackData");
            ret = TimeSpan.FromSeconds(BitConverter.ToDouble(this.image, (int)this.currPos));
			this.UnpackData_chk(8);
		}
		public void UnpackData(out DateTime ret)
		{
			// sanity check
            if (!this.unpackOK)
                throw new System.InvalidOperationException("Need reset of UnpackData");
            ret = DateTime.FromBinary(BitConverter.ToInt64(this.image, (int)this.currPos));
			this.UnpackData_chk(8);
		}
		public void UnpackData(out VL_Data ret)
		{
			// sanity check
            if (!this.unpackOK)
                throw new System.InvalidOperationException("Need reset of UnpackData");
            UInt32 len;
			this.UnpackData(out len);
			// The nested record keeps its own header, so the cursor steps back and the header is
			// copied along with the payload.
			this.currPos -= hdrLen; // get back 4 bytes
			if (len + hdrLen > this.image.Length - this.currPos)
				throw new ArgumentOutOfRangeException("ret", "currPos over the length of the image data");
			ret = new VL_Data(len);
			Byte[] dbuft = new Byte[len + hdrLen]; // may be a bit over
			this.UnpackData((int)len + hdrLen, ref dbuft);
			ret.Image = dbuft;
		}
		public void UnpackData(out Decimal ret)
		{
			// sanity check
            if (!this.unpackOK)
                throw new System.InvalidOperationException("Need reset of UnpackData");
			ret = VL_Data.ToDecimal(this.image, (int)this.currPos);
			this.UnpackData_chk(16);
		}
		#endregion

		/// <summary>
		/// Remaining bytes left in the image byte[]
		/// </summary>
		public Int32 RemainByte() { return this.image.Length - (int)this.currPos; }

		/// <summary>
		/// estimate maximum image size of specified data
		/// </summary>
		public static Int32 EstimateImageSize(params object[] dat) {
			// Matches the pack formats: strings count the UTF-8 bytes plus the 2-byte prefix; byte
			// arrays count no prefix. Nested VL_Data is not accepted.
			Int32 sz = 0;
			for(Int32 i_ul=0; i_ul<dat.Length; i_ul++){
				if (dat[i_ul] is String)
					sz += Encoding.UTF8.GetBytes((string)dat[i_ul]).Length + 2;
				else if (dat[i_ul] is Byte[])
					sz += ((Byte[])dat[i_ul]).Length;
				else if (dat[i_ul] is Boolean)
					sz += 1;
				else if (dat[i_ul] is Char)
					sz += 2;
				else if (dat[i_ul] is Int16 || dat[i_ul] is UInt16)
					sz += 2;
				else if (dat[i_ul] is Int32 || dat[i_ul] is UInt32)
					sz += 4;
				else if (dat[i_ul] is Int64 || dat[i_ul] is UInt64)
					sz += 8;
				else if (dat[i_ul] is Single)
					sz += 4;
				else if (dat[i_ul] is Double)
					sz += 8;
				else if (dat[i_ul] is Byte)
					sz += 1;
				else if (dat[i_ul] is TimeSpan)
					sz += 8;
				else if (dat[i_ul] is DateTime)
					sz += 8;
				else if (dat[i_ul] is Decimal)
					sz += 16;
				else
					throw new NotSupportedException("unable to treat the data type dat");
			}
			return sz;
		}

		/// <summary>
		/// dump whole image for debugging
		/// </summary>
		public void DumpImage() {
			Console.WriteLine("DumpImage, Length={0}, SizeField={1}", image.Length, BitConverter.ToUInt32(image, 0));
			Console.WriteLine(" {0}", BitConverter.ToString(image));
		}
	}
}
