/*
 * Tests the plane and height stages of BLHtoxyh and their inversion by xyhtoBLH at 30.5°N,
 * 114.7°E, 55.5 m. PlaneDatum makes both ellipsoids equal and switches off the ellipsoid
 * conversion. The expected value is then a Gauss projection at 114°E from Project, with the stage
 * under test applied by hand. RoundTrip checks the forward result and that the inverse returns the
 * start point. Cases cover plane methods 1, 2, 4, 5, 6 and 7, regression and Molodenski–Badekas
 * datum shifts, height models, processing mode 1, UserType 3 and agreement of the three overloads.
 */
using System;
using Algorithm;
using QUADATIA.CoordLib;
using Xunit;
using static CoordLib.Tests.TestData;

namespace CoordLib.Tests
{
    public class PlaneHeightTests
    {
        private const double B0 = 30.5 * Rad, L0 = 114.7 * Rad, H0 = 55.5;
        /// <summary>
        /// Rotation in radians and scale factor used by the four-parameter cases.
        /// </summary>
        private const double T = 2e-4, K = 1.00003;

        /// <summary>
        /// 无椭球转换的WGS84高斯3度带基准
        /// </summary>
        private static QUADATIADatumPar PlaneDatum()
        {
            QUADATIADatumPar datum = GaussDatum(17);
            datum.eConvertMethod = 0;
            datum.PPs.bAdd = false;
            // Copying SEAxis and SEOblate into LEAxis and LEOblate makes the two ellipsoids
            // identical.
            datum.LEAxis = datum.SEAxis;
            datum.LEOblate = datum.SEOblate;
            return datum;
        }

        /// <summary>
        /// 3-degree Gauss projection about 114°E with 500 km false easting and bAdd left unset; it
        /// is the reference for every expected plane coordinate.
        /// </summary>
        private static double[] Project(double a, double f, double B, double L)
        {
            double h = 0, x = 0, y = 0;
            Coord.Btox(Coord.ProjectionEnum.Guas3, a, f, new QUADATIAProjPars { Lo = 114 * Rad, EF = 500000 }, B, L, ref h, ref x, ref y, true, true);
            return new[] { x, y };
        }

        /// <summary>
        /// Forward values must match within 0.1 mm, and the inverse must return B, L within 1e-10
        /// rad and H within 0.1 mm.
        /// </summary>
        private static void RoundTrip(QUADATIADatumPar datum, double ex, double ey, double eh)
        {
            double x = 0, y = 0, h = 0, B = 0, L = 0, H = 0;
            Coord.BLHtoxyh(datum, Ellipsoids(), B0, L0, H0, ref x, ref y, ref h);
            Near(ex, x, 1e-4);
            Near(ey, y, 1e-4);
            Near(eh, h, 1e-4);
            Coord.xyhtoBLH(datum, Ellipsoids(), x, y, h, ref B, ref L, ref H);
            Near(B0, B, 1e-10);
            Near(L0, L, 1e-10);
            Near(H0, H, 1e-4);
        }

