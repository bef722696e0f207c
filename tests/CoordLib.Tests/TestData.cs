/*
 * Supplies the constants, ellipsoid table, datum and assertion that the test classes import with
 * using static. GaussDatum's source and target indices point into the Ellipsoids table. Its axis
 * and flattening fields repeat entries 0 and 1 of that table.
 */
using System;
using QUADATIA.CoordLib;
using Xunit;

//Coord的参数与状态为静态成员，测试不并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoordLib.Tests
{
    internal static class TestData
    {
        /// <summary>
        /// Multiply degrees by Rad to get the radians Coord works in.
        /// </summary>
        public const double Rad = Math.PI / 180;

        /// <summary>
        /// 椭球表：0 WGS84，1 克拉索夫斯基，2 西安80
        /// </summary>
        public static QUADATIATempPar Ellipsoids()
        {
            QUADATIATempPar temp = new QUADATIATempPar();
            temp.pEllipser = new QUADATIADef.SEllipParam[3];
            temp.pEllipser[0].dA = 6378137; temp.pEllipser[0].dF = 298.257223563;
            temp.pEllipser[1].dA = 6378245; temp.pEllipser[1].dF = 298.3;
            temp.pEllipser[2].dA = 6378140; temp.pEllipser[2].dF = 298.257;
            return temp;
        }

        public static QUADATIASevenPar Seven()
        {
            // The rotation terms are of order 1e-6, the small-rotation case.
            return new QUADATIASevenPar(-96.3, 125.7, 78.2, 2.1e-6, -3.4e-6, 5.2e-6, 3.8);
        }

        /// <summary>
        /// WGS84至克拉索夫斯基、高斯3度带（114°，加带号）、布尔莎七参数
        /// </summary>
        public static QUADATIADatumPar GaussDatum(int version)
        {
            QUADATIADatumPar datum = new QUADATIADatumPar();
            // Tests pass 16 or 17 so that both datum versions are covered.
            datum.nVersion = version;
            // Index 0 (WGS84) is the source and index 1 is the target, matching the SEAxis/LEAxis
            // values set below.
            datum.nSourceEllipse = 0;
            datum.nTargetEllipse = 1;
            datum.SEAxis = 6378137; datum.SEOblate = 298.257223563;
            datum.LEAxis = 6378245; datum.LEOblate = 298.3;
            datum.nProj = (int)Coord.ProjectionEnum.Guas3;
            datum.PPs.Lo = 114 * Rad;
            datum.PPs.EF = 500000;
            datum.PPs.bAdd = true;
            datum.eConvertMethod = (int)Coord.ConvertEnum.Bursa;
            datum.SPs = Seven();
            return datum;
        }

        public static void Near(double expected, double actual, double tolerance)
        {
            // NaN fails this check, because any comparison with NaN is false. The R format prints
            // exact doubles in the failure message.
            Assert.True(Math.Abs(expected - actual) <= tolerance, string.Format("expected {0:R}, actual {1:R}, tolerance {2}", expected, actual, tolerance));
        }
    }
}
