/*
 * Computes a T-score, Z-score, % young and % age for one BMD from the command line. It builds a
 * norm query record from the scan type, region type, sex and race arguments, asks
 * FM_NORM.SelectNormal for a match, then passes the selected record with the two dates and the BMD
 * to FM_NORM.GetTScoreAndZScore. The exit code is 2 for wrong usage, 1 when no norm matches and 0
 * after printing.
 */
using System;
using System.Globalization;
using System.IO;
using TelbeDor;

// Example: the T-score, Z-score, % young and % age of a BMD against the BMD norm that a norm file
// holds for a scan type, region type, sex and race.
namespace NormScore
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 8)
            {
                Console.WriteLine("usage: NormScore.exe NORMFILE SCANTYPE REGIONTYPE SEX RACE BIRTHDATE SCANDATE BMD");
                return 2;
            }
            FM_NORM norms = new FM_NORM(File.ReadAllBytes(args[0]));
            FM_NORM.NORM_RECORD rec = new FM_NORM.NORM_RECORD();
            rec.enabled = 1;
            rec.scan = rec.region = rec.title = "";
            rec.scan_type_no = byte.Parse(args[1]);
            rec.reg_type_no = byte.Parse(args[2]);
            rec.sex = byte.Parse(args[3]);
            rec.race = args[4];
            rec.data_type = (byte)NORM_DATA_TYPE.NORM_BMD;
            // A return of zero is taken as no match; otherwise rec is used below as the selected
            // norm, and its title is printed.
            if (norms.SelectNormal(ref rec) == 0)
            {
                Console.WriteLine("No normal matches.");
                return 1;
            }

            double tscore = 0, zscore = 0, pct_young = 0, pct_age = 0;
            // Dates and BMD are parsed with invariant culture, so a date is given as, for example,
            // 2001-05-31 and a BMD uses a decimal point.
            FM_NORM.GetTScoreAndZScore(rec, DateTime.Parse(args[5], CultureInfo.InvariantCulture),
                DateTime.Parse(args[6], CultureInfo.InvariantCulture), double.Parse(args[7], CultureInfo.InvariantCulture),
                ref tscore, ref zscore, ref pct_young, ref pct_age);
            Console.WriteLine("Normal: " + rec.title.TrimEnd('\0'));
            Console.WriteLine("T-score: " + Score(tscore));
            Console.WriteLine("Z-score: " + Score(zscore));
            Console.WriteLine("% young: " + Score(pct_young));
            Console.WriteLine("% age:   " + Score(pct_age));
            return 0;
        }

        // float.MaxValue marks a score that the norm cannot give
        static string Score(double value)
        {
            // float.MaxValue widens exactly to double, so the equality test matches the marker
            // value.
            return value == float.MaxValue ? "not available" : value.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
