/*
 * Tests the grid corrections applied inside BLHtoxyh and undone by xyhtoBLH. WriteGrid writes a
 * 3×3 text grid from Nodes, and Bilinear gives the expected interpolated value by hand; Forward
 * and Backward run one fixed point through both directions. Grids are written beside the program,
 * in its Grid folder or in the temp folder, and each test deletes its files in a finally. The
 * cases cover latitude/longitude grids, second XY and XYZ grids, a plane-grid method and height
 * grids under four extensions. A missing or distant grid must give the same result as a datum with
 * no grid.
 */
using System;
using System.IO;
using System.Windows.Forms;
using QUADATIA.CoordLib;
using Xunit;
using static CoordLib.Tests.TestData;

namespace CoordLib.Tests
{
    public class GridTests
    {
        /// <summary>
        /// The test point 30.3°N, 114.7°E lies inside grids with origin (30, 114) and 0.5° spacing,
        /// at grid coordinates (0.6, 1.4).
        /// </summary>
        private const double B0 = 30.3 * Rad, L0 = 114.7 * Rad, H0 = 55.5;

        /// <summary>
        /// 3×3格网文件：首行、首列、行距、列距，节点值按行，每节点count个值（第k个值为节点值·scale·(k+1)）
        /// </summary>
        private static string WriteGrid(string path, double row0, double col0, double step, double scale, int count)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string text = string.Format("{0} {1} {2} {2} 3 3\n", row0, col0, step);
            for (int i = 0; i < 9; i++)
                for (int k = 0; k < count; k++)
                    text += (Nodes[i] * scale * (k + 1)).ToString("R", System.Globalization.CultureInfo.InvariantCulture) + (k + 1 == count ? "\n" : " ");
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Node values in row-major order at index i·3 + j; the centre node 4 is 11800.
        /// </summary>
        private static readonly double[] Nodes = { 10000, 11000, 12500, 10400, 11800, 13000, 9800, 11200, 12100 };

        /// <summary>
        /// 手算双线性内插：fi、fj为行、列方向的格网坐标
        /// </summary>
        private static double Bilinear(double fi, double fj)
        {
            // Truncation picks the cell, so fi and fj must lie in [0, 2) to keep the indices
            // inside Nodes. Example: fi = 0.6, fj = 1.4 gives cell corners 11000, 12500, 11800,
            // 13000 with t = 0.6 and u = 0.4, and a result of 12008.
            int i = (int)fi, j = (int)fj;
            double t = fi - i, u = fj - j;
            return (1 - t) * (1 - u) * Nodes[i * 3 + j] + (1 - t) * u * Nodes[i * 3 + j + 1] + t * (1 - u) * Nodes[i * 3 + 3 + j] + t * u * Nodes[i * 3 + 4 + j];
        }

        /// <summary>
        /// 删除写在程序旁的格网文件及Grid文件夹
        /// </summary>
        private static void DeleteBesideProgram(params string[] files)
        {
            foreach (string file in files)
                File.Delete(file);
            // The recursive delete removes the Grid folder and everything in it.
            Directory.Delete(Application.StartupPath + "/Grid", true);
        }

        private static double[] Forward(QUADATIADatumPar datum)
        {
            double[] r = new double[3];
            Coord.BLHtoxyh(datum, Ellipsoids(), B0, L0, H0, ref r[0], ref r[1], ref r[2]);
            return r;
        }

        private static void Backward(QUADATIADatumPar datum, double[] r, double tolerance)
        {
            double B = 0, L = 0, H = 0;
            Coord.xyhtoBLH(datum, Ellipsoids(), r[0], r[1], r[2], ref B, ref L, ref H);
            Near(B0, B, tolerance);
            Near(L0, L, tolerance);
            Near(H0, H, 1e-3);
        }

