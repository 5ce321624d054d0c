using System.Collections.Generic;
using System.Globalization;

namespace Telrarel.RDAM
{
    /// <summary>
    /// Index of the MRM transitions of a file's functions, keyed by measurement and function
    /// index, built from the function descriptions.
    /// </summary>
    public class MRMSampleTransitionIndex
    {
        public bool isReady = false;
        protected List<MRMSampleTransitionElem> elems = new List<MRMSampleTransitionElem>();

        /// <summary>
        /// Enters the function when its description carries a transition.
        /// </summary>
        public void Add(int mesNo, int funcNo, string note, string description)
        {
            double q1, q3;
            string compound;
            if (parse(description, out q1, out q3, out compound))
                elems.Add(new MRMSampleTransitionElem(mesNo, funcNo, note, q1, q3, compound));
        }

        protected static bool parse(string description, out double q1, out double q3, out string compound)
        {
            RDAM_FunctionElem fe = new RDAM_FunctionElem(null, 0, RDAM_FUNC_TYPE.RDAM_FUNC_UNDEF, description);
            compound = fe.MRMCompoundID;
            q3 = 0;
            return double.TryParse(fe.MRMTransitionQ1, NumberStyles.Float, CultureInfo.InvariantCulture, out q1)
                && double.TryParse(fe.MRMTransitionQ3, NumberStyles.Float, CultureInfo.InvariantCulture, out q3);
        }

        private IEnumerable<MRMSampleTransitionElem> of(int mes)
        {
            foreach (MRMSampleTransitionElem e in elems)
                if (e.MesNo == mes) yield return e;
        }

        public List<double[]> ListTransitions(int mes)
        {
            List<double[]> ret = new List<double[]>();
            foreach (MRMSampleTransitionElem e in of(mes)) ret.Add(new double[] { e.Q1mass, e.Q3mass });
            return ret;
        }

        public List<string> ListCompounds(int mes)
        {
            List<string> ret = new List<string>();
            foreach (MRMSampleTransitionElem e in of(mes)) ret.Add(e.CompoundID);
            return ret;
        }

        public List<int> GetFuncNos(int mes, double q1, double q3)
        {
            List<int> ret = new List<int>();
            foreach (MRMSampleTransitionElem e in of(mes))
                if (e.Q1mass == q1 && e.Q3mass == q3) ret.Add(e.FuncNo);
            return ret;
        }

        public List<int> GetFuncNos(int mes, string compound)
        {
            List<int> ret = new List<int>();
            foreach (MRMSampleTransitionElem e in of(mes))
                if (e.CompoundID == compound) ret.Add(e.FuncNo);
            return ret;
        }

        public double[] Transition(int mes, int funcNo)
        {
            foreach (MRMSampleTransitionElem e in of(mes))
                if (e.FuncNo == funcNo) return new double[] { e.Q1mass, e.Q3mass };
            return new double[0];
        }

        public string CompoundID(int mes, int funcNo)
        {
            foreach (MRMSampleTransitionElem e in of(mes))
                if (e.FuncNo == funcNo) return e.CompoundID;
            return "";
        }
    }

    /// <summary>
    /// The same index with each function's acquisition method.
    /// </summary>
    public class MRMSampleTransitionMethodIndex : MRMSampleTransitionIndex
    {
        public void Add(int mesNo, int funcNo, string note, string description, string method)
        {
            double q1, q3;
            string compound;
            if (parse(description, out q1, out q3, out compound))
                elems.Add(new MRMSampleTransitionMethodElem(mesNo, funcNo, note, q1, q3, compound, method));
        }
    }
}
