/*
 * Checks Coord's projection routines by round trips and by comparison with fixed grid values. Btox
 * projects latitude and longitude to grid x and y, and xtoB inverts that. The tests also cover the
 * datum-level BLHtoxyh/xyhtoBLH pair and the local XYZ routines. Every angle goes into Coord in
 * radians, so degree values are scaled by Rad or built with Dms first. Btox takes H by ref, and
 * the H it leaves is what the matching xtoB call is given. The test that changes the static
 * Coord.expandmethod puts it back in finally.
 */
using System;
using System.Collections.Generic;
using QUADATIA.CoordLib;
using Xunit;
using static CoordLib.Tests.TestData;

namespace CoordLib.Tests
{
    public class ProjectionTests
    {
        /// <summary>
        /// Converts degrees, minutes and seconds to radians, with the sign taken from the degrees
        /// alone. For example, Dms(-25, 43, 55.302) = -(25 + 0.716667 + 0.015362)° ≈ -25.732028°
        /// before scaling by Rad. With d = 0, Math.Sign gives 0, so the result is 0 whatever m and
        /// s are.
        /// </summary>
        private static double Dms(double d, double m, double s)
        {
            return (Math.Abs(d) + m / 60 + s / 3600) * Math.Sign(d) * Rad;
        }

        /// <summary>
        /// Yields each ProjectionEnum value as its own theory case, so every enum member gets the
        /// round trip below.
        /// </summary>
        public static IEnumerable<object[]> Kinds()
        {
            foreach (Coord.ProjectionEnum kind in Enum.GetValues(typeof(Coord.ProjectionEnum)))
                yield return new object[] { kind };
        }

        [Theory]
        [MemberData(nameof(Kinds))]
        public void Btox_then_xtoB_returns_the_point(Coord.ProjectionEnum kind)
        {
            // Hungarian cases use two points near 47°N 19°E. Every other kind uses two points
            // within about a degree of the 30°N, 114°E origin set below.
            bool hungary = kind == Coord.ProjectionEnum.Hungarian;
            double[,] points = hungary ? new double[,] { { 47.5, 19.05 }, { 46.9, 18.2 } } : new double[,] { { 30.3, 114.4 }, { 29.6, 113.7 } };
            // North and Eath are always set to the same value, so only the both-true and
            // both-false combinations are exercised.
            foreach (bool north in new[] { true, false })
            {
                for (int i = 0; i < 2; i++)
                {
                    QUADATIAProjPars par = new QUADATIAProjPars
                    {
                        Lo = 114 * Rad, Bo = 30 * Rad, B1 = 29 * Rad, B2 = 32 * Rad, Ko = 0.9996,
                        NF = 100000, EF = 500000, North = north, Eath = north
                    };
                    // Both oblique Mercator kinds get B1 = B2 = 40° instead of the 29°/32° pair
                    // the other kinds receive.
                    if (kind == Coord.ProjectionEnum.Mecator_Oblique || kind == Coord.ProjectionEnum.Mecator_Hotine_Oblique)
                    {
                        par.B1 = 40 * Rad;
                        par.B2 = 40 * Rad;
                    }
                    // The H that Btox leaves is passed to xtoB, so any height change made by the
                    // forward call reaches the inverse.
                    double H = 50, x = 0, y = 0, B = 0, L = 0, h = 0;
                    Coord.Btox(kind, 6378137, 298.257223563, par, points[i, 0] * Rad, points[i, 1] * Rad, ref H, ref x, ref y, par.North, par.Eath);
                    Coord.xtoB(kind, 6378137, 298.257223563, par, x, y, H, ref B, ref L, ref h, par.North, par.Eath);
                    // A tolerance of 1e-10 rad is about 6.4e-4 m on a 6.37e6 m radius, so the
                    // round trip must agree to under a millimetre.
                    Near(points[i, 0] * Rad, B, 1e-10);
                    Near(points[i, 1] * Rad, L, 1e-10);
                }
            }
        }

        /// <summary>
        /// Runs only the forward projection, with H = 0 and North/Eath true, and compares x with
        /// the expected northing and y with the expected easting, both in the units of a.
        /// </summary>
        private static void AssertGrid(Coord.ProjectionEnum kind, double a, double f, QUADATIAProjPars par, double B, double L, double N, double E, double tolerance)
        {
            double H = 0, x = 0, y = 0;
            Coord.Btox(kind, a, f, par, B, L, ref H, ref x, ref y, true, true);
            Near(N, x, tolerance);
            Near(E, y, tolerance);
        }

