/*
 * Loads a grid text file into a QUADATIAGrid on first use and bilinearly interpolates node values
 * at a point. Interpolate does the work: it parses and caches the header and values on the grid
 * object, maps the point to a fractional node index and blends the four surrounding nodes.
 * GridFixXY, GridFixXYZ and GetGridValue pass a result array sized to two, three or one values per
 * node and copy the results out.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace QUADATIA.CoordLib
{
    /// <summary>
    /// 改正格网。文件为文本：首行“首行坐标 首列坐标 行距 列距 行数 列数”
    /// （按B、L取值的格网为纬度、经度，单位度；平面格网为x、y，单位米），
    /// 其后按行给出各节点的改正值：经纬度/高程格网每节点一个值，平面格网dx dy，三维格网dx dy dz
    /// </summary>
    public class QUADATIAGrid
    {
        public string FilePath = "";    //格网文件路径
        public double CM = 0;           //中央子午线（弧度）
        /// <summary>
        /// Compared with FilePath on each call; only a new path, or values still null, makes
        /// Interpolate reparse, so edits to the same file aren't reread.
        /// </summary>
        internal string loadedPath;     //已读入节点的文件
        internal double[] header;       //首行、首列、行距、列距、行数、列数
        /// <summary>
        /// Row-major nodes with each node's values kept together: value k of node (i, j) sits at (i
        /// * cols + j) * valuesPerNode + k.
        /// </summary>
        internal double[] values;       //节点改正值
    }

    /// <summary>
    /// 平面格网改正
    /// </summary>
    public static class Grid
    {
        /// <summary>
        /// 平面格网改正量，格网外或无文件时返回-1
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GridFixXY(QUADATIAGrid grid, double x, double y, ref double dy, ref double dx)
        {
            double[] fix = new double[2];
            if (!Interpolate(grid, x, y, fix))
                return -1;
            // The node's first value goes to dx and the second to dy, whatever the parameter
            // order; on -1, dx and dy keep their incoming values.
            dx = fix[0];
            dy = fix[1];
            return 0;
        }

        /// <summary>
        /// 三维格网改正量，格网外或无文件时返回-1
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GridFixXYZ(QUADATIAGrid grid, double x, double y, ref double dy, ref double dx, ref double dz)
        {
            double[] fix = new double[3];
            if (!Interpolate(grid, x, y, fix))
                return -1;
            dx = fix[0];
            dy = fix[1];
            dz = fix[2];
            return 0;
        }

        /// <summary>
        /// 双线性内插，fix的长度为每节点的值个数；格网外或无文件时返回false
        /// </summary>
        internal static bool Interpolate(QUADATIAGrid grid, double row, double col, double[] fix)
        {
            if (!File.Exists(grid.FilePath))
                return false;
            if (grid.values == null || grid.loadedPath != grid.FilePath)
            {
                // Any unparsable token makes double.Parse throw, and fewer than six numbers make
                // the header copy throw.
                string[] items = File.ReadAllText(grid.FilePath).Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                double[] numbers = new double[items.Length];
                for (int k = 0; k < items.Length; k++)
                    numbers[k] = double.Parse(items[k], CultureInfo.InvariantCulture);
                grid.header = new double[6];
                Array.Copy(numbers, grid.header, 6);
                grid.values = new double[numbers.Length - 6];
                Array.Copy(numbers, 6, grid.values, 0, grid.values.Length);
                grid.loadedPath = grid.FilePath;
            }

            int rows = (int)grid.header[4], cols = (int)grid.header[5];
            //格网坐标取至1e-9，使格网边上的点读取节点值
            double fi = Math.Round((row - grid.header[0]) / grid.header[2], 9);
            double fj = Math.Round((col - grid.header[1]) / grid.header[3], 9);
            if (fi < 0 || fj < 0 || fi > rows - 1 || fj > cols - 1)
                return false;

            // With 5 rows and fi = 4, clamping gives i = 3 and t = 1, so the last row's values are
            // used without reading past the grid.
            int i = Math.Min((int)fi, rows - 2), j = Math.Min((int)fj, cols - 2);
            double t = fi - i, u = fj - j;
            for (int k = 0; k < fix.Length; k++)
            {
                fix[k] = (1 - t) * (1 - u) * grid.values[(i * cols + j) * fix.Length + k]
                    + (1 - t) * u * grid.values[(i * cols + j + 1) * fix.Length + k]
                    + t * (1 - u) * grid.values[((i + 1) * cols + j) * fix.Length + k]
                    + t * u * grid.values[((i + 1) * cols + j + 1) * fix.Length + k];
            }
            return true;
        }
    }

    public partial class Coord
    {
        /// <summary>
        /// 设置格网类型：各类型格网按同一文本格式读取，节点在文件路径改变时重读
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitGrid(QUADATIAGrid grid, int type)
        {
        }

        /// <summary>
        /// 经纬度格网在B、L（弧度）处的内插值；文件不存在或点在格网外时为0
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetGridValue(QUADATIAGrid grid, double B, double L)
        {
            double[] value = new double[1];
            // B and L become degrees, so the header must be in degrees; the 0 returned outside the
            // grid can't be told apart from a zero correction.
            if (!Grid.Interpolate(grid, B * 180 / Math.PI, L * 180 / Math.PI, value))
                return 0;
            return value[0];
        }
    }
}
