namespace Telrarel.RDAM
{
    using System;

    /// <summary>mudAry->1DAry ArrayExpander, or 1DAry->mudAry ArrayReassembler</summary>
    public class XDS_ArrayExpander
    {
        /// <summary>expand a multi-dimensional int array into a 1-D one</summary>
        /// <param name="mudAry">int array to expand</param>
        /// <returns>expanded 1-D int array</returns>
        public static int[] ArrayExpandInt(Array mudAry)
        {
            // The result length equals the total element count of every dimension. Elements are
            // copied through GetValue/SetValue, so the source element type must be assignable to
            // int.
            int[] xpAry = new int[mudAry.Length];
            execArrayExpand(mudAry, xpAry);
            return xpAry;
        }

        /// <summary>expand a multi-dimensional long array into a 1-D one</summary>
        /// <param name="mudAry">long array to expand</param>
        /// <returns>expanded 1-D long array</returns>
        public static long[] ArrayExpandLong(Array mudAry)
        {
            long[] xpAry = new long[mudAry.Length];
            execArrayExpand(mudAry, xpAry);
            return xpAry;
        }

        /// <summary>expand a multi-dimensional float array into a 1-D one</summary>
        /// <param name="mudAry">float array to expand</param>
        /// <returns>expanded 1-D flaot array</returns>
        public static float[] ArrayExpandFloat(Array mudAry)
        {
            float[] xpAry = new float[mudAry.Length];
            execArrayExpand(mudAry, xpAry);
            return xpAry;
        }

        /// <summary>expand a multi-dimensional double array into a 1-D one</summary>
        /// <param name="mudAry">double array to expand</param>
        /// <returns>expanded 1-D double array</returns>
        public static double[] ArrayExpandDouble(Array mudAry)
        {
            double[] xpAry = new double[mudAry.Length];
            execArrayExpand(mudAry, xpAry);
            return xpAry;
        }

        /// <summary>expand a multi-dimensional string array into a 1-D one</summary>
        /// <param name="mudAry">string array to expand</param>
        /// <returns>expanded 1-D string array</returns>
        public static string[] ArrayExpandString(Array mudAry)
        {
            string[] xpAry = new string[mudAry.Length];
            execArrayExpand(mudAry, xpAry);
            return xpAry;
        }

        /// <summary>expand a multi-dimensional object array into a 1-D one</summary>
        /// <param name="mudAry">object array to expand</param>
        /// <returns>expanded 1-D object array</returns>
        public static object[] ArrayExpandObject(Array mudAry)
        {
            // Value-type elements are boxed into the object array.
            object[] xpAry = new object[mudAry.Length];
            execArrayExpand(mudAry, xpAry);
            return xpAry;
        }

        /// <summary>expand a mudAry into xdAry in comatible manner</summary>
        /// <param name="mudAry">multi-dimensional array to expand</param>
        /// <param name="retAry">expanded 1-D array</param>
        private static void execArrayExpand(Array mudAry, Array retAry)
        {
            int[] idx = new int[mudAry.Rank];
            int[] idxDimMul = new int[mudAry.Rank];
            // Row-major strides: the last index varies fastest. For dims (2,3,4) the multipliers
            // are (12,4,1), so element [1,2,3] lands at 1*12 + 2*4 + 3 = 23.
            idxDimMul[mudAry.Rank - 1] = 1;
            for (int d = mudAry.Rank - 1; d > 0; d--)
            {
                idxDimMul[d - 1] = idxDimMul[d] * mudAry.GetLength(d);
            }

            // The recursion starts at dimension 0 with an all-zero index vector. That vector is
            // reused and overwritten in place at every level, so it must not be kept between
            // elements.
            setExpandedArrayValue(mudAry, retAry, idx, 0, idxDimMul);
        }