        /// <summary>
        /// The B grid is written next to the program and the L grid in its Grid folder, and the
        /// datum names both by file name only. Node values are taken as 1e-4 arc seconds: at the
        /// test point 12008 becomes 1.2008″. The forward result must equal projecting B0 and L0,
        /// each reduced by that amount.
        /// </summary>
        [Fact]
        public void Latitude_and_longitude_grids_correct_B_and_L_before_projection()
        {
            string bFile = WriteGrid(Application.StartupPath + "/test_b.grd", 30, 114, 0.5, 1, 1);
            string lFile = WriteGrid(Application.StartupPath + "/Grid/test_l.grd", 30, 114, 0.5, 1, 1);
            try
            {
                QUADATIADatumPar datum = GaussDatum(17);
                datum.IsEnableBGrid = 1;
                datum.IsEnableLGrid = 1;
                datum.BGridFile = "test_b.grd";
                datum.LGridFile = "test_l.grd";
                double[] r = Forward(datum);
                // GetGridValue must return the node values exactly on the nodes: (30.5°, 114.5°)
                // is the centre node 4, and the corners are nodes 0 and 8.
                Near(Nodes[4], Coord.GetGridValue(datum.pBFixGrid, 30.5 * Rad, 114.5 * Rad), 1e-6);
                Near(Nodes[0], Coord.GetGridValue(datum.pBFixGrid, 30 * Rad, 114 * Rad), 1e-6);
                Near(Nodes[8], Coord.GetGridValue(datum.pBFixGrid, 31 * Rad, 115 * Rad), 1e-6);
                double shift = Bilinear(0.6, 1.4) / 10000 / 3600 * Rad;
                double h = H0, x = 0, y = 0;
                Coord.Btox(Coord.ProjectionEnum.Guas3, 6378245, 298.3, datum.PPs, B0 - shift, L0 - shift, ref h, ref x, ref y, true, true);
                // The zone number is added because the three-ref BLHtoxyh overload used by Forward
                // returns the zoned easting.
                Coord.AddReelNumber(Coord.ProjectionEnum.Guas3, datum.PPs, ref y);
                Near(x, r[0], 1e-6);
                Near(y, r[1], 1e-6);
                //反算在改正后的点上内插，误差为格网梯度与改正量之积
                Backward(datum, r, 2e-9);

                //节点只读入一次：文件内容改变而路径不变时结果不变
                WriteGrid(bFile, 30, 114, 0.5, 2, 1);
                // Exact array equality shows that the file, now holding doubled values, was not
                // read again.
                Assert.Equal(r, Forward(datum));

                //格网文件缺失：不沿用先前的格网，按基准转换（三个重载及反算，含投影面高程）
                QUADATIADatumPar plain = GaussDatum(17);
                foreach (QUADATIADatumPar d in new[] { plain, datum })
                {
                    // Both datums get the same projection-plane height, Bc and no zone number, so
                    // the comparison also covers these settings.
                    d.PPs.bAdd = false;
                    d.PPs.PH = 100;
                    d.PPs.Bc = B0;
                }
                datum.BGridFile = "missing.grd";
                double[] expected = Forward(plain), r2 = new double[3], r3 = new double[3];
                double e = 0, b = 0, l = 0;
                Coord.BLHtoxyh(datum, Ellipsoids(), B0, L0, H0, ref r2[0], ref r2[1], ref r2[2], ref e);
                Coord.BLHtoxyh(datum, Ellipsoids(), B0, L0, H0, ref r3[0], ref r3[1], ref r3[2], ref b, ref l, ref e);
                Assert.Equal(expected, Forward(datum));
                Assert.Equal(expected, r2);
                Assert.Equal(expected, r3);
                Backward(datum, expected, 1e-10);
            }
            finally
            {
                DeleteBesideProgram(bFile, lFile);
            }
        }

        /// <summary>
        /// Gauss datum without zone numbers, so projected eastings can be placed directly on grid
        /// coordinates.
        /// </summary>
        private static QUADATIADatumPar Unzoned()
        {
            QUADATIADatumPar datum = GaussDatum(17);
            datum.PPs.bAdd = false;
            return datum;
        }

