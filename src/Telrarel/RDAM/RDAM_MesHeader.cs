using System;

namespace Telrarel.RDAM
{
    /// <summary>
    /// The header of a measurement: sample, instrument and operator information as text, and the
    /// summary of the measurement's raw data.
    /// </summary>
    public class RDAM_MesHeader
    {
        internal RDAM_Measurement owner;

        public string SampleName { get; set; }
        public string SampleID { get; set; }
        public string VialPosition { get; set; }
        public string PlatePosition { get; set; }
        public string PlateCode { get; set; }
        public string RackPosition { get; set; }
        public string RackCode { get; set; }
        public string AcquisitionMethod { get; set; }
        public string ProcessMethod { get; set; }
        public string TrayName { get; set; }
        public string InstrumentName { get; set; }
        public string InstrumentMaker { get; set; }
        public string MeasurementOperator { get; set; }
        public string MeasurementDate { get; set; }
        public string MeasurementCreatedOperator { get; set; }
        public string MeasurementCreatedDate { get; set; }
        public string MeasurementModifiedOperator { get; set; }
        public string MeasurementModifiedDate { get; set; }
        public string OriginalFile { get; set; }
        public string _Note { get; set; }

        /// <summary>
        /// Summary of the measurement's raw data, filled when the writer completes.
        /// </summary>
        public RDAM_DATA_RANGE SmryMS { get; set; }

        public RDAM_MesHeader(RDAM_Measurement owner)
        {
            this.owner = owner;
            Fields = Array.ConvertAll(Fields, f => "");
            SmryMS = new RDAM_DATA_RANGE();
        }

        public RDAM_MesHeader(RDAM_Measurement owner, RDAM_MesHeader source)
        {
            this.owner = owner;
            Fields = source.Fields;
            SmryMS = new RDAM_DATA_RANGE(source.SmryMS);
        }

        /// <summary>
        /// The text fields in their stored order.
        /// </summary>
        internal string[] Fields
        {
            get
            {
                return new string[] { SampleName, SampleID, VialPosition, PlatePosition, PlateCode, RackPosition,
                    RackCode, AcquisitionMethod, ProcessMethod, TrayName, InstrumentName, InstrumentMaker,
                    MeasurementOperator, MeasurementDate, MeasurementCreatedOperator, MeasurementCreatedDate,
                    MeasurementModifiedOperator, MeasurementModifiedDate, OriginalFile, _Note };
            }
            set
            {
                int i = 0;
                SampleName = value[i++]; SampleID = value[i++]; VialPosition = value[i++]; PlatePosition = value[i++];
                PlateCode = value[i++]; RackPosition = value[i++]; RackCode = value[i++]; AcquisitionMethod = value[i++];
                ProcessMethod = value[i++]; TrayName = value[i++]; InstrumentName = value[i++]; InstrumentMaker = value[i++];
                MeasurementOperator = value[i++]; MeasurementDate = value[i++]; MeasurementCreatedOperator = value[i++];
                MeasurementCreatedDate = value[i++]; MeasurementModifiedOperator = value[i++];
                MeasurementModifiedDate = value[i++]; OriginalFile = value[i++]; _Note = value[i++];
            }
        }

        public void DumpHeader()
        {
            Console.WriteLine("SampleName={0} SampleID={1} Vial={2} Instrument={3}/{4} Method={5} Date={6} Original={7} Note={8}",
                SampleName, SampleID, VialPosition, InstrumentMaker, InstrumentName, AcquisitionMethod,
                MeasurementDate, OriginalFile, _Note);
            SmryMS.Dump();
        }
    }

    /// <summary>
    /// Summary of a set of spectra: their count, retention-time and m/z extent, the strongest
    /// intensity and the summed TIC.
    /// </summary>
    public class RDAM_DATA_RANGE
    {
        private const uint len_img = 4 + 8 * 6;

        public uint NumSpectra { get; private set; }
        public double MinRTmin { get; private set; }
        public double MaxRTmin { get; private set; }
        public double MinMz { get; private set; }
        public double MaxMz { get; private set; }
        public double MaxIntensity { get; private set; }
        public double TotalIon { get; private set; }

        public RDAM_DATA_RANGE()
        {
            MinRTmin = MinMz = double.MaxValue;
            MaxRTmin = MaxMz = 0;
        }

        public RDAM_DATA_RANGE(RDAM_DATA_RANGE src)
        {
            NumSpectra = src.NumSpectra;
            MinRTmin = src.MinRTmin; MaxRTmin = src.MaxRTmin;
            MinMz = src.MinMz; MaxMz = src.MaxMz;
            MaxIntensity = src.MaxIntensity; TotalIon = src.TotalIon;
        }

        public RDAM_DATA_RANGE(VL_Data vd)
        {
            vd.UnpackData();
            uint n; vd.UnpackData(out n); NumSpectra = n;
            double d;
            vd.UnpackData(out d); MinRTmin = d;
            vd.UnpackData(out d); MaxRTmin = d;
            vd.UnpackData(out d); MinMz = d;
            vd.UnpackData(out d); MaxMz = d;
            vd.UnpackData(out d); MaxIntensity = d;
            vd.UnpackData(out d); TotalIon = d;
        }

        internal void Add(RDAM_Spectrum spec)
        {
            NumSpectra++;
            MinRTmin = Math.Min(MinRTmin, spec.RTmin);
            MaxRTmin = Math.Max(MaxRTmin, spec.RTmin);
            if (spec.NumPeaks > 0)
            {
                MinMz = Math.Min(MinMz, spec.MzLow);
                MaxMz = Math.Max(MaxMz, spec.MzHigh);
            }
            MaxIntensity = Math.Max(MaxIntensity, spec.BasePeakInt);
            TotalIon += spec.TIC;
        }

        public VL_Data ToVLImage()
        {
            VL_Data vd = new VL_Data(len_img);
            vd.PackData(NumSpectra);
            vd.PackData(MinRTmin); vd.PackData(MaxRTmin);
            vd.PackData(MinMz); vd.PackData(MaxMz);
            vd.PackData(MaxIntensity); vd.PackData(TotalIon);
            return vd;
        }

        public void Dump()
        {
            Console.WriteLine(" Spectra={0} RT=[{1:f3},{2:f3}] Mz=[{3:f3},{4:f3}] MaxInt={5:e3} TIC={6:e3}",
                NumSpectra, MinRTmin, MaxRTmin, MinMz, MaxMz, MaxIntensity, TotalIon);
        }
    }
}