        /// <summary>expand a mudAry into xdAry in comatible manner</summary>
        /// <param name="mudAry">multi-dimensional array to expand</param>
        /// <param name="retAry">expanded 1-D array</param>
        /// <param name="accNdx">accumurate index of the mudAry</param>
        /// <param name="accDim">current dimension of the mudAry from which decrements</param>
        /// <param name="strNdxBase">base array of starting index along the dimension</param>
        private static void setExpandedArrayValue(Array mudAry, Array retAry, int[] accNdx, int accDim, int[] strNdxBase)
        {
            // An array with any zero-length dimension never reaches the innermost level and leaves
            // retAry untouched. This matches its zero Length.
            for (int x = 0; x < mudAry.GetLength(accDim); x++)
            {
                accNdx[accDim] = x;
                if (accDim == mudAry.Rank - 1)
                {
                    int pos = 0;
                    for (int d = 0; d < mudAry.Rank; d++)
                    {
                        // This sums each index times its stride to get the flat position. It must
                        // use the same strides as execArrayReassemble so that expand and
                        // reassemble are exact inverses.
                        pos += strNdxBase[d] * accNdx[d];
                    }
                    retAry.SetValue(mudAry.GetValue(accNdx), pos);
                }
                else
                {
                    setExpandedArrayValue(mudAry, retAry, accNdx, accDim + 1, strNdxBase);
                }
            }
        }

        /// <summary>reassemble an inteprted 1DAry into a mudAry</summary>
        /// <param name="xpdAry">interpted 1DAry to reassemble</param>
        /// <param name="dim">an array of dimensional numbers</param>
        /// <returns>reassembled multi-dim. intarray</returns>
        public static Array ArrayReassemble(int[] xpdAry, int[] dim)
        {
            Array ra = createArrayInstance(typeof(int), dim);
            execArrayReassemble(xpdAry, ra, dim);
            return ra;
        }

        /// <summary>reassemble an inteprted 1DAry into a mudAry</summary>
        /// <param name="xpdAry">interpted 1DAry to reassemble</param>
        /// <param name="dim">an array of dimensional numbers</param>
        /// <returns>reassembled multi-dim. long array</returns>
        public static Array ArrayReassemble(long[] xpdAry, int[] dim)
        {
            Array ra = createArrayInstance(typeof(long), dim);
            execArrayReassemble(xpdAry, ra, dim);
            return ra;
        }

        /// <summary>reassemble an inteprted 1DAry into a mudAry</summary>
        /// <param name="xpdAry">interpted 1DAry to reassemble</param>
        /// <param name="dim">an array of dimensional numbers</param>
        /// <returns>reassembled multi-dim. float array</returns>
        public static Array ArrayReassemble(float[] xpdAry, int[] dim)
        {
            Array ra = createArrayInstance(typeof(float), dim);
            execArrayReassemble(xpdAry, ra, dim);
            return ra;
        }

        /// <summary>reassemble an inteprted 1DAry into a mudAry</summary>
        /// <param name="xpdAry">interpted 1DAry to reassemble</param>
        /// <param name="dim">an array of dimensional numbers</param>
        /// <returns>reassembled multi-dim. double array</returns>
        public static Array ArrayReassemble(double[] xpdAry, int[] dim)
        {
            Array ra = createArrayInstance(typeof(double), dim);
            execArrayReassemble(xpdAry, ra, dim);
            return ra;
        }

        /// <summary>reassemble an inteprted 1DAry into a mudAry</summary>
        /// <param name="xpdAry">interpted 1DAry to reassemble</param>
        /// <param name="dim">an array of dimensional numbers</param>
        /// <returns>reassembled multi-dim. string array</returns>
        public static Array ArrayReassemble(string[] xpdAry, int[] dim)
        {
            Array ra = createArrayInstance(typeof(string), dim);
            execArrayReassemble(xpdAry, ra, dim);
            return ra;
        }

        /// <summary>reassemble an inteprted 1DAry into a mudAry</summary>
        /// <param name="xpdAry">interpted 1DAry to reassemble</param>
        /// <param name="dim">an array of dimensional numbers</param>
        /// <returns>reassembled multi-dim. object array</returns>
        public static Array ArrayReassemble(object[] xpdAry, int[] dim)
        {
            Array ra = createArrayInstance(typeof(object), dim);
            execArrayReassemble(xpdAry, ra, dim);
            return ra;
        }