        [Fact]
        public void Plane_grids_shift_x_y_inside_and_nothing_outside_or_without_file()
        {
            // Places the grid origin 3000 m south and 7000 m west of the rounded projected point
            // with 5000 m spacing. The point then falls near grid coordinates (0.6, 1.4).
            double[] plain = Forward(Unzoned());
            string file = WriteGrid(Path.Combine(Path.GetTempPath(), "coordlib_xyz.grd"), Math.Round(plain[0]) - 3000, Math.Round(plain[1]) - 7000, 5000, 1e-4, 3);
            try
            {
                // Expected shift d is the bilinear node value times 1e-4 m, about 1.2 m here.
                double d = Bilinear((plain[0] - Math.Round(plain[0]) + 3000) / 5000, (plain[1] - Math.Round(plain[1]) + 7000) / 5000) * 1e-4;

                QUADATIADatumPar second = Unzoned();
                second.IsEnable2ndXYGrid = 1;
                second.XYGridFile2 = "coordlib_xy2.grd";
                second.pXYGrid2.FilePath = WriteGrid(Path.Combine(Path.GetTempPath(), "coordlib_xy2.grd"), Math.Round(plain[0]) - 3000, Math.Round(plain[1]) - 7000, 5000, 1e-4, 2);
                QUADATIADatumPar xyz = Unzoned();
                xyz.IsEnable2ndXYZGrid = 1;
                xyz.XYZGridFile2 = "coordlib_xyz.grd";
                xyz.pXYZGrid2.FilePath = file;
                // The second XY grid has two values per node (d, 2d), added to x and y. The XYZ
                // grid has a third value, 3d, which is subtracted from h.
                foreach (QUADATIADatumPar datum in new[] { second, xyz })
                {
                    double[] r = Forward(datum);
                    Near(plain[0] + d, r[0], 1e-6);
                    Near(plain[1] + 2 * d, r[1], 1e-6);
                    Near(datum == xyz ? plain[2] - 3 * d : plain[2], r[2], 1e-6);
                    Backward(datum, r, 1e-10);
                }

                // A grid at origin (0, 0) covers only 10 km and lies far from the point; after it,
                // a path to a file that does not exist is set. Both must leave the result equal to
                // plain.
                QUADATIADatumPar outside = Unzoned();
                outside.IsEnable2ndXYGrid = 1;
                outside.XYGridFile2 = "coordlib_xyz.grd";
                outside.pXYGrid2.FilePath = WriteGrid(Path.Combine(Path.GetTempPath(), "coordlib_far.grd"), 0, 0, 5000, 1e-4, 2);
                Assert.Equal(plain, Forward(outside));
                outside.pXYGrid2.FilePath = Path.Combine(Path.GetTempPath(), "coordlib_missing.grd");
                Assert.Equal(plain, Forward(outside));
            }
            finally
            {
                File.Delete(file);
                File.Delete(Path.Combine(Path.GetTempPath(), "coordlib_xy2.grd"));
                File.Delete(Path.Combine(Path.GetTempPath(), "coordlib_far.grd"));
            }
        }

        [Fact]
        public void Plane_grid_method_shifts_the_projected_point()
        {
            QUADATIADatumPar datum = Unzoned();
            // eConvertMethod 0 is set before plain is computed, so plain and r differ only by the
            // plane grid.
            datum.eConvertMethod = 0;
            double[] plain = Forward(datum);
            string file = WriteGrid(Path.Combine(Path.GetTempPath(), "coordlib_xy.grd"), 3350000, 560000, 5000, 1e-4, 2);
            try
            {
                datum.nPlaneMethod = 3;
                datum.XYGridFile = "coordlib_xy.grd";
                datum.pXYGrid.FilePath = file;
                double[] r = Forward(datum);
                // The grid origin (3350000, 560000) is chosen so the plain point lies inside the
                // 10 km grid; x must gain d and y 2d.
                double d = Bilinear((plain[0] - 3350000) / 5000, (plain[1] - 560000) / 5000) * 1e-4;
                Near(plain[0] + d, r[0], 1e-6);
                Near(plain[1] + 2 * d, r[1], 1e-6);
                Backward(datum, r, 1e-8);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The same text grid is written under each extension ggf, bin, grd and asc. nHeightMethod
        /// 3 must subtract the interpolated value times 1e-4 from the height, which at (0.6, 1.4)
        /// is 1.2008 m.
        /// </summary>
        [Fact]
        public void Height_grids_of_each_extension_are_read()
        {
            try
            {
                foreach (string extension in new[] { "ggf", "bin", "grd", "asc" })
                {
                    WriteGrid(Application.StartupPath + "/Grid/test_h." + extension, 30, 114, 0.5, 1e-4, 1);
                    QUADATIADatumPar datum = GaussDatum(17);
                    datum.nHeightMethod = 3;
                    datum.HGridFile = "test_h." + extension;
                    double[] r = Forward(datum);
                    Near(H0 - Bilinear(0.6, 1.4) * 1e-4, r[2], 1e-9);
                    Backward(datum, r, 1e-10);

                    //换成缺失的文件：不沿用先前的格网
                    datum.HGridFile = "missing." + extension;
                    Assert.Equal(Forward(GaussDatum(17)), Forward(datum));
                }
            }
            finally
            {
                // Removes the Grid folder together with every height file written in the loop.
                DeleteBesideProgram();
            }
        }
    }
}