        [Fact]
        public void Btox_reproduces_the_EPSG_worked_examples()
        {
            //横轴墨卡托（OSGB 1936 / British National Grid），原点纬度49°以北加常数计入
            QUADATIAProjPars osgb = new QUADATIAProjPars { Lo = -2 * Rad, Ko = 0.9996012717 };
            double H = 0, x0 = 0, y0 = 0;
            // Projects the 49°N, 2°W origin with NF still 0, so the next line can choose NF that
            // puts this point at northing -100000; this relies on Btox adding NF to x.
            Coord.Btox(Coord.ProjectionEnum.UTM, 6377563.396, 299.3249646, osgb, 49 * Rad, -2 * Rad, ref H, ref x0, ref y0, true, true);
            osgb.NF = -100000 - x0;
            osgb.EF = 400000;
            AssertGrid(Coord.ProjectionEnum.UTM, 6377563.396, 299.3249646, osgb, 50.5 * Rad, 0.5 * Rad, 69740.50, 577274.99, 0.01);

            //南向横轴墨卡托（Hartebeesthoek94 / Lo29）
            AssertGrid(Coord.ProjectionEnum.TM_South, 6378137, 298.257223563, new QUADATIAProjPars { Lo = 29 * Rad },
                Dms(-25, 43, 55.302), Dms(28, 16, 57.479), 2847342.74, 71984.48, 0.01);

            //单标准纬线兰伯特（JAD69 / Jamaica National Grid）
            AssertGrid(Coord.ProjectionEnum.Lambert_1CCP, 6378206.4, 294.9786982, new QUADATIAProjPars { Bo = 18 * Rad, Lo = -77 * Rad, NF = 150000, EF = 250000 },
                Dms(17, 55, 55.80), Dms(-76, 56, 37.26), 142493.51, 255966.58, 0.01);

            //双标准纬线兰伯特（NAD27 / Texas South Central，美国测量英尺）
            double ft = 1200.0 / 3937;
            // The expected values and the 0.01 ft tolerance are multiplied by ft because a is
            // given in metres.
            AssertGrid(Coord.ProjectionEnum.Lambert_2CCP, 6378206.4, 294.9786982,
                new QUADATIAProjPars { Bo = Dms(27, 50, 0), Lo = -99 * Rad, B1 = Dms(28, 23, 0), B2 = Dms(30, 17, 0), EF = 2000000 * ft },
                28.5 * Rad, -96 * Rad, 254759.80 * ft, 2963503.91 * ft, 0.01 * ft);

            //斜轴赤平（Amersfoort / RD New）
            AssertGrid(Coord.ProjectionEnum.Oblique_Stereo, 6377397.155, 299.1528128,
                new QUADATIAProjPars { Bo = Dms(52, 9, 22.178), Lo = Dms(5, 23, 15.5), Ko = 0.9999079, NF = 463000, EF = 155000 },
                53 * Rad, 6 * Rad, 557057.739, 196105.283, 0.001);

            //卡西尼（Trinidad 1903 / Trinidad Grid，克拉克英尺计算，链=0.66英尺）
            AssertGrid(Coord.ProjectionEnum.CassiniSoldner, 20926348, 20926348 / (20926348.0 - 20855233),
                new QUADATIAProjPars { Bo = Dms(10, 26, 30), Lo = Dms(-61, 20, 0), NF = 325000 * 0.66, EF = 430000 * 0.66 },
                10 * Rad, -62 * Rad, 82536.22 * 0.66, 66644.94 * 0.66, 0.01 * 0.66);

            //霍梯纳斜轴墨卡托（Timbalai 1948 / RSO Borneo，A型）
            AssertGrid(Coord.ProjectionEnum.Mecator_Hotine_Oblique, 6377298.556, 300.8017,
                new QUADATIAProjPars { Bo = 4 * Rad, Lo = 115 * Rad, Ko = 0.99984, B1 = Dms(53, 18, 56.9537), B2 = Dms(53, 7, 48.3685) },
                Dms(5, 23, 14.1129), Dms(115, 48, 19.8196), 596562.78, 679245.73, 0.01);

            //斜轴墨卡托（Timbalai 1948 / RSO Borneo (m)，B型），正反算
            QUADATIAProjPars rso = new QUADATIAProjPars { Bo = 4 * Rad, Lo = 115 * Rad, Ko = 0.99984, B1 = Dms(53, 18, 56.9537), B2 = Dms(53, 7, 48.3685), NF = 442857.65, EF = 590476.87 };
            // The same point as the Hotine case is expected here, this time with NF/EF set, to
            // centimetre level.
            AssertGrid(Coord.ProjectionEnum.Mecator_Oblique, 6377298.556, 300.8017, rso, Dms(5, 23, 14.1129), Dms(115, 48, 19.8196), 596562.777, 679245.728, 0.01);
            double rsoB = 0, rsoL = 0, rsoH = 0;
            // The inverse runs from the expected grid values, and 1e-9 rad (about 6 mm) is the
            // accepted error in latitude and longitude.
            Coord.xtoB(Coord.ProjectionEnum.Mecator_Oblique, 6377298.556, 300.8017, rso, 596562.777, 679245.728, 0, ref rsoB, ref rsoL, ref rsoH, true, true);
            Near(Dms(5, 23, 14.1129), rsoB, 1e-9);
            Near(Dms(115, 48, 19.8196), rsoL, 1e-9);

            //匈牙利EOV（HD72 / EOV，EPSG:23700），正反算
            double[,] eov = { { 47.4979, 19.0402, 239299.475, 649369.245 }, { 46.25, 20.15, 101175.912, 734937.018 }, { 48.1, 17.3, 307702.012, 519765.867 } };
            // Each EOV row holds latitude and longitude in degrees, then the expected x and y. An
            // empty QUADATIAProjPars is passed, so the Hungarian kind is expected to need no
            // parameters.
            for (int i = 0; i < 3; i++)
            {
                AssertGrid(Coord.ProjectionEnum.Hungarian, 6378160, 298.247167427, new QUADATIAProjPars(), eov[i, 0] * Rad, eov[i, 1] * Rad, eov[i, 2], eov[i, 3], 0.01);
                double B = 0, L = 0, h = 0;
                Coord.xtoB(Coord.ProjectionEnum.Hungarian, 6378160, 298.247167427, new QUADATIAProjPars(), eov[i, 2], eov[i, 3], 0, ref B, ref L, ref h, true, true);
                Near(eov[i, 0] * Rad, B, 1e-9);
                Near(eov[i, 1] * Rad, L, 1e-9);
            }
        }

