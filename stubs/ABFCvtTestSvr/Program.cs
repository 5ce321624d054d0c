// Stand-in for a vendor's conversion server: ABFCvtTestSvr.exe, the program RawFileTypeDict names
// for RawFileType.TestConversionServer. The real servers read vendors' raw files; this one reads
// the plain-text peak lists (*.pl) that README.md documents and writes them through
// RDAMConvert_Writer. It speaks ABFCvtClientProc's protocol over the named pipe given as its first
// argument, and writes to its standard streams only when started with DEBUG.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using Telrarel.RDAM;

namespace Telrarel.ABFCvtTestSvr
{
    internal static class Program
    {
        private static StreamWriter toClient;
        private static bool debug;

        private static int Main(string[] args)
        {
            debug = args.Contains("DEBUG");
            using (var pipe = new NamedPipeServerStream(args[0], PipeDirection.InOut))
            {
                pipe.WaitForConnection();
                // Under Mono the pipe is a Unix socket file that stays until this server ends;
                // removing it now keeps the client of a next server on the same pipe name from
                // reaching this one.
                File.Delete(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + args[0]));
                var fromClient = new StreamReader(pipe);
                toClient = new StreamWriter(pipe) { AutoFlush = true };
                try
                {
                    Send("SVR", "START");
                    Session session;
                    while (true)
                    {
                        Send("RDY");
                        if ((session = Session.Read(fromClient)) == null) break;
                        session.Run();
                    }
                }
                catch (IOException)
                {
                    // the client closed the pipe
                }
            }
            return 0;
        }