        /// <summary>reassemble an inteprted 1DAry into a mudAry</summary>
        /// <param name="xpdAry">interpted 1DAry to reassemble</param>
        /// <param name="dim">an array of nullable dimensional numbers (if null given, automatically calclulated)</param>
        /// <returns>reassembled multi-dim. int array</returns>
        public static Array ArrayReassemble(int[] xpdAry, int?[] dim)
        {
            int[] xpDim = new int[dim.Length];
            // xpDim is filled by createArrayInstance, including the derived dimension. That filled
            // array, not the nullable dim, is what the consistency check and index walk use.
            Array ra = createArrayInstance(typeof(int), dim, xpdAry.Length, ref xpDim);
            execArrayReassemble(xpdAry, ra, xpDim);
            return ra;
        }

        /// <summary>reassemble an inteprted 1DAry into a mudAry</summary>
        /// <param name="xpdAry">interpted 1DAry to reassemble</param>
        /// <param name="dim">an array of nullable dimensional numbers (if null given, automatically calclulated)</param>
        /// <returns>reassembled multi-dim. long array</returns>
        public static Array ArrayReassemble(long[] xpdAry, int?[] dim)
        {
            int[] xpDim = new int[dim.Length];
            Array ra = createArrayInstance(typeof(long), dim, xpdAry.Length, ref xpDim);
            execArrayReassemble(xpdAry, ra, xpDim);
            return ra;
        }

        /// <summary>reassemble an inteprted 1DAry into a mudAry</summary>
        /// <param name="xpdAry">interpted 1DAry to reassemble</param>
        /// <param name="dim">an array of nullable dimensional numbers (if null given, automatically calclulated)</param>
        /// <returns>reassembled multi-dim. float array</returns>
        public static Array ArrayReassemble(float[] xpdAry, int?[] dim)
        {
            int[] xpDim = new int[dim.Length];
            Array ra = createArrayInstance(typeof(float), dim, xpdAry.Length, ref xpDim);
            execArrayReassemble(xpdAry, ra, xpDim);
            return ra;
        }

        /// <summary>reassemble an inteprted 1DAry into a mudAry</summary>
        /// <param name="xpdAry">interpted 1DAry to reassemble</param>
        /// <param name="dim">an array of nullable dimensional numbers (if null given, automatically calclulated)</param>
        /// <returns>reassembled multi-dim. double array</returns>
        public static Array ArrayReassemble(double[] xpdAry, int?[] dim)
        {
            int[] xpDim = new int[dim.Length];
            Array ra = createArrayInstance(typeof(double), dim, xpdAry.Length, ref xpDim);
            execArrayReassemble(xpdAry, ra, xpDim);
            return ra;
        }

        /// <summary>reassemble an inteprted 1DAry into a mudAry</summary>
        /// <param name="xpdAry">interpted 1DAry to reassemble</param>
        /// <param name="dim">an array of nullable dimensional numbers (if null given, automatically calclulated)</param>
        /// <returns>reassembled multi-dim. string array</returns>
        public static Array ArrayReassemble(string[] xpdAry, int?[] dim)
        {
            int[] xpDim = new int[dim.Length];
            Array ra = createArrayInstance(typeof(string), dim, xpdAry.Length, ref xpDim);
            execArrayReassemble(xpdAry, ra, xpDim);
            return ra;
        }

        /// <summary>reassemble an inteprted 1DAry into a mudAry</summary>
        /// <param name="xpdAry">interpted 1DAry to reassemble</param>
        /// <param name="dim">an array of nullable dimensional numbers (if null given, automatically calclulated)</param>
        /// <returns>reassembled multi-dim. object array</returns>
        public static Array ArrayReassemble(object[] xpdAry, int?[] dim)
        {
            int[] xpDim = new int[dim.Length];
            Array ra = createArrayInstance(typeof(object), dim, xpdAry.Length, ref xpDim);
            execArrayReassemble(xpdAry, ra, xpDim);
            return ra;
        }