        [Fact]
        public void Gauss_with_a_projection_height_round_trips_and_lengthens_the_grid()
        {
            // Without PH, these projections give the reference distance d0 between the two points.
            QUADATIAProjPars flat = new QUADATIAProjPars { Lo = 114 * Rad, EF = 500000 };
            double[] x0 = new double[2], y0 = new double[2];
            double[,] points = { { 30.31, 114.42 }, { 30.18, 114.61 } };
            for (int i = 0; i < 2; i++)
            {
                double H = 100;
                Coord.Btox(Coord.ProjectionEnum.Guas3, 6378137, 298.257223563, flat, points[i, 0] * Rad, points[i, 1] * Rad, ref H, ref x0[i], ref y0[i], true, true);
            }
            double d0 = Math.Sqrt(Math.Pow(x0[1] - x0[0], 2) + Math.Pow(y0[1] - y0[0], 2));
            try
            {
                // The same checks must pass under all three ExpandMethod values.
                foreach (Coord.ExpandMethod method in new[] { Coord.ExpandMethod.unknow, Coord.ExpandMethod.translation, Coord.ExpandMethod.morph })
                {
                    Coord.expandmethod = method;
                    // PH = 800 with Bc between the two points defines the projection height for
                    // this case.
                    QUADATIAProjPars par = new QUADATIAProjPars { Lo = 114 * Rad, EF = 500000, PH = 800, Bc = 30.25 * Rad };
                    double[] x = new double[2], y = new double[2];
                    for (int i = 0; i < 2; i++)
                    {
                        double H = 100, B = 0, L = 0, h = 0;
                        Coord.Btox(Coord.ProjectionEnum.Guas3, 6378137, 298.257223563, par, points[i, 0] * Rad, points[i, 1] * Rad, ref H, ref x[i], ref y[i], true, true);
                        // With 100 m passed in and PH = 800, Btox must leave H near 100 − 800 =
                        // −700.
                        Near(-700, H, 0.05);
                        Coord.xtoB(Coord.ProjectionEnum.Guas3, 6378137, 298.257223563, par, x[i], y[i], H, ref B, ref L, ref h, true, true);
                        Near(points[i, 0] * Rad, B, 1e-11);
                        Near(points[i, 1] * Rad, L, 1e-11);
                        // xtoB, fed the reduced H, must give back the original 100 m.
                        Near(100, h, 1e-6);
                    }
                    double d = Math.Sqrt(Math.Pow(x[1] - x[0], 2) + Math.Pow(y[1] - y[0], 2));
                    // Raising the surface by 800 m should stretch grid distances by about 800 /
                    // 6371000 ≈ 1.256e-4, and the line after requires the distance to grow.
                    Near(800 / 6371000.0, d / d0 - 1, 3e-5);
                    Assert.True(d > d0);
                }
            }
            finally
            {
                // Puts the static setting back so later tests see the default.
                Coord.expandmethod = Coord.ExpandMethod.unknow;
            }
        }

