/*
 * Reads lines of "B L H" from standard input (degrees and metres) and passes each to
 * Coord.BLHtoxyh with one fixed datum. It then feeds the returned x y h to Coord.xyhtoBLH and
 * prints x y h together with the recovered B L H. The datum and the two-entry ellipsoid table are
 * built once before the loop and reused for every line. Blank lines are skipped silently; a
 * malformed line gets a message on standard error and reading goes on.
 */
using System;
using System.Globalization;
using QUADATIA.CoordLib;

namespace CoordExample
{
    /// <summary>
    /// 示例：从标准输入逐行读取“B L H”（度、米），输出BLHtoxyh的x y h及xyhtoBLH反算的B L H
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Degrees-to-radians factor: B and L are multiplied by it before conversion, and the
        /// returned B and L are divided by it for printing.
        /// </summary>
        private const double Rad = Math.PI / 180;

        /// <summary>
        /// 坐标基准：WGS84至北京54椭球，高斯3度带（中央子午线114°，加带号），布尔莎七参数，四参数，常数高程拟合
        /// </summary>
        private static QUADATIADatumPar CreateDatum()
        {
            QUADATIADatumPar datum = new QUADATIADatumPar();
            datum.nSourceEllipse = 0;
            datum.nTargetEllipse = 1;
            datum.nProj = (int)Coord.ProjectionEnum.Guas3;
            datum.PPs.Lo = 114 * Rad;
            datum.PPs.EF = 500000;
            datum.PPs.bAdd = true;
            datum.eConvertMethod = (int)Coord.ConvertEnum.Bursa;
            datum.SPs = new QUADATIASevenPar(-96.3, 125.7, 78.2, 2.1e-6, -3.4e-6, 5.2e-6, 3.8);
            datum.nPlaneMethod = 1;
            datum.FPs = new QUADATIAFourPar { DX = 150.25, DY = -90.5, T = 2e-4, K = 1.00003 };
            datum.nHeightMethod = 1;
            datum.nHFixMode = (int)Coord.HFixEnum.Constant;
            datum.HPs = new ZHDHFixPar { A = -12.35 };
            return datum;
        }

        private static int Main()
        {
            QUADATIATempPar ellipsoids = new QUADATIATempPar();
            // Entries 0 and 1 line up with the nSourceEllipse and nTargetEllipse values 0 and 1 in
            // CreateDatum. Each gives dA in metres and dF in the inverse-flattening form that the
            // Coord projection functions take as f.
            ellipsoids.pEllipser = new QUADATIADef.SEllipParam[2];
            ellipsoids.pEllipser[0].dA = 6378137;
            ellipsoids.pEllipser[0].dF = 298.257223563;
            ellipsoids.pEllipser[1].dA = 6378245;
            ellipsoids.pEllipser[1].dF = 298.3;
            QUADATIADatumPar datum = CreateDatum();

            string line;
            int lineNumber = 0;
            while ((line = Console.ReadLine()) != null)
            {
                lineNumber++;
                // Spaces, tabs and commas all separate fields, and a run of them counts once, so
                // "30.5, 114.2, 50" and "30.5 114.2 50" read the same.
                string[] items = line.Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (items.Length == 0)
                    continue;
                double[] blh = new double[3];
                // The length test runs first, so items[i] is never read past the end. TrueForAll
                // stops at the first field that fails to parse, and the invariant culture expects
                // '.' as the decimal separator.
                if (items.Length != 3 || !Array.TrueForAll(new[] { 0, 1, 2 }, i => double.TryParse(items[i], NumberStyles.Float, CultureInfo.InvariantCulture, out blh[i])))
                {
                    Console.Error.WriteLine("line {0}: cannot read \"{1}\", expected \"B L H\" (degrees, metres)", lineNumber, line);
                    continue;
                }

                double x = 0, y = 0, h = 0, B54 = 0, L54 = 0, H54 = 0, B = 0, L = 0, H = 0;
                Coord.BLHtoxyh(datum, ellipsoids, blh[0] * Rad, blh[1] * Rad, blh[2], ref x, ref y, ref h, ref B54, ref L54, ref H54);
                Coord.xyhtoBLH(datum, ellipsoids, x, y, h, ref B, ref L, ref H);
                // Prints 4 decimals for metres and 10 for degrees in the invariant culture, so the
                // decimal point does not change with the system locale.
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "x={0:F4} y={1:F4} h={2:F4}  B={3:F10} L={4:F10} H={5:F4}",
                    x, y, h, B / Rad, L / Rad, H));
            }
            // Reached only at end of input; skipped bad lines do not change the exit code.
            return 0;
        }
    }
}