        /// <summary>create an instance of multi-dimensioinal array; determines details of the array using totLen and specified elemnts in dim</summary>
        /// <param name="objType">type of array instance</param>
        /// <param name="dim">an array of dimensional numbers</param>
        /// <param name="totLen">total number of elements</param>
        /// <param name="detDim">determined dimensional numbers</param>
        /// <returns>created instance of Array</returns>
        private static Array createArrayInstance(Type objType, int?[] dim, int totLen/*in*/, ref int[] detDim/*out*/)
        {
            // A dim with no unspecified entry leaves detDim fully copied. The length check then
            // happens only in execArrayReassemble.
            int nullCnt = 0;
            int mulDetVal = 1;
            int? nulConDim = null;
            for (int dimNo = 0; dimNo < dim.Length; dimNo++)
            {
                // A missing value, zero or a negative value all mark a dimension to be derived.
                // Only one such dimension is allowed per call.
                if (!dim[dimNo].HasValue || (dim[dimNo].Value <= 0))
                {
                    // The count is checked as it rises, so the exception comes on the second
                    // unspecified dimension before any array is created.
                    if (++nullCnt > 1)
                    {
                        throw new ArgumentException("More than 1 dimensions have null value", "dim");
                    }
                    nulConDim = dimNo;
                }
                else
                {
                    detDim[dimNo] = dim[dimNo].Value;
                    mulDetVal *= dim[dimNo].Value;
                }
            }

            if (nulConDim.HasValue)
            {
                // The single unspecified dimension gets the total length divided by the product of
                // the others, truncated by integer division. For 24 elements and dims (2, null, 4)
                // it becomes 24 / 8 = 3. For 25 elements it would also be 3, and
                // execArrayReassemble then rejects the length mismatch.
                detDim[nulConDim.Value] = totLen / mulDetVal;
            }

            return createArrayInstance(objType, detDim);
        }

        /// <summary>create an instance of multi-dimensioinal array; determines details of the array using totdim and specified elemnts in dim</summary>
        /// <param name="objType">type of array instance</param>
        /// <param name="dim">dimensional array</param>
        /// <returns>created instance of Array</returns>
        private static Array createArrayInstance(Type objType, int[] dim)
        {
            return Array.CreateInstance(objType, dim);
        }

        /// <summary>reassemble a expanded 1DAry into a multi-dim. array</summary>
        /// <param name="xpdAry">interpted 1DAry to reassemble</param>
        /// <param name="retAry">reassembled multi-dim. array</param>
        /// <param name="dim">dimensional array</param>
        private static void execArrayReassemble(Array xpdAry, Array retAry, int[] dim)
        {
            // check dim consistency with total length
            int actLen = 1;
            string dimToStr = "";
            int dimNo;
            for (dimNo = 0; dimNo < dim.Length; dimNo++)
            {
                actLen *= dim[dimNo];
                if (dimNo > 0)
                {
                    dimToStr += ",";
                }
                dimToStr += dim[dimNo].ToString();
            }
            // The product of the dims must equal the flat length exactly. A mismatch throws
            // ArgumentException naming the dims, for example "dim (2,3,4) does not match the
            // Length 25".
            if (actLen != xpdAry.Length)
            {
                throw new ArgumentException("dim (" + dimToStr + ") does not match the Length " + xpdAry.Length.ToString(), "dim");
            }

            int[] idxDimMul = new int[dim.Length];
            idxDimMul[dim.Length - 1] = 1;
            for (dimNo = dim.Length - 1; dimNo > 0; dimNo--)
            {
                // These strides mirror execArrayExpand's. For dims (2,3,4) the multipliers are
                // (12,4,1), so flat position 23 goes back to [1,2,3].
                idxDimMul[dimNo - 1] = idxDimMul[dimNo] * dim[dimNo];
            }

            int[] accNdx = new int[dim.Length];
            setReassembleArrayValue(xpdAry, retAry, dim, accNdx, 0, idxDimMul);
        }

