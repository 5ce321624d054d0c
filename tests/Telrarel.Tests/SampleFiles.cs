using System;
using System.IO;
using Telrarel.RDAM;

namespace Telrarel.Tests
{
    /// <summary>
    /// Writes the test files through RDAMConvert_Writer, the API a conversion server uses.
    /// Function 1: MS1 scans 1-5 at RT 1-5 min, '+' on odd and '-' on even scans, peaks at m/z
    /// 100 (10*scan), 200 (100 at scan 3, else 20) and 300 (5). Function 2: scans 1-4 at RT
    /// 1.1-4.1 min, MS1 on odd, MS2 of precursor 200 on even scans. Function 3: an MRM trace.
    /// Measurement m (0-origin) adds 1000*m to every intensity.
    /// </summary>
    internal static class SampleFiles
    {
        public const string MrmDescription = "AB::MS_Fixed: Transition=300.5-150.25; CompoundID=Caffeine;";

        public static RDAM_Spectrum Spec(int scan, double rtMin, int level, char pol, double? prec, params double[] mzInt)
        {
            var s = new RDAM_Spectrum(mzInt.Length / 2, scan, level, pol, TimeSpan.FromMinutes(rtMin), prec);
            for (int i = 0; i < mzInt.Length / 2; i++) s.UpdateSpecElem(i, (float)mzInt[2 * i], (float)mzInt[2 * i + 1]);
            s.UpdateSpecElem_Complete();
            return s;
        }

        public static void WriteMeasurement(RDAMConvert_Writer w, int m)
        {
            RDAM_MesHeader h = w.StartMeasurementHeader();
            h.SampleName = "Sample" + m;
            h.SampleID = "ID" + m;
            h.InstrumentName = "Instr";
            h._Note = "note" + m;
            h.AcquisitionMethod = "Method" + m;
            w.StartMeasurementBody();
            double k = 1000 * m;
            w.StartNewFunction(1, RDAM_FUNC_TYPE.RDAM_FUNC_MS, "AB::MS: Mode=Centroid; Type=Q1 Scan; Polarity=Positive;");
            for (int sc = 1; sc <= 5; sc++)
                w.AddSpectrumData(Spec(sc, sc, 1, sc % 2 == 1 ? '+' : '-', null, 100, 10 * sc + k, 200, (sc == 3 ? 100 : 20) + k, 300, 5 + k));
            w.StartNewFunction(2, RDAM_FUNC_TYPE.RDAM_FUNC_MS, "SZLC::MS: Seg=1; Event=2;");
            for (int sc = 1; sc <= 4; sc++)
                w.AddSpectrumData(sc % 2 == 1
                    ? Spec(sc, sc + 0.1, 1, '+', null, 199.9, 40 + k, 200.1, 60 + k)
                    : Spec(sc, sc + 0.1, 2, '+', 200.0, 80, 7 + k, 120, 9 + k));
            w.StartNewFunction(3, RDAM_FUNC_TYPE.RDAM_FUNC_MS, MrmDescription);
            for (int sc = 1; sc <= 3; sc++)
                w.AddSpectrumData(Spec(sc, sc * 2, 1, '+', null, 150.25, 3 * sc + k));
        }

        public static void Write(string path, RDAM_OUTFILE_OPTIONS opt, int measurements)
        {
            using (var w = new RDAMConvert_Writer(path, opt))
            {
                w.StartWriter();
                for (int m = 0; m < measurements; m++)
                {
                    WriteMeasurement(w, m);
                    // separate files are completed one by one as the next function starts
                    if (!opt.IsSeparateFiles() || m == measurements - 1) w.CompleteWriter();
                }
            }
        }

        public static string TempDir()
        {
            string d = Path.Combine(Path.GetTempPath(), "rdamtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }
    }
}