        internal static void Send(params string[] words)
        {
            string line = string.Join("\t", words.Select(w => w.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ')));
            if (debug) Console.WriteLine("[svr] " + line);
            toClient.WriteLine(line);
        }
    }

    /// <summary>
    /// One request: NEW, OPT lines, IF lines, OF, GO.
    /// </summary>
    internal class Session
    {
        private readonly Dictionary<string, string> opts = new Dictionary<string, string>();
        private readonly List<string> inputs = new List<string>();
        private string output;

        /// <summary>Reads a request; null when the client has closed the pipe.</summary>
        internal static Session Read(StreamReader rd)
        {
            Session s = null;
            string line;
            while ((line = rd.ReadLine()) != null)
            {
                string[] w = line.Split('\t');
                switch (w[0])
                {
                    case "NEW": s = new Session(); break;
                    case "OPT": s.opts[w[1]] = w[2]; break;
                    case "IF": s.inputs.Add(w[1]); break;
                    case "OF": s.output = w[1]; break;
                    case "GO": return s;
                }
            }
            return null;
        }

        private bool Opt(string name) { string v; return opts.TryGetValue(name, out v) && v == "T"; }

        internal void Run()
        {
            Program.Send("PRC", "STATUS", "Start");
            var measurements = new List<PeakList>();
            if (inputs.Count > 1 && !Opt("MRGONE"))
            {
                Program.Send("ERR", "IVLDPRM", "Several inputs for one output need MRGONE");
                inputs.Clear();
            }
            foreach (string input in inputs)
            {
                Program.Send("PRC", "INF", input);
                if (!File.Exists(input))
                {
                    Program.Send("ERR", "NOTFOUND", "Input file not found: " + input);
                    continue;
                }
                try
                {
                    measurements.Add(PeakList.Parse(input, double.Parse(opts["CUTOFF"], CultureInfo.CurrentCulture)));
                }
                catch (Exception e)
                {
                    Program.Send("ERR", "CVT", "Unable to read " + input + ": " + e.Message);
                }
            }
            if (measurements.Count > 0) Write(measurements);
            Program.Send("PRC", "STATUS", "Complete");
        }

        private void Write(List<PeakList> measurements)
        {
            RDAM_OUTFILE_OPTIONS opt = 0;
            if (Opt("APND")) opt |= RDAM_OUTFILE_OPTIONS.Append;
            if (Opt("OVRWT")) opt |= RDAM_OUTFILE_OPTIONS.Overwrite;
            if (Opt("MLTMES")) opt |= RDAM_OUTFILE_OPTIONS.MultiMeasure;
            if (Opt("ANNOT")) opt |= RDAM_OUTFILE_OPTIONS.Annotated;
            if (Opt("BKUP")) opt |= RDAM_OUTFILE_OPTIONS.BackupDest;
            if (Opt("SEPFL")) opt |= RDAM_OUTFILE_OPTIONS.SeparateFiles;
            RDAMConvert_Writer writer;
            try
            {
                if (opt.IsBackupDest() && File.Exists(output)) File.Copy(output, output + ".bak", true);
                writer = new RDAMConvert_Writer(output, opt);
            }
            catch (Exception e)
            {
                Program.Send("ERR", "OUTFAIL", "Unable to write " + output + ": " + e.Message);
                return;
            }
            try
            {
                using (writer)
                {
                    writer.StartWriter();
                    for (int i = 0; i < measurements.Count; i++)
                    {
                        measurements[i].WriteTo(writer);
                        // separate files are completed as each next function starts, the last at the end
                        if (!opt.IsSeparateFiles() || i == measurements.Count - 1) writer.CompleteWriter();
                        Program.Send("PRC", "PRGRS", ((i + 1) * 100 / measurements.Count).ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Program.Send("ERR", "CVT", "Conversion into " + output + " failed: " + e.Message);
            }
        }
    }

    /// <summary>
    /// A measurement read from a peak list file (README.md, "The peak list format").
    /// </summary>
    internal class PeakList
    {
        private readonly List<KeyValuePair<string, string>> header = new List<KeyValuePair<string, string>>();
        private readonly List<Function> functions = new List<Function>();

        private class Function
        {
            internal int No;
            internal RDAM_FUNC_TYPE Type;
            internal string Description;
            internal List<RDAM_Spectrum> Spectra = new List<RDAM_Spectrum>();
        }

        /// <summary>
        /// Reads a file; with a cutoff of 0-100 percent, peaks under that share of their
        /// spectrum's strongest peak are left out.
        /// </summary>
        internal static PeakList Parse(string path, double cutoffPercent)
        {
            var pl = new PeakList();
            int lineNo = 0;
            foreach (string raw in File.ReadAllLines(path))
            {
                lineNo++;
                string line = raw.Trim();
                if (line == "" || line.StartsWith("#")) continue;
                string[] w = line.Split('\t');
                try
                {
                    switch (w[0])
                    {
                        case "H":
                            if (typeof(RDAM_MesHeader).GetProperty(w[1]) == null) throw new FormatException("unknown header field " + w[1]);
                            pl.header.Add(new KeyValuePair<string, string>(w[1], w.Length > 2 ? w[2] : ""));
                            break;
                        case "F":
                            pl.functions.Add(new Function
                            {
                                No = int.Parse(w[1], CultureInfo.InvariantCulture),
                                Type = (RDAM_FUNC_TYPE)Enum.Parse(typeof(RDAM_FUNC_TYPE), "RDAM_FUNC_" + w[2].ToUpperInvariant()),
                                Description = w.Length > 3 ? w[3] : ""
                            });
                            break;
                        case "S":
                            pl.functions.Last().Spectra.Add(ParseSpectrum(w, cutoffPercent));
                            break;
                        default:
                            throw new FormatException("unknown line kind " + w[0]);
                    }
                }
                catch (Exception e)
                {
                    throw new FormatException(string.Format("line {0}: {1}", lineNo, e.Message));
                }
            }
            if (pl.functions.Count == 0) throw new FormatException("no function");
            return pl;
        }

        /// <summary>S, scan, RT in minutes, MS level, polarity (+, - or 0), precursor m/z or -, peaks as m/z:intensity.</summary>
        private static RDAM_Spectrum ParseSpectrum(string[] w, double cutoffPercent)
        {
            var peaks = w[6].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(':').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToList();
            if (cutoffPercent >= 0 && peaks.Count > 0)
            {
                float min = (float)(peaks.Max(p => p[1]) * cutoffPercent / 100);
                peaks = peaks.Where(p => p[1] >= min).ToList();
            }
            char pol = w[4] == "0" ? '\0' : w[4][0];
            double? prec = w[5] == "-" ? (double?)null : double.Parse(w[5], CultureInfo.InvariantCulture);
            var spec = new RDAM_Spectrum(peaks.Count, int.Parse(w[1], CultureInfo.InvariantCulture), int.Parse(w[3], CultureInfo.InvariantCulture),
                pol, TimeSpan.FromMinutes(double.Parse(w[2], CultureInfo.InvariantCulture)), prec);
            for (int i = 0; i < peaks.Count; i++) spec.UpdateSpecElem(i, peaks[i][0], peaks[i][1]);
            spec.UpdateSpecElem_Complete();
            return spec;
        }

        internal void WriteTo(RDAMConvert_Writer writer)
        {
            RDAM_MesHeader h = writer.StartMeasurementHeader();
            foreach (var kv in header) typeof(RDAM_MesHeader).GetProperty(kv.Key).SetValue(h, kv.Value);
            writer.StartMeasurementBody();
            foreach (Function f in functions)
            {
                writer.StartNewFunction(f.No, f.Type, f.Description);
                foreach (RDAM_Spectrum s in f.Spectra) writer.AddSpectrumData(s);
            }
        }
    }
}