        /// <summary>reassemble a expanded 1DAry into a multi-dim. array</summary>
        /// <param name="xpdAry">interpted 1DAry to reassemble</param>
        /// <param name="retAry">reassembled multi-dim. array</param>
        /// <param name="dim">dimensional array</param>
        /// <param name="accNdx">accumurate index of the mudAry</param>
        /// <param name="accDim">current dimension of the mudAry from which decrements</param>
        /// <param name="strNdxBase">base array of starting index along the dimension</param>
        private static void setReassembleArrayValue(Array xpdAry, Array retAry, int[] dim, int[] accNdx, int accDim, int[] strNdxBase)
        {
            for (int x = 0; x < dim[accDim]; x++)
            {
                accNdx[accDim] = x;
                if (accDim == dim.Length - 1)
                {
                    int pos = 0;
                    for (int d = 0; d < dim.Length; d++)
                    {
                        pos += strNdxBase[d] * accNdx[d];
                    }
                    // Each value is read at its flat position and written at the multi-dimensional
                    // index, the reverse direction of setExpandedArrayValue.
                    retAry.SetValue(xpdAry.GetValue(pos), accNdx);
                }
                else
                {
                    setReassembleArrayValue(xpdAry, retAry, dim, accNdx, accDim + 1, strNdxBase);
                }
            }
        }

        /// <summary>for debug - dumps content of 1DAry splitted from multi-dim. array</summary>
        /// <param name="ary">array to dump</param>
        public static void DumpExpandedArray(Array ary)
        {
            Console.WriteLine("Expanded Array: Length = {0}, Type = {1}", ary.Length, ary.GetType());
            if (ary is int[])
            {
                Console.WriteLine(String.Join(" ", Array.ConvertAll<int, string>((int[])ary, toStr)));
            }
            else if (ary is long[])
            {
                Console.WriteLine(String.Join(" ", Array.ConvertAll<long, string>((long[])ary, toStr)));
            }
            else if (ary is float[])
            {
                Console.WriteLine(String.Join(" ", Array.ConvertAll<float, string>((float[])ary, toStr)));
            }
            else if (ary is double[])
            {
                Console.WriteLine(String.Join(" ", Array.ConvertAll<double, string>((double[])ary, toStr)));
            }
            else if (ary is object[])
            {
                // string[] also matches object[] through array covariance, so this branch handles
                // strings before the string[] branch can.
                Console.WriteLine(String.Join(" ", Array.ConvertAll<object, string>((object[])ary, toStr)));
            }
            else if (ary is string[])
            {
                Console.WriteLine(String.Join(" ", (string[])ary));
            }
        }

        /// <summary>for debug - dumps content of mudAry</summary>
        /// <param name="ary">array to dump</param>
        public static void DumpMuDArray(Array ary)
        {
            string dimToStr = "";
            for (int dimNo = 0; dimNo < ary.Rank; dimNo++)
            {
                if (dimNo > 0)
                {
                    dimToStr += ",";
                }
                dimToStr += String.Format("{0}", ary.GetLength(dimNo));
            }
            Console.WriteLine("MuD Array: Rank = {0}, Dim = ({1}), Type = {2}", ary.Rank, dimToStr, ary.GetType());
            int[] ndx = new int[ary.Rank];
            dumpMuDArySub(ary, ndx, 0);
        }

        /// <summary>for debug - subroutine of dumping content of a mudAry</summary>
        /// <param name="ary">array to dump</param>
        /// <param name="ndx">indicies of the array</param>
        /// <param name="rnk">rank of the array</param>
        private static void dumpMuDArySub(Array ary, int[] ndx, int rnk)
        {
            for (int ndxNum = 0; ndxNum < ary.GetLength(rnk); ndxNum++)
            {
                ndx[rnk] = ndxNum;
                if (rnk == ary.Rank - 1)
                {
                    Console.Write(" {0}", ary.GetValue(ndx));
                }
                else
                {
                    dumpMuDArySub(ary, ndx, rnk + 1);
                }
            }
            // A line break is written after each innermost run, and again as each outer level
            // finishes. That is why blank lines separate the higher-dimensional blocks.
            Console.WriteLine();
        }

        /// <summary>converter to string</summary>
        private static System.String toStr(int v) { return v.ToString(); }
        /// <summary>converter to string</summary>
        private static System.String toStr(long v) { return v.ToString(); }
        /// <summary>converter to string</summary>
        private static System.String toStr(float v) { return v.ToString(); }
        /// <summary>converter to string</summary>
        private static System.String toStr(double v) { return v.ToString(); }
        /// <summary>converter to string</summary>
        private static System.String toStr(object v) { return Convert.ToString(v); }
    }
}