        [Fact]
        public void Plane_methods_move_the_projected_point_and_invert()
        {
            double[] p = Project(6378137, 298.257223563, B0, L0);
            // u and v are offsets from the origin (3370000, 560000) used by the methods that carry
            // X0 and Y0.
            double c = Math.Cos(T), s = Math.Sin(T), u = p[0] - 3370000, v = p[1] - 560000;

            QUADATIADatumPar datum = PlaneDatum();
            // Method 1 rotates and scales about the projection origin: x' = DX + K(x·cos T − y·sin
            // T).
            datum.nPlaneMethod = 1;
            datum.FPs = new QUADATIAFourPar { DX = 150, DY = -90, T = T, K = K };
            RoundTrip(datum, 150 + K * (p[0] * c - p[1] * s), -90 + K * (p[1] * c + p[0] * s), H0);

            // Method 7 takes the same parameters but reads K in ppm: 30 means a scale of 1 +
            // 30e-6.
            datum.nPlaneMethod = 7;
            datum.FPs.K = 30;
            RoundTrip(datum, 150 + (1 + 30e-6) * (p[0] * c - p[1] * s), -90 + (1 + 30e-6) * (p[1] * c + p[0] * s), H0);

            // Methods 2 and 6 rotate and scale about X0, Y0, then shift by DX, DY, so the origin
            // itself maps to (3370012, 559992).
            datum.nPlaneMethod = 2;
            datum.TFPs = new ZHDTGOFourPar { DX = 12, DY = -8, T = T, K = K, X0 = 3370000, Y0 = 560000 };
            RoundTrip(datum, 3370012 + K * (u * c - v * s), 559992 + K * (v * c + u * s), H0);

            datum.nPlaneMethod = 6;
            datum.KPs = new QUADATIAKoreaEightPar { DX = 12, DY = -8, T = T, K = K, X0 = 3370000, Y0 = 560000 };
            RoundTrip(datum, 3370012 + K * (u * c - v * s), 559992 + K * (v * c + u * s), H0);

            datum.nPlaneMethod = 4;
            // Method 4 stores the negated origin in X0, Y0 and the shifted origin in DX, DY. With
            // these values it gives the same result as method 2.
            datum.FFPs = new QUADATIAFreeFourPar { DX = 3370012, DY = 559992, T = T, K = K, X0 = -3370000, Y0 = -560000 };
            RoundTrip(datum, 3370012 + K * (u * c - v * s), 559992 + K * (v * c + u * s), H0);

            datum.nPlaneMethod = 5;
            // Method 5 is a polynomial in nu = u/10000 and nv = v/10000. A gives the x correction
            // with terms 1, nu, nv, nu², and B gives the y correction with terms 1, nu, nv.
            datum.PolyFit = new QUADATIAPolyFitPar { X0 = 3370000, Y0 = 560000, Scale = 10000, A = new[] { 0.5, 0.02, -0.03, 0.004 }, B = new[] { -0.7, 0.01, 0.05 } };
            double nu = u / 10000, nv = v / 10000;
            RoundTrip(datum, p[0] + 0.5 + 0.02 * nu - 0.03 * nv + 0.004 * nu * nu, p[1] - 0.7 + 0.01 * nu + 0.05 * nv, H0);
        }

        [Fact]
        public void Datum_shifts_by_regression_and_Molodenski_Badekas_invert()
        {
            //多元回归方程：U = 0.5，V = 0.2
            QUADATIADatumPar datum = GaussDatum(17);
            datum.PPs.bAdd = false;
            datum.eConvertMethod = 4;
            datum.PolyRegression = new QUADATIAPolyRegPar { B0 = 30, L0 = 114.5, K = 1, A = new[] { 0.8, 0.05, -0.03 }, B = new[] { -1.2, 0.02 }, C = new[] { 3.5, 0.4 } };
            // With U = 0.5 and V = 0.2, B gains 0.8 + 0.05·U − 0.03·V = 0.819″ and L gains −1.2 +
            // 0.02·U = −1.19″. H gains 3.5 + 0.4·U = 3.7 m.
            double[] p = Project(6378245, 298.3, B0 + (0.8 + 0.025 - 0.006) / 3600 * Rad, L0 + (-1.2 + 0.01) / 3600 * Rad);
            RoundTrip(datum, p[0], p[1], H0 + 3.5 + 0.2);

            //Molodenski-Badekas：绕X0、Y0、Z0旋转缩放
            datum.eConvertMethod = 5;
            datum.SPs = Seven();
            datum.SPs.X0 = -2200000; datum.SPs.Y0 = 4800000; datum.SPs.Z0 = 3200000;
            QUADATIASevenPar m = datum.SPs;
            // The expected value is built by hand. The point goes to WGS84 Cartesian, is rotated
            // and scaled about (X0, Y0, Z0) and shifted by DX, DY, DZ, then goes back on the
            // 6378245 / 298.3 ellipsoid and is projected.
            double X = 0, Y = 0, Z = 0, B = 0, L = 0, H = 0, k = 1 + m.K * 1e-6;
            Coord.BtoX(6378137, 298.257223563, B0, L0, H0, ref X, ref Y, ref Z);
            double dX = X - m.X0, dY = Y - m.Y0, dZ = Z - m.Z0;
            Coord.XtoB(6378245, 298.3,
                m.DX + m.X0 + k * (dX + m.WZ * dY - m.WY * dZ),
                m.DY + m.Y0 + k * (dY - m.WZ * dX + m.WX * dZ),
                m.DZ + m.Z0 + k * (dZ + m.WY * dX - m.WX * dY), ref B, ref L, ref H);
            p = Project(6378245, 298.3, B, L);
            RoundTrip(datum, p[0], p[1], H);
        }

        /// <summary>
        /// OneStep is radial in the distance from X0, Y0. Every other model uses the six-term
        /// quadratic, which reduces to the constant or plane form when its higher coefficients are
        /// zero.
        /// </summary>
        private static double Anomaly(Coord.HFixEnum model, ZHDHFixPar par, double x, double y)
        {
            double dx = x - par.X0, dy = y - par.Y0, r = Math.Sqrt(dx * dx + dy * dy);
            if (model == Coord.HFixEnum.OneStep)
                return par.A + par.B * r + par.C * r * r;
            return par.A + par.B * dx + par.C * dy + par.D * dx * dx + par.E * dy * dy + par.F * dx * dy;
        }

