/*
 * Holds mass-chromatogram or spectrum data as rows of four doubles: scan number, retention time,
 * m/z and intensity, in that order. Add fills these rows and Dump reads them by index. Rows built
 * from a spectrogram carry -1 for scan and time, and the Dump family prints a short console
 * sample.
 */
using System;
using System.Collections.Generic;

namespace Telrarel.RDAM
{
    public class RDAM_MassChro
    {
        public List<double[]> MassChro { get; set; }  // spectrogram row data
        public RDAM_MASSCHRO_TYPE Type { get; internal set; }

        public RDAM_MassChro(RDAM_MASSCHRO_TYPE type)
        {
            this.MassChro = new List<double[]>();
            this.Type = type;
        }

        public RDAM_MassChro(RDAM_MassChro src)
        {
            this.MassChro = new List<double[]>();
            // Each row's first four values go into a new array; a source row shorter than four
            // throws IndexOutOfRangeException.
            foreach (double[] shc in src.MassChro)
            {
                double[] d = new double[4];
                for (int i=0; i<4; ++i) {
                    d[i] = shc[i];
                }
                MassChro.Add(d);
            }
            this.Type = src.Type;
        }

        public RDAM_MassChro() : this(RDAM_MASSCHRO_TYPE.UNDEFINED) { }

        public RDAM_MassChro(RDAM_Spectrogram spc)
            : this(RDAM_MASSCHRO_TYPE.SPECTROGRAM)
        {
            foreach (RDAM_SpecElem elm in spc.GetAll()) {
                this.MassChro.Add(new double[] { -1, -1, elm.Mz, elm.SigInt });
            }
        }

        public void Add(long scanNum, double rt, double mz, double sigInt)
        {
            this.MassChro.Add(new double[] { scanNum, rt, mz, sigInt });
        }
        /// <summary>
        /// Skips zero-intensity rows. num counts the other rows, and the method prints the first
        /// ten plus those whose count exceeds the total row count minus ten. Example: 25 non-zero
        /// rows print rows 1-10, then " ...", then rows 16-25. Zero rows still count in the total,
        /// so fewer tail rows may show.
        /// </summary>
        public void Dump(bool isScan, bool isRT, bool isMz)
        {
            int num = 0;
            foreach (double[] elem in this.MassChro)
            {
                if (elem[3] != 0) {
                    if (num++ < 10 || num > (this.MassChro.Count - 10)) {
                        Console.Write(" ");
                        if (isScan) {
                            Console.Write("{0}/", elem[0]);
                        }
                        if (isRT) {
                            Console.Write("{0:F2}/", elem[1]);
                        }
                        if (isMz) {
                            Console.Write("{0:F2}/", elem[2]);
                        }
                        Console.Write("{0:E1}", elem[3]);
                    }
                    if (num == 10) {
                        Console.Write(" ...");
                    }
                }
            }
            Console.WriteLine();
        }
        public void DumpSpec()
        {
            this.Dump(false, false, true);
        }
        public void DumpSpec(string msg)
        {
            Console.WriteLine(msg);
            this.DumpSpec();
        }
        public void DumpChromato()
        {
            this.Dump(false, true, false);
        }
        public void DumpChromato(string msg)
        {
            Console.WriteLine(msg);
            this.DumpChromato();
        }
        public void DumpAll()
        {
            this.Dump(true, true, true);
        }
    }
}
