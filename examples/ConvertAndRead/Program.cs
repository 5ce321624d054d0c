// The library's start: converts a peak list (.pl) with RDAMConvert, opens the result through the
// ABF interface and prints the TIC of each function.
using System;
using System.IO;
using Telrarel.RDAM;
using Zenronex.Files;

internal static class Program
{
    private static int Main(string[] args)
    {
        string src = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.pl");
        string dest = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(src) + ".abf");

        CONVERTER_STATUS_RETVAL ret = new RDAMConvert().ConvertOneToOne(src, dest, true);
        if (ret.Severity.IsError())
        {
            Console.Error.WriteLine("Conversion failed: " + ret.Message);
            return 1;
        }
        using (IABFFile file = new ABFFile(dest))
        {
            Console.WriteLine("{0} ({1})", file.FilePath, file.FileVersion);
            for (int m = 0; m < file.Measurements.Count; m++)
            {
                RDAM_Measurement mes = file.Measurements[m];
                Console.WriteLine("Measurement {0}: {1}", m + 1, mes.SampleName);
                int n = 0;
                foreach (ABFFunction func in (ABFFunctionCollection)mes.Functions)
                {
                    Console.WriteLine(" Function {0} ({1}): {2}", ++n, func.FunctionType, func.Description);
                    foreach (double[] point in func.Get_TIC())
                        Console.WriteLine("  scan {0,3}  RT {1,6:f2} min  TIC {2,10:f1}", point[0], point[1], point[3]);
                }
            }
        }
        return 0;
    }
}
