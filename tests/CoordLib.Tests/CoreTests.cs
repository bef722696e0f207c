/*
 * Tests the static Coord routines against expected values built from known inputs. The routines
 * covered are geodetic/Cartesian round trips, seven-parameter transform pairs, least-squares
 * parameter estimation, height-anomaly fitting, the BLHtoxyh overloads, zone numbers and
 * restricted or encrypted datums. Estimation tests first generate exact target points from known
 * parameters, using LinearBursa, Stations, HeightPoints or inline formulas, and then require the
 * solver to return those parameters. Several tests write static Coord fields (e2formula,
 * IsMsgBoxShowed, ReceiverID, processing state) that every test in the process shares, and reset
 * most of them in finally blocks. HeightPoints is internal and is reused by PlaneHeightTests.
 */
using System;
using Algorithm;
using QUADATIA.CoordLib;
using Xunit;
using static CoordLib.Tests.TestData;

namespace CoordLib.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Common signature for the forward and inverse transforms, so each pair fits in one array.
        /// The lambdas below adapt the XtoX overload that also takes a ConvertEnum.
        /// </summary>
        private delegate void Transform(QUADATIASevenPar par, ref double X, ref double Y, ref double Z);

        /// <summary>
        /// Converts 31.5°, 117.25°, 85.4 m to Cartesian on the ellipsoid a = 6378137, 1/f =
        /// 298.257223563 and back, once for each e2formula value. B and L must return within 1e-12
        /// rad and H within a micrometre.
        /// </summary>
        [Fact]
        public void BtoX_then_XtoB_returns_the_point()
        {
            // e2formula is static, so the finally puts it back to 0 even when an assertion fails;
            // otherwise later BtoX/XtoB calls in other tests would run with formula 1.
            try
            {
                //e2formula为1时不在椭球表中的椭球按第一偏心率计算
                foreach (int formula in new[] { 0, 1 })
                {
                    Coord.e2formula = formula;
                    double X = 0, Y = 0, Z = 0, B = 0, L = 0, H = 0;
                    Coord.BtoX(6378137, 298.257223563, 31.5 * Rad, 117.25 * Rad, 85.4, ref X, ref Y, ref Z);
                    Coord.XtoB(6378137, 298.257223563, X, Y, Z, ref B, ref L, ref H);
                    Near(31.5 * Rad, B, 1e-12);
                    Near(117.25 * Rad, L, 1e-12);
                    Near(85.4, H, 1e-6);
                }
            }
            finally
            {
                Coord.e2formula = 0;
            }
        }

        /// <summary>
        /// Each pair is a forward transform and its inverse. The forward step must move X by more
        /// than 10 m, so a transform that does nothing cannot pass. The inverse must then bring all
        /// three coordinates back within 1 mm.
        /// </summary>
        [Fact]
        public void Seven_parameter_transforms_and_their_inverses_bring_points_back()
        {
            QUADATIASevenPar par = Seven();
            // X0, Y0, Z0 give the Molodenski–Badekas pair its reference point near the test point;
            // the other pairs receive the same parameter set.
            par.X0 = -2100000; par.Y0 = 4800000; par.Z0 = 3300000;
            Transform[][] pairs =
            {
                new Transform[] { (QUADATIASevenPar p, ref double X, ref double Y, ref double Z) => Coord.XtoX(Coord.ConvertEnum.Bursa, p, ref X, ref Y, ref Z), Coord.XtoX_Bursa_Simple_False__ },
                new Transform[] { (QUADATIASevenPar p, ref double X, ref double Y, ref double Z) => Coord.XtoX(Coord.ConvertEnum.MolodenskiBadekas, p, ref X, ref Y, ref Z), Coord.XtoX_MolodenskiBadekas_Reverse },
                new Transform[] { Coord.X2XBursa, Coord.X2XBursa_Inverse },
                new Transform[] { Coord.XtoX_Bursa_Simple111, Coord.XtoX_Bursa_Simple_False },
            };
            foreach (Transform[] pair in pairs)
            {
                // Fresh coordinates for every pair, because both transforms overwrite X, Y, Z
                // through ref.
                double X = -2148744.4, Y = 4426641.2, Z = 4044655.9;
                pair[0](par, ref X, ref Y, ref Z);
                Assert.True(Math.Abs(X + 2148744.4) > 10);
                pair[1](par, ref X, ref Y, ref Z);
                Near(-2148744.4, X, 1e-3);
                Near(4426641.2, Y, 1e-3);
                Near(4044655.9, Z, 1e-3);
            }
        }

        /// <summary>
        /// Target points come from the four source points with a known shift (dx, dy), rotation t
        /// in radians and scale k, so an exact fit exists. GetFourPar on all four points must
        /// recover them. The shifts are checked to 0.1 mm, the rotation and scale to 1e-12.
        /// </summary>
        [Fact]
        public void GetFourPar_recovers_the_parameters_and_needs_two_points()
        {
            double dx = 1234.5, dy = -2345.6, t = 0.0123, k = 1.0000456;
            double[,] source = { { 3380000, 510000 }, { 3381200, 512500 }, { 3378400, 513300 }, { 3379100, 508600 } };
            QUADATIACalusFour[] pairs = new QUADATIACalusFour[4];
            for (int i = 0; i < 4; i++)
            {
                pairs[i].SX = source[i, 0];
                pairs[i].SY = source[i, 1];
                pairs[i].DX = dx + k * (source[i, 0] * Math.Cos(t) - source[i, 1] * Math.Sin(t));
                pairs[i].DY = dy + k * (source[i, 1] * Math.Cos(t) + source[i, 0] * Math.Sin(t));
            }
            QUADATIAFourPar par = new QUADATIAFourPar();
            // The second argument is the number of points to use; the same array with a count of 1
            // must be rejected.
            Assert.True(Coord.GetFourPar(pairs, 4, ref par));
            Near(dx, par.DX, 1e-4);
            Near(dy, par.DY, 1e-4);
            Near(t, par.T, 1e-12);
            Near(k, par.K, 1e-12);
            Assert.False(Coord.GetFourPar(pairs, 1, ref par));
        }

        /// <summary>
        /// Produces exact target points with the linearised Bursa–Wolf model. The scale is s = 1 +
        /// K·1e-6, so K is in ppm, and the rotations enter only as first-order cross terms. A
        /// least-squares solver for that model should therefore reproduce the parameters from
        /// Seven() to the tolerances in AssertSeven.
        /// </summary>
        private static ZHDPT[] LinearBursa(ZHDPT[] source, QUADATIASevenPar p)
        {
            ZHDPT[] target = new ZHDPT[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                double s = 1 + p.K * 1e-6, X = source[i].X, Y = source[i].Y, Z = source[i].Z;
                target[i].X = p.DX + s * X + p.WZ * Y - p.WY * Z;
                target[i].Y = p.DY + s * Y - p.WZ * X + p.WX * Z;
                target[i].Z = p.DZ + s * Z + p.WY * X - p.WX * Y;
            }
            return target;
        }

        /// <summary>
        /// Four stations between 31.2° and 31.8°N, 117.1° and 117.9°E, at 30 to 120 m, converted to
        /// WGS84-sized Cartesian coordinates with BtoX. They serve as the source points of the
        /// seven-parameter fits.
        /// </summary>
        internal static ZHDPT[] Stations()
        {
            double[,] blh = { { 31.2, 117.1, 30 }, { 31.6, 117.5, 80 }, { 31.3, 117.9, 45 }, { 31.8, 117.3, 120 } };
            ZHDPT[] points = new ZHDPT[4];
            for (int i = 0; i < 4; i++)
                Coord.BtoX(6378137, 298.257223563, blh[i, 0] * Rad, blh[i, 1] * Rad, blh[i, 2], ref points[i].X, ref points[i].Y, ref points[i].Z);
            return points;
        }

        /// <summary>
        /// Shifts are compared to 1 cm and K to 1e-3 ppm, while the rotation tolerance is left to
        /// the caller.
        /// </summary>
        private static void AssertSeven(QUADATIASevenPar expected, QUADATIASevenPar actual, double angleTolerance)
        {
            Near(expected.DX, actual.DX, 1e-2);
            Near(expected.DY, actual.DY, 1e-2);
            Near(expected.DZ, actual.DZ, 1e-2);
            Near(expected.WX, actual.WX, angleTolerance);
            Near(expected.WY, actual.WY, angleTolerance);
            Near(expected.WZ, actual.WZ, angleTolerance);
            Near(expected.K, actual.K, 1e-3);
        }

        /// <summary>
        /// Four stations give twelve equations for seven unknowns. With a count of 2 there are only
        /// six equations, so GetSevenPar_Bursa must return false.
        /// </summary>
        [Fact]
        public void GetSevenPar_Bursa_recovers_the_parameters_and_needs_three_points()
        {
            ZHDPT[] source = Stations();
            ZHDPT[] target = LinearBursa(source, Seven());
            QUADATIASevenPar par = new QUADATIASevenPar();
            Assert.True(Coord.GetSevenPar_Bursa(4, source, target, ref par));
            AssertSeven(Seven(), par, 1e-10);
            Assert.False(Coord.GetSevenPar_Bursa(2, source, target, ref par));
        }

        /// <summary>
        /// Targets are rotated by t and scaled by k about (x0, y0) = (1175, 2325), which is the
        /// mean of the four source points: (1000 + 1500 + 900 + 1300) / 4 and (2000 + 2600 + 2900 +
        /// 1800) / 4. With one point only a shift is found, equal to that point's DX − SX, and X0
        /// is its SX. With two points the shift is the mean difference and X0 the mean SX. With all
        /// four, the shift, rotation and scale must come back exactly.
        /// </summary>
        [Fact]
        public void GetLGOOneStepPar_recovers_shift_rotation_and_scale()
        {
            double[,] source = { { 1000, 2000 }, { 1500, 2600 }, { 900, 2900 }, { 1300, 1800 } };
            double dx = 25.5, dy = -13.25, t = 0.002, k = 0.99998, x0 = 1175, y0 = 2325;
            ZHDLGOCalusOneStep[] pts = new ZHDLGOCalusOneStep[4];
            for (int i = 0; i < 4; i++)
            {
                double u = source[i, 0] - x0, v = source[i, 1] - y0;
                pts[i].SX = source[i, 0];
                pts[i].SY = source[i, 1];
                pts[i].DX = x0 + dx + k * (u * Math.Cos(t) - v * Math.Sin(t));
                pts[i].DY = y0 + dy + k * (v * Math.Cos(t) + u * Math.Sin(t));
            }
            QUADATIAKoreaEightPar par = new QUADATIAKoreaEightPar();

            // The one- and two-point fits get copies, so pts reaches the four-point fit as built
            // even if a call writes into the array it is given.
            Assert.True(Coord.GetLGOOneStepPar((ZHDLGOCalusOneStep[])pts.Clone(), 1, 0.5, 2.0, ref par));
            Near(pts[0].DX - pts[0].SX, par.DX, 1e-9);
            Assert.Equal(pts[0].SX, par.X0);

            Assert.True(Coord.GetLGOOneStepPar((ZHDLGOCalusOneStep[])pts.Clone(), 2, 0.5, 2.0, ref par));
            Near((pts[0].DY - pts[0].SY + pts[1].DY - pts[1].SY) / 2, par.DY, 1e-9);
            Near((pts[0].SX + pts[1].SX) / 2, par.X0, 1e-9);

            Assert.True(Coord.GetLGOOneStepPar(pts, 4, 0.5, 2.0, ref par));
            Near(dx, par.DX, 1e-6);
            Near(dy, par.DY, 1e-6);
            Near(t, par.T, 1e-12);
            Near(k, par.K, 1e-12);
            Near(x0, par.X0, 1e-9);
        }

        /// <summary>
        /// Uses the same synthetic stations as the Bursa test. Source coordinates go into x, y, h
        /// and targets into X0, Y0, H. The result is copied into a QUADATIASevenPar so AssertSeven
        /// can compare it, and a two-point array must fail.
        /// </summary>
        [Fact]
        public void GetLGOOneStepSevenPar_recovers_the_seven_parameters_and_needs_three_points()
        {
            ZHDPT[] source = Stations();
            ZHDPT[] target = LinearBursa(source, Seven());
            ZHDLGOCalusOneStepSeven[] pts = new ZHDLGOCalusOneStepSeven[4];
            for (int i = 0; i < 4; i++)
            {
                pts[i].x = source[i].X; pts[i].y = source[i].Y; pts[i].h = source[i].Z;
                pts[i].X0 = target[i].X; pts[i].Y0 = target[i].Y; pts[i].H = target[i].Z;
            }
            ZHDLGOOneStepSeven par = new ZHDLGOOneStepSeven();
            Assert.True(Coord.GetLGOOneStepSevenPar(pts, ref par));
            AssertSeven(Seven(), new QUADATIASevenPar(par.DX, par.DY, par.DZ, par.WX, par.WY, par.WZ, par.K), 1e-10);
            Assert.False(Coord.GetLGOOneStepSevenPar(new[] { pts[0], pts[1] }, ref par));
        }

        /// <summary>
        /// 由已知曲面生成高程点：N = a + b·dx + c·dy + d·dx² + e·dy² + f·dx·dy，dx、dy相对末点
        /// </summary>
        internal static QUADATIACalusH[] HeightPoints(double[] s)
        {
            // Eight points within about 400 m of (3380000, 510000). The last point is exactly
            // there, so its dx = dy = 0 and its anomaly equals s[0].
            double[,] xy = { { 3380100, 510200 }, { 3380400, 510050 }, { 3379800, 509700 }, { 3380300, 509600 }, { 3379700, 510300 }, { 3380050, 509900 }, { 3379950, 510450 }, { 3380000, 510000 } };
            QUADATIACalusH[] pts = new QUADATIACalusH[8];
            for (int i = 0; i < 8; i++)
            {
                double dx = xy[i, 0] - 3380000, dy = xy[i, 1] - 510000;
                pts[i].X = xy[i, 0];
                pts[i].Y = xy[i, 1];
                // H = 40 + i gives every point a different height. Z is H plus the surface value,
                // so Z − H is exactly the anomaly the fit should find.
                pts[i].H = 40 + i;
                pts[i].Z = pts[i].H + s[0] + s[1] * dx + s[2] * dy + s[3] * dx * dx + s[4] * dy * dy + s[5] * dx * dy;
            }
            return pts;
        }

        /// <summary>
        /// For Constant, Pane and Curve the surfaces have 1, 3 and 6 nonzero coefficients, so each
        /// model is checked on the terms it carries. For example, A must be 12.5 for all three, and
        /// F = 3e-9 only for Curve.
        /// </summary>
        [Fact]
        public void GetHFixPar_fits_each_surface_and_HFixCalus_reproduces_the_anomalies()
        {
            double[][] surfaces = { new[] { 12.5, 0, 0, 0, 0, 0 }, new[] { 12.5, 2e-5, -3e-5, 0, 0, 0 }, new[] { 12.5, 2e-5, -3e-5, 4e-9, -2e-9, 3e-9 } };
            Coord.HFixEnum[] models = { Coord.HFixEnum.Constant, Coord.HFixEnum.Pane, Coord.HFixEnum.Curve };
            for (int m = 0; m < 3; m++)
            {
                ZHDHFixPar par = new ZHDHFixPar();
                QUADATIACalusH[] pts = HeightPoints(surfaces[m]), nine = HeightPoints(surfaces[m]);
                // Array.Resize fills the new slot with a zeroed point.
                Array.Resize(ref nine, 9);  //第9点偏离曲面，nUsed为8时不参与拟合
                // This overload fits the first 8 entries only. The overload at the next call takes
                // the whole array and also returns D, rms and sigma.
                Assert.True(Coord.GetHFixPar(nine, 8, models[m], ref par));
                Near(surfaces[m][0], par.A, 1e-6);
                if (m > 0)
                {
                    Near(surfaces[m][1], par.B, 1e-10);
                    Near(surfaces[m][2], par.C, 1e-10);
                }
                if (m > 1)
                    Near(surfaces[m][5], par.F, 1e-13);

                Matrix D = new Matrix();
                double rms = 0, sigma = 0, sig = 0;
                Assert.True(Coord.GetHFixPar(pts, models[m], ref par, ref D, ref rms, ref sigma));
                // The data lie exactly on the surface, so rms must be near zero, and HFixCalus
                // must give back each point's Z − H.
                Near(0, rms, 1e-4);
                //拟合不改动调用者的点
                foreach (QUADATIACalusH p in pts)
                    Near(p.Z - p.H, Coord.HFixCalus(models[m], par, p.X, p.Y, D, ref sig), 1e-4);
            }
            ZHDHFixPar none = new ZHDHFixPar();
            // A count of 0 points must make the fit fail.
            Assert.False(Coord.GetHFixPar(HeightPoints(surfaces[0]), 0, Coord.HFixEnum.Constant, ref none));
        }

        /// <summary>
        /// Fits an anomaly of 8.5 + 3e-4·r − 2e-7·r², where r is the distance from the centroid of
        /// the eight points. A, B, C must match these coefficients and X0 the centroid. The test
        /// also checks that pts[0].X is unchanged after the call.
        /// </summary>
        [Fact]
        public void GetHFixParPolyCurve_fits_the_radial_surface()
        {
            QUADATIACalusH[] pts = HeightPoints(new double[6]);
            double x0 = 0, y0 = 0;
            // Running mean of X and Y over the eight points.
            foreach (QUADATIACalusH p in pts) { x0 += p.X / 8; y0 += p.Y / 8; }
            for (int i = 0; i < 8; i++)
            {
                double r = Math.Sqrt(Math.Pow(pts[i].X - x0, 2) + Math.Pow(pts[i].Y - y0, 2));
                pts[i].Z = pts[i].H + 8.5 + 3e-4 * r - 2e-7 * r * r;
            }
            double rms = 0, sigma = 0;
            Matrix D = new Matrix();
            ZHDHFixPar par = Coord.GetHFixParPolyCurve(pts, ref rms, ref sigma, ref D);
            Assert.Equal(HeightPoints(new double[6])[0].X, pts[0].X);
            Near(8.5, par.A, 1e-6);
            Near(3e-4, par.B, 1e-9);
            Near(-2e-7, par.C, 1e-12);
            Near(x0, par.X0, 1e-6);
        }

        /// <summary>
        /// Ten points spread over about 10 km. Curve data are a quadratic in offsets from point 9,
        /// and OneStep data a radial quadratic about (3379850, 509250). Each fit must recover A
        /// within 1 mm and reproduce every Z − H through HeightFix; for Curve, HFixCalus is checked
        /// as well.
        /// </summary>
        [Fact]
        public void Curve_and_one_step_fits_reproduce_their_surfaces_over_a_ten_kilometre_net()
        {
            double[,] xy = { { 3375000, 505000 }, { 3385000, 505500 }, { 3384000, 514000 }, { 3375500, 513500 }, { 3380000, 509000 }, { 3377000, 511000 }, { 3383000, 507500 }, { 3379000, 506000 }, { 3381500, 512500 }, { 3378500, 508500 } };
            QUADATIACalusH[] curve = new QUADATIACalusH[10], oneStep = new QUADATIACalusH[10];
            for (int i = 0; i < 10; i++)
            {
                double dx = xy[i, 0] - xy[9, 0], dy = xy[i, 1] - xy[9, 1], r = Math.Sqrt(Math.Pow(xy[i, 0] - 3379850, 2) + Math.Pow(xy[i, 1] - 509250, 2));
                curve[i].X = oneStep[i].X = xy[i, 0];
                curve[i].Y = oneStep[i].Y = xy[i, 1];
                curve[i].H = oneStep[i].H = 40 + i + (i % 2 - 0.5) * 4e-4;   //含±0.2毫米误差
                curve[i].Z = 40 + i + 12.247 + 2e-5 * dx - 3e-5 * dy + 4e-10 * dx * dx - 2e-10 * dy * dy + 3e-10 * dx * dy;
                oneStep[i].Z = 40 + i + 12.3 + 3e-4 * r - 2e-8 * r * r;
            }
            foreach (Coord.HFixEnum model in new[] { Coord.HFixEnum.Curve, Coord.HFixEnum.OneStep })
            {
                QUADATIACalusH[] pts = model == Coord.HFixEnum.Curve ? curve : oneStep;
                ZHDHFixPar par = new ZHDHFixPar();
                Matrix D = new Matrix();
                double rms = 0, sigma = 0, sig = 0;
                // A copy is fitted so the checks below read the points as built.
                Assert.True(Coord.GetHFixPar((QUADATIACalusH[])pts.Clone(), model, ref par, ref D, ref rms, ref sigma));
                Near(model == Coord.HFixEnum.Curve ? 12.247 : 12.3, par.A, 1e-3);
                Near(0, rms, 1e-3);
                foreach (QUADATIACalusH p in pts)
                {
                    Near(p.Z - p.H, Coord.HeightFix(model, par, p.X, p.Y), 1e-3);
                    if (model == Coord.HFixEnum.Curve)
                        Near(p.Z - p.H, Coord.HFixCalus(model, par, p.X, p.Y, D, ref sig), 1e-3);
                }
            }
        }

        /// <summary>
        /// Builds the expected result from primitives. BtoX on WGS84 is followed by a Bursa
        /// seven-parameter shift, then XtoB on the 6378245 / 298.3 ellipsoid, then a 3-degree Gauss
        /// projection at 114°E with 500 km false easting. Each BLHtoxyh overload must match this
        /// chain for datum versions 16 and 17.
        /// </summary>
        [Fact]
        public void BLHtoxyh_overloads_match_the_primitive_chain()
        {
            QUADATIATempPar temp = Ellipsoids();
            foreach (int version in new[] { 16, 17 })
            {
                QUADATIADatumPar datum = GaussDatum(version);
                double B = 30.5 * Rad, L = 114.7 * Rad, H = 55.5;
                double X = 0, Y = 0, Z = 0, b = 0, l = 0, hl = 0, ex = 0, ey = 0;
                Coord.BtoX(6378137, 298.257223563, B, L, H, ref X, ref Y, ref Z);
                Coord.XtoX(Coord.ConvertEnum.Bursa, Seven(), ref X, ref Y, ref Z);
                Coord.XtoB(6378245, 298.3, X, Y, Z, ref b, ref l, ref hl);
                double eh = hl;
                Coord.Btox(Coord.ProjectionEnum.Guas3, 6378245, 298.3, new QUADATIAProjPars { Lo = 114 * Rad, EF = 500000 }, b, l, ref eh, ref ex, ref ey, true, true);
                // Prefixes zone 38 (114° / 3) to the easting formatted with seven integer digits.
                // For example, 567890.123 becomes "380567890.123", which is 38·1e7 + 567890.123.
                double zoned = double.Parse("38" + ey.ToString("0000000.000"));

                double x = 0, y = 0, h = 0, hellip = 0, b54 = 0, l54 = 0, h54 = 0;
                // The three-ref overload returns the zoned easting. The overload with hellip
                // returns the easting without zone and the ellipsoidal height in hellip. The
                // six-ref overload returns the zoned easting and the latitude on the second
                // ellipsoid in b54.
                Coord.BLHtoxyh(datum, temp, B, L, H, ref x, ref y, ref h);
                Near(ex, x, 1e-6); Near(zoned, y, 1e-6); Near(hl, h, 1e-6);
                Coord.BLHtoxyh(datum, temp, B, L, H, ref x, ref y, ref h, ref hellip);
                Near(ex, x, 1e-6); Near(ey, y, 1e-6); Near(hl, h, 1e-6); Near(hl, hellip, 1e-6);
                Coord.BLHtoxyh(datum, temp, B, L, H, ref x, ref y, ref h, ref b54, ref l54, ref h54);
                Near(ex, x, 1e-6); Near(zoned, y, 1e-6); Near(b, b54, 1e-12);
            }
        }

        /// <summary>
        /// One datum allows only devices R200 and R300 and has an expiry year far ahead; the other
        /// has an expiry year in the past. For either datum, every overload must write −9999 to x,
        /// y and h.
        /// </summary>
        [Fact]
        public void BLHtoxyh_refuses_a_foreign_device_or_an_expired_datum()
        {
            QUADATIATempPar temp = Ellipsoids();
            Coord.IsMsgBoxShowed = true;
            try
            {
                QUADATIADatumPar foreign = GaussDatum(17);
                foreign.IsEncrypted = 1;
                foreign.IsLimitDevice = true;
                foreign.LimitedDeviceID = "R200,R300,";
                foreign.expirDateYear = 2999;
                QUADATIADatumPar expired = GaussDatum(17);
                expired.IsEncrypted = 1;
                expired.expirDateYear = 2020;
                //先以未连接接收机（初值）检查，再以未列出的接收机检查
                foreach (QUADATIADatumPar datum in new[] { foreign, foreign, expired })
                {
                    double x = 0, y = 0, h = 0, e = 0, b = 0, l = 0;
                    Coord.BLHtoxyh(datum, temp, 0.5, 2.0, 10, ref x, ref y, ref h);
                    Assert.Equal(new[] { -9999d, -9999d, -9999d }, new[] { x, y, h });
                    // Outputs are zeroed between calls so each assertion sees what that call
                    // wrote.
                    x = y = h = 0;
                    Coord.BLHtoxyh(datum, temp, 0.5, 2.0, 10, ref x, ref y, ref h, ref e);
                    Assert.Equal(new[] { -9999d, -9999d, -9999d }, new[] { x, y, h });
                    x = y = h = 0;
                    Coord.BLHtoxyh(datum, temp, 0.5, 2.0, 10, ref x, ref y, ref h, ref b, ref l, ref e);
                    Assert.Equal(new[] { -9999d, -9999d, -9999d }, new[] { x, y, h });
                    Coord.ReceiverID = "R100";
                }
            }
            finally
            {
                // IsEncrypted and ReceiverID are static, so they are cleared here for the
                // conversions in later tests.
                Coord.IsEncrypted = 0;
                Coord.ReceiverID = null;
            }
        }

        /// <summary>
        /// Projects a point 0.6° west of each central meridian. AddReelNumber must add zone·1e7 to
        /// the easting and DeleteReelNumber remove it again. xtoB then gets a new parameter set
        /// without bAdd and the unzoned easting; it must return the point and leave fresh.Lo at the
        /// meridian.
        /// </summary>
        [Fact]
        public void Zone_numbers_are_added_and_removed_and_xtoB_finds_the_central_meridian()
        {
            //3度带120°为第40带；6度带93°为第16带，中央子午线为6n - 3
            Coord.ProjectionEnum[] kinds = { Coord.ProjectionEnum.Guas3, Coord.ProjectionEnum.Guass6 };
            double[] meridians = { 120, 93 };
            int[] zones = { 40, 16 };
            for (int i = 0; i < 2; i++)
            {
                QUADATIAProjPars par = new QUADATIAProjPars { Lo = meridians[i] * Rad, EF = 500000, bAdd = true };
                double H = 0, x = 0, y = 0, B = 0, L = 0, h = 0;
                Coord.Btox(kinds[i], 6378137, 298.257223563, par, 39.9 * Rad, (meridians[i] - 0.6) * Rad, ref H, ref x, ref y, true, true);
                double easting = y;
                Coord.AddReelNumber(kinds[i], par, ref y);
                Near(zones[i] * 1e7 + easting, y, 1e-3);
                Coord.DeleteReelNumber(kinds[i], par, ref y);
                Near(easting, y, 1e-3);

                QUADATIAProjPars fresh = new QUADATIAProjPars { Lo = meridians[i] * Rad, EF = 500000 };
                Coord.xtoB(kinds[i], 6378137, 298.257223563, fresh, x, easting, 0, ref B, ref L, ref h, true, true);
                Near(39.9 * Rad, B, 1e-10);
                Near((meridians[i] - 0.6) * Rad, L, 1e-10);
                Near(meridians[i] * Rad, fresh.Lo, 1e-12);
            }
        }

        /// <summary>
        /// A plain datum and an encrypted copy are limited to devices R200 and R100, while
        /// ReceiverID is R100. The copy's projection and seven parameters are encrypted with 3.
        /// Every repeated call on the copy must give the plain result to a micrometre, first for
        /// Gauss and then for UTM at 117°E with scale 0.9996.
        /// </summary>
        [Fact]
        public void An_encrypted_datum_converts_as_the_plain_one_on_every_call()
        {
            QUADATIATempPar temp = Ellipsoids();
            Coord.ReceiverID = "R100";
            try
            {
                foreach (bool utm in new[] { false, true })
                {
                    QUADATIADatumPar plain = GaussDatum(17), secret = GaussDatum(17);
                    // UTM settings go onto both datums before the encryption fields are set, so
                    // the two differ only in those fields.
                    foreach (QUADATIADatumPar datum in new[] { plain, secret })
                    {
                        if (utm)
                        {
                            datum.nProj = (int)Coord.ProjectionEnum.UTM;
                            datum.PPs.Lo = 117 * Rad;
                            datum.PPs.Ko = 0.9996;
                        }
                    }
                    secret.IsEncrypted = 1;
                    secret.IsLimitDevice = true;
                    secret.LimitedDeviceID = "R200,R100";
                    secret.expirDateYear = 2999;
                    secret.PPs.EncryptionPWD = 3;
                    secret.PPs.Encrypt(3);
                    secret.SPs.EncryptionPWD = 3;
                    secret.SPs.Encrypt(3);
                    double[] expected = new double[3];
                    Coord.BLHtoxyh(plain, temp, 30.5 * Rad, 114.7 * Rad, 55.5, ref expected[0], ref expected[1], ref expected[2]);
                    // Three calls in a row show that a conversion does not change the datum in a
                    // way that alters the next result.
                    for (int call = 0; call < 3; call++)
                    {
                        double[] r = new double[3];
                        Coord.BLHtoxyh(secret, temp, 30.5 * Rad, 114.7 * Rad, 55.5, ref r[0], ref r[1], ref r[2]);
                        for (int k = 0; k < 3; k++)
                            Near(expected[k], r[k], 1e-6);
                    }
                }
            }
            finally
            {
                Coord.IsEncrypted = 0;
                Coord.ReceiverID = null;
            }
        }
    }
}
