/*
 * Plain immutable records for MRM transitions. A sample transition carries measurement and
 * function numbers, sample name, Q1 and Q3 masses and a compound ID, and a subclass adds a method
 * string. Three small structs pair Q1 with Q3, Q1 and Q3 with a compound ID, and measurement with
 * function number. Values are set only in constructors and read through getters, with no checks on
 * them.
 */
namespace Telrarel.RDAM
{
    public class MRMSampleTransitionElem
    {
        /// <summary>
        /// The fields are protected rather than private; only the constructors here assign them.
        /// </summary>
        protected string sampleName;
        protected double q1mass;
        protected double q3mass;
        protected int mesNo;
        protected int funcNo;
        protected string compoundID;

        public MRMSampleTransitionElem(int mesNo, int funcNo, string sampleName, double q1, double q3, string compoundID) {
            this.sampleName = sampleName;
            this.q1mass = q1;
            this.q3mass = q3;
            this.mesNo = mesNo;
            this.funcNo = funcNo;
            this.compoundID = compoundID;
        }

        public string SampleName { get { return sampleName; } }
        public double Q1mass { get { return q1mass; } }
        public double Q3mass { get { return q3mass; } }
        public int MesNo { get { return mesNo; } }
        public int FuncNo { get { return funcNo; } }
        public string CompoundID { get { return compoundID; } }
    }
    public class MRMSampleTransitionMethodElem : MRMSampleTransitionElem
    {
        protected string method;

        public string Method { get { return method; } }

        public MRMSampleTransitionMethodElem(int mesNo, int funcNo, string sampleName, double q1, double q3, string compoundID, string method)
            : base(mesNo, funcNo, sampleName, q1, q3, compoundID)
        {
            this.method = method;
        }
    }

    /// <summary>
    /// A default-constructed value holds 0 for both masses.
    /// </summary>
    public struct TransitionQ1Q3
    {
        private double q1;
        private double q3;

        public TransitionQ1Q3(double q1, double q3) {
            this.q1 = q1;
            this.q3 = q3;
        }

        public double Q1 { get { return q1; } }
        public double Q3 { get { return q3; } }
    }

    /// <summary>
    /// A default instance has zero masses and a null CompoundID.
    /// </summary>
    public struct TransitionInfo
    {
        private double q1;
        private double q3;
        private string compoundID;

        public TransitionInfo(double q1, double q3, string compoundID) {
            this.q1 = q1;
            this.q3 = q3;
            this.compoundID = compoundID;
        }

        public double Q1 { get { return q1; } }
        public double Q3 { get { return q3; } }
        public string CompoundID { get { return compoundID; } }
    }
    /// <summary>
    /// Default struct equality compares both numbers, so two instances with equal numbers are
    /// equal.
    /// </summary>
    public struct MesFuncNo
    {
        private int mesNo;
        private int funcNo;

        public MesFuncNo(int mesNo, int funcNo) {
            this.mesNo = mesNo;
            this.funcNo = funcNo;
        }

        public int MesNo { get { return mesNo; } }
        public int FuncNo { get { return funcNo; } }
    }
}