        /// <summary>
        /// Every model is fitted to the same curved surface. The expected height is H0 minus the
        /// anomaly the fitted parameters give at the projected point, so each model only has to be
        /// consistent with its own fit.
        /// </summary>
        [Fact]
        public void Height_methods_subtract_the_fitted_anomaly_and_restore_H()
        {
            double[] p = Project(6378137, 298.257223563, B0, L0);
            double[] surface = { 12.5, 2e-5, -3e-5, 4e-9, -2e-9, 3e-9 };
            foreach (Coord.HFixEnum model in new[] { Coord.HFixEnum.Constant, Coord.HFixEnum.Pane, Coord.HFixEnum.Curve, Coord.HFixEnum.OneStep })
            {
                ZHDHFixPar par = new ZHDHFixPar();
                Matrix D = new Matrix();
                double rms = 0, sigma = 0;
                Assert.True(Coord.GetHFixPar(CoreTests.HeightPoints(surface), model, ref par, ref D, ref rms, ref sigma));
                QUADATIADatumPar datum = PlaneDatum();
                datum.nHeightMethod = 1;
                datum.nHFixMode = (int)model;
                datum.HPs = par;
                RoundTrip(datum, p[0], p[1], H0 - Anomaly(model, par, p[0], p[1]));
            }

            // nHFixMode 5 takes HPs_JD and evaluates the quadratic in B and L, in radians, about
            // X0 and Y0 rather than in x and y.
            QUADATIADatumPar jd = PlaneDatum();
            jd.nHeightMethod = 1;
            jd.nHFixMode = 5;
            jd.HPs_JD = new ZHDHFixPar { A = 10, B = 200, C = -150, D = 5000, E = 3000, F = -4000, X0 = B0 - 0.001, Y0 = L0 + 0.002 };
            RoundTrip(jd, p[0], p[1], H0 - Anomaly(Coord.HFixEnum.Curve, jd.HPs_JD, B0, L0));

            // Method 2 adds H0 plus Kb·1e-6 per metre north and Kl·1e-6 per metre east of (N0,
            // E0).
            QUADATIADatumPar tgo = PlaneDatum();
            tgo.nHeightMethod = 2;
            tgo.THPs = new ZHDTGOHFixPar { H0 = -12.3, Kb = 3.5, Kl = -2.1, N0 = 3370000, E0 = 560000 };
            RoundTrip(tgo, p[0], p[1], H0 - 12.3 + 3.5e-6 * (p[0] - 3370000) - 2.1e-6 * (p[1] - 560000));

            // Method 4 subtracts H0 + Kb·ΔB + Kl·ΔL, where ΔB = ΔL = 0.1°, in radians, from B0 and
            // L0.
            QUADATIADatumPar free = PlaneDatum();
            free.nHeightMethod = 4;
            free.FHPs = new QUADATIAFreeHFixPar { B0 = 30.4 * Rad, L0 = 114.6 * Rad, H0 = -11, Kb = 20, Kl = -15 };
            RoundTrip(free, p[0], p[1], H0 + 11 - 20 * 0.1 * Rad + 15 * 0.1 * Rad);
        }

