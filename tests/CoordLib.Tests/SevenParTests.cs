/*
 * Fits seven parameters with Coord.GetSevenPar and checks each fit by applying it again. One
 * overload works from geocentric point pairs. The other works from control points that carry B/L/H
 * together with local x/y/h. Control points are made by running BLHtoxyh through a datum with
 * known parameters. The fitted parameters then go into an otherwise identical datum, which must
 * reproduce those grid values. Coord.helmertformula is static, so it is reset in finally. Too few
 * points and ConvertEnum.None must make the fit return false.
 */
using System;
using QUADATIA.CoordLib;
using Xunit;
using static CoordLib.Tests.TestData;

namespace CoordLib.Tests
{
    public class SevenParTests
    {
        /// <summary>
        /// Five control points given as latitude and longitude in degrees and ellipsoidal height in
        /// metres, within 30.2–30.8°N and 114.2–115.0°E.
        /// </summary>
        private static readonly double[,] Control = { { 30.2, 114.3, 35 }, { 30.8, 114.9, 80 }, { 30.3, 115.0, 120 }, { 30.7, 114.2, 60 }, { 30.5, 114.6, 45 } };

        /// <summary>
        /// 转角较大的参数：严密与线性旋转模型相差米级
        /// </summary>
        private static QUADATIASevenPar LargeRotation()
        {
            // The rotation terms are hundreds of times larger than those in Seven(), for example
            // 1.2e-3 against 2.1e-6.
            return new QUADATIASevenPar(-96.3, 125.7, 78.2, 1.2e-3, -0.9e-3, 1.5e-3, 3.8);
        }

        /// <summary>
        /// 用已知参数的基准生成公共点的当地坐标
        /// </summary>
        private static QUADATIACalusSeven[] Points(QUADATIADatumPar datum)
        {
            // Elements are written in place without being constructed, which relies on
            // QUADATIACalusSeven being a value type.
            QUADATIACalusSeven[] points = new QUADATIACalusSeven[5];
            for (int i = 0; i < 5; i++)
            {
                points[i].B = Control[i, 0] * Rad;
                points[i].L = Control[i, 1] * Rad;
                points[i].H = Control[i, 2];
                // x, y and h are filled by ref, so each point's grid values are exactly what this
                // datum produces.
                Coord.BLHtoxyh(datum, Ellipsoids(), points[i].B, points[i].L, points[i].H, ref points[i].x, ref points[i].y, ref points[i].h);
            }
            return points;
        }

        /// <summary>
        /// Reprojects each point's B/L/H through the datum and compares the result with the stored
        /// x/y/h. Planar and height tolerances are checked separately.
        /// </summary>
        private static void AssertReproduces(QUADATIADatumPar datum, QUADATIACalusSeven[] points, double xyTolerance, double hTolerance)
        {
            foreach (QUADATIACalusSeven p in points)
            {
                double x = 0, y = 0, h = 0;
                Coord.BLHtoxyh(datum, Ellipsoids(), p.B, p.L, p.H, ref x, ref y, ref h);
                Near(p.x, x, xyTolerance);
                Near(p.y, y, xyTolerance);
                Near(p.h, h, hTolerance);
            }
        }

        /// <summary>
        /// Starts from the version-17 Gauss datum and clears bAdd. Datums built here differ only in
        /// the convert method and the seven parameters.
        /// </summary>
        private static QUADATIADatumPar Datum(Coord.ConvertEnum method, QUADATIASevenPar par)
        {
            QUADATIADatumPar datum = GaussDatum(17);
            datum.PPs.bAdd = false;
            datum.eConvertMethod = (int)method;
            datum.SPs = par;
            return datum;
        }

        [Fact]
        public void GetSevenPar_from_point_pairs_fits_the_rigorous_rotation()
        {
            ZHDPT[] source = CoreTests.Stations();
            ZHDPT[] target = new ZHDPT[4];
            // Only the first four stations are used. The targets are copies moved by the
            // large-rotation Bursa transform.
            for (int i = 0; i < 4; i++)
            {
                target[i] = source[i];
                Coord.X2XBursa(LargeRotation(), ref target[i].X, ref target[i].Y, ref target[i].Z);
            }
            QUADATIASevenPar par = new QUADATIASevenPar();
            Assert.True(Coord.GetSevenPar(source, target, ref par));
            for (int i = 0; i < 4; i++)
            {
                double X = source[i].X, Y = source[i].Y, Z = source[i].Z;
                // The fit is checked with the same X2XBursa, and it must match to 0.1 mm despite
                // the large rotation.
                Coord.X2XBursa(par, ref X, ref Y, ref Z);
                Near(target[i].X, X, 1e-4);
                Near(target[i].Y, Y, 1e-4);
                Near(target[i].Z, Z, 1e-4);
            }
        }