        [Fact]
        public void xyhtoBLH_undoes_BLHtoxyh_for_Gauss_and_UTM_datums()
        {
            QUADATIATempPar temp = Ellipsoids();
            // Datum versions 16 and 17 are both tested.
            foreach (int version in new[] { 16, 17 })
            {
                // The UTM variant is the Gauss datum with a different projection kind, a 117°
                // central meridian and scale 0.9996. Both datums convert the same point.
                QUADATIADatumPar utm = GaussDatum(version);
                utm.nProj = (int)Coord.ProjectionEnum.UTM;
                utm.PPs.Lo = 117 * Rad;
                utm.PPs.Ko = 0.9996;
                foreach (QUADATIADatumPar datum in new[] { GaussDatum(version), utm })
                {
                    double x = 0, y = 0, h = 0, B = 0, L = 0, H = 0;
                    Coord.BLHtoxyh(datum, temp, 30.5 * Rad, 114.7 * Rad, 55.5, ref x, ref y, ref h);
                    Coord.xyhtoBLH(datum, temp, x, y, h, ref B, ref L, ref H);
                    Near(30.5 * Rad, B, 1e-10);
                    Near(114.7 * Rad, L, 1e-10);
                    // Height is held to 0.1 mm, while the angles are held to 1e-10 rad.
                    Near(55.5, H, 1e-4);
                }
            }
        }

        [Fact]
        public void XYZ2LocalXYZBLH_and_xyh2LocalXYZBLH_return_the_local_point()
        {
            QUADATIATempPar temp = Ellipsoids();
            double B0 = 30.5 * Rad, L0 = 114.7 * Rad, H0 = 48.2, X0 = 0, Y0 = 0, Z0 = 0;
            // The expected local point is built by hand: B0/L0/H0 on the 6378245 / 298.3 ellipsoid
            // (index 1 of Ellipsoids) become geocentric X0/Y0/Z0.
            Coord.BtoX(6378245, 298.3, B0, L0, H0, ref X0, ref Y0, ref Z0);
            double X84 = X0, Y84 = Y0, Z84 = Z0;
            // A copy is shifted with Seven(), the same parameters GaussDatum carries, to give the
            // source-side input that XYZ2LocalXYZBLH must map back to X0/Y0/Z0.
            Coord.XtoX_Bursa_Simple_False__(Seven(), ref X84, ref Y84, ref Z84);

            foreach (int version in new[] { 16, 17 })
            {
                QUADATIADatumPar datum = GaussDatum(version);
                double X = 0, Y = 0, Z = 0, B = 0, L = 0, H = 0;
                Coord.XYZ2LocalXYZBLH(datum, temp, X84, Y84, Z84, ref X, ref Y, ref Z, ref B, ref L, ref H);
                Near(B0, B, 1e-10); Near(L0, L, 1e-10); Near(H0, H, 1e-4);
                Near(X0, X, 1e-3); Near(Y0, Y, 1e-3); Near(Z0, Z, 1e-3);

                //平面四参数在反算前去除
                datum.nPlaneMethod = 1;
                // These four parameters are applied to the projected grid by xtox below.
                // xyh2LocalXYZBLH must remove them before projecting back, or B and L would miss
                // B0 and L0.
                datum.FPs = new QUADATIAFourPar { DX = 120.5, DY = -80.25, T = 1e-4, K = 1.00001 };
                double x = 0, y = 0, h = H0;
                // Projects with the target ellipsoid and the datum's own PPs, giving the grid the
                // datum itself would produce.
                Coord.Btox(Coord.ProjectionEnum.Guas3, 6378245, 298.3, datum.PPs, B0, L0, ref h, ref x, ref y, true, true);
                Coord.xtox(datum.FPs, ref x, ref y);
                Coord.xyh2LocalXYZBLH(datum, temp, x, y, H0, ref B, ref L, ref H, ref X, ref Y, ref Z);
                Near(B0, B, 1e-10); Near(L0, L, 1e-10);
                Near(X0, X, 1e-3); Near(Z0, Z, 1e-3);
            }
        }
    }
}