        [Fact]
        public void Processing_mode_one_converts_geocentrically_then_fits_on_the_local_plane()
        {
            // Unlike PlaneDatum, the ellipsoids differ here. The expected chain passes through
            // Cartesian onto 6378245 / 298.3, projects, applies the four parameters, and subtracts
            // the plane anomaly evaluated at the transformed x, y.
            QUADATIADatumPar datum = GaussDatum(17);
            datum.PPs.bAdd = false;
            datum.eConvertMethod = 0;
            datum.nPlaneMethod = 1;
            datum.FPs = new QUADATIAFourPar { DX = 150, DY = -90, T = T, K = K };
            datum.nHeightMethod = 1;
            datum.nHFixMode = (int)Coord.HFixEnum.Pane;
            datum.HPs = new ZHDHFixPar { A = 10, B = 2e-5, C = -1e-5, X0 = 3370000, Y0 = 560000 };
            // processingmode is static, so the finally puts it back to 0 for other tests.
            Coord.processingmode = 1;
            try
            {
                double X = 0, Y = 0, Z = 0, b = 0, l = 0, hl = 0;
                Coord.BtoX(6378137, 298.257223563, B0, L0, H0, ref X, ref Y, ref Z);
                Coord.XtoB(6378245, 298.3, X, Y, Z, ref b, ref l, ref hl);
                double[] p = Project(6378245, 298.3, b, l);
                double ex = 150 + K * (p[0] * Math.Cos(T) - p[1] * Math.Sin(T)), ey = -90 + K * (p[1] * Math.Cos(T) + p[0] * Math.Sin(T));
                RoundTrip(datum, ex, ey, hl - Anomaly(Coord.HFixEnum.Pane, datum.HPs, ex, ey));

                //椭球转换与高程拟合同用时反算回到原大地高
                datum.eConvertMethod = (int)Coord.ConvertEnum.Bursa;
                datum.SPs = Seven();
                double x = 0, y = 0, h = 0, B = 0, L = 0, H = 0;
                Coord.BLHtoxyh(datum, Ellipsoids(), B0, L0, H0, ref x, ref y, ref h);
                Coord.xyhtoBLH(datum, Ellipsoids(), x, y, h, ref B, ref L, ref H);
                Near(B0, B, 1e-10);
                Near(L0, L, 1e-10);
                Near(H0, H, 1e-4);

                //常数拟合在处理模式1下拟合H - Z，HFixCalus仍给出Z - H
                ZHDHFixPar par = new ZHDHFixPar();
                Matrix D = new Matrix();
                double rms = 0, sigma = 0, sig = 0;
                Assert.True(Coord.GetHFixPar(CoreTests.HeightPoints(new[] { 12.5, 0, 0, 0, 0, 0 }), Coord.HFixEnum.Constant, ref par, ref D, ref rms, ref sigma));
                // The constant model gives the same anomaly everywhere, so evaluating at (0, 0)
                // checks only the sign and value, 12.5.
                Near(12.5, Coord.HFixCalus(Coord.HFixEnum.Constant, par, 0, 0, D, ref sig), 1e-9);
            }
            finally
            {
                Coord.processingmode = 0;
            }
        }

        /// <summary>
        /// After setting UserType 3, x and y must stay as for the default user type, h must come
        /// back as 0, and the default h must not be 0.
        /// </summary>
        [Fact]
        public void User_type_three_keeps_the_grid_and_drops_the_height()
        {
            QUADATIADatumPar datum = GaussDatum(17);
            double x = 0, y = 0, h = 0, x3 = 0, y3 = 0, h3 = 0;
            Coord.BLHtoxyh(datum, Ellipsoids(), B0, L0, H0, ref x, ref y, ref h);
            datum.UserType = 3;
            Coord.BLHtoxyh(datum, Ellipsoids(), B0, L0, H0, ref x3, ref y3, ref h3);
            Assert.Equal(x, x3);
            Assert.Equal(y, y3);
            Assert.Equal(0, h3);
            Assert.NotEqual(0, h);
        }

        /// <summary>
        /// With a TGO four-parameter plane method and a plane height fit, the three overloads must
        /// agree to 1e-9, and the height must differ from H0 so the height stage is known to run.
        /// </summary>
        [Fact]
        public void The_three_BLHtoxyh_overloads_agree_on_a_full_datum()
        {
            QUADATIADatumPar datum = GaussDatum(17);
            datum.PPs.bAdd = false;
            datum.nPlaneMethod = 2;
            datum.TFPs = new ZHDTGOFourPar { DX = 12, DY = -8, T = T, K = K, X0 = 3370000, Y0 = 560000 };
            datum.nHeightMethod = 1;
            datum.nHFixMode = (int)Coord.HFixEnum.Pane;
            datum.HPs = new ZHDHFixPar { A = 10, B = 2e-5, C = -1e-5, X0 = 3370000, Y0 = 560000 };
            double[] r1 = new double[3], r2 = new double[3], r3 = new double[3];
            double e = 0, b = 0, l = 0;
            Coord.BLHtoxyh(datum, Ellipsoids(), B0, L0, H0, ref r1[0], ref r1[1], ref r1[2]);
            Coord.BLHtoxyh(datum, Ellipsoids(), B0, L0, H0, ref r2[0], ref r2[1], ref r2[2], ref e);
            Coord.BLHtoxyh(datum, Ellipsoids(), B0, L0, H0, ref r3[0], ref r3[1], ref r3[2], ref b, ref l, ref e);
            for (int i = 0; i < 3; i++)
            {
                Near(r1[i], r2[i], 1e-9);
                Near(r1[i], r3[i], 1e-9);
            }
            Assert.NotEqual(H0, r1[2]);
        }
    }
}