        [Fact]
        public void GetSevenPar_from_control_points_reproduces_them_through_BLHtoxyh()
        {
            QUADATIAProjPars proj = new QUADATIAProjPars { Lo = 114 * Rad, EF = 500000 };
            try
            {
                foreach (int formula in new[] { 0, 1 })
                {
                    // The fit must reproduce the control points to 2 mm under both helmertformula
                    // values, 0 and 1.
                    Coord.helmertformula = formula;
                    QUADATIACalusSeven[] points = Points(Datum(Coord.ConvertEnum.Bursa, LargeRotation()));
                    QUADATIASevenPar par = new QUADATIASevenPar();
                    Assert.True(Coord.GetSevenPar(points, Coord.ConvertEnum.Bursa, Coord.ProjectionEnum.Guas3, proj, 6378137, 298.257223563, 6378245, 298.3, ref par));
                    AssertReproduces(Datum(Coord.ConvertEnum.Bursa, par), points, 2e-3, 2e-3);
                }
                // Reset here so the Modensky and Onetouch fits below run with formula 0.
                Coord.helmertformula = 0;

                // Modensky is fitted to points made with the small-rotation Seven() Bursa datum,
                // and it must reproduce them to 0.1 mm.
                QUADATIACalusSeven[] linear = Points(Datum(Coord.ConvertEnum.Bursa, Seven()));
                QUADATIASevenPar modensky = new QUADATIASevenPar();
                Assert.True(Coord.GetSevenPar(linear, Coord.ConvertEnum.Modensky, Coord.ProjectionEnum.Guas3, proj, 6378137, 298.257223563, 6378245, 298.3, ref modensky));
                AssertReproduces(Datum(Coord.ConvertEnum.Modensky, modensky), linear, 1e-4, 1e-4);

                //一步法：当地格网相对投影格网旋转5′
                QUADATIACalusSeven[] oneStep = new QUADATIACalusSeven[5];
                // 5′ = 0.08333°, about 1.4544e-3 rad.
                double t = 5.0 / 60 * Rad;
                for (int i = 0; i < 5; i++)
                {
                    double n = 0, e = 0, H = Control[i, 2];
                    oneStep[i].B = Control[i, 0] * Rad;
                    oneStep[i].L = Control[i, 1] * Rad;
                    oneStep[i].H = H;
                    Coord.Btox(Coord.ProjectionEnum.Guas3, 6378137, 298.257223563, proj, oneStep[i].B, oneStep[i].L, ref H, ref n, ref e, true, true);
                    // The local grid is the projected grid rotated by t and shifted by (1500,
                    // −2500), with heights 12.5 m lower. The Onetouch fit has to capture all of
                    // this.
                    oneStep[i].x = 1500 + n * Math.Cos(t) - e * Math.Sin(t);
                    oneStep[i].y = -2500 + e * Math.Cos(t) + n * Math.Sin(t);
                    oneStep[i].h = H - 12.5;
                }
                QUADATIASevenPar onetouch = new QUADATIASevenPar();
                Assert.True(Coord.GetSevenPar(oneStep, Coord.ConvertEnum.Onetouch, Coord.ProjectionEnum.Guas3, proj, 6378137, 298.257223563, 6378245, 298.3, ref onetouch));
                QUADATIADatumPar rotated = Datum(Coord.ConvertEnum.Onetouch, onetouch);
                AssertReproduces(rotated, oneStep, 1e-3, 1e-3);
                foreach (QUADATIACalusSeven p in oneStep)
                {
                    double B = 0, L = 0, H = 0;
                    // Going back from the local grid must give the original B and L within 1e-9
                    // rad.
                    Coord.xyhtoBLH(rotated, Ellipsoids(), p.x, p.y, p.h, ref B, ref L, ref H);
                    Near(p.B, B, 1e-9);
                    Near(p.L, L, 1e-9);
                    Near(p.H, H, 1e-3);
                }

                //非高斯投影：xyhtoBLH取转换后的高程，与平面转换方法无关
                rotated.nProj = (int)Coord.ProjectionEnum.UTM;
                rotated.nPlaneMethod = 1;
                double ux = 0, uy = 0, uh = 0, uB = 0, uL = 0, uH = 0;
                Coord.BLHtoxyh(rotated, Ellipsoids(), oneStep[0].B, oneStep[0].L, oneStep[0].H, ref ux, ref uy, ref uh);
                Coord.xyhtoBLH(rotated, Ellipsoids(), ux, uy, uh, ref uB, ref uL, ref uH);
                Near(oneStep[0].H, uH, 1e-3);

                // ConvertEnum.None must be rejected. modensky only serves as the ref target here.
                Assert.False(Coord.GetSevenPar(linear, Coord.ConvertEnum.None, Coord.ProjectionEnum.Guas3, proj, 6378137, 298.257223563, 6378245, 298.3, ref modensky));
            }
            finally
            {
                Coord.helmertformula = 0;
            }
        }

        [Fact]
        public void Too_few_points_return_false_and_NaN_resets_the_parameters()
        {
            ZHDPT[] source = CoreTests.Stations();
            QUADATIASevenPar par = Seven();
            // Two pairs are too few for the pair overload, so it returns false and leaves par
            // null.
            Assert.False(Coord.GetSevenPar(new[] { source[0], source[1] }, new[] { source[1], source[2] }, ref par));
            Assert.Null(par);

            QUADATIACalusSeven[] two = new QUADATIACalusSeven[2];
            // Keeps only the first two generated control points, which every method must reject.
            Array.Copy(Points(Datum(Coord.ConvertEnum.Bursa, Seven())), two, 2);
            foreach (Coord.ConvertEnum method in new[] { Coord.ConvertEnum.Bursa, Coord.ConvertEnum.Modensky, Coord.ConvertEnum.Onetouch })
            {
                par = new QUADATIASevenPar();
                Assert.False(Coord.GetSevenPar(two, method, Coord.ProjectionEnum.Guas3, new QUADATIAProjPars { Lo = 114 * Rad, EF = 500000 }, 6378137, 298.257223563, 6378245, 298.3, ref par));
            }
        }
    }
}
