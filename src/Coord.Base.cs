/*
 * Shared enumerations for choosing projection, datum conversion, height model and ellipsoid
 * expansion, plus a few process-wide static values and a small id-to-string table. It also holds
 * two dense linear solvers over row-major double arrays. Both solvers overwrite their inputs.
 * LeastSquareSolve leaves the solution in the first n entries of b. LUp9 consumes a and returns
 * the solution in b after undoing its column swaps.
 */
using System;
using System.Runtime.CompilerServices;

namespace QUADATIA.CoordLib
{
    public partial class Coord
    {
        #region 枚举

        /// <summary>
        /// 投影方式
        /// </summary>
        public enum ProjectionEnum
        {
            /// <summary>
            /// Members take implicit values from 0 in this order, and callers store them as int
            /// (Guas3 is 0), so inserting a member renumbers every one after it.
            /// </summary>
            Guas3,                      //高斯3度带
            Guass6,                     //高斯6度带
            Guass_Userdefine,           //高斯自定义带
            UTM,                        //UTM投影
            TM_South,                   //南向横轴墨卡托
            Mecator,                    //墨卡托
            Web_Mecator,                //Web墨卡托
            Lambert_1CCP,               //单标准纬线兰伯特
            Lambert_2CCP,               //双标准纬线兰伯特
            Oblique_Stereo,             //斜轴赤平
            Double_Stereographic,       //双赤平
            Mecator_Oblique,            //斜轴墨卡托
            Mecator_Hotine_Oblique,     //霍梯纳斜轴墨卡托
            CassiniSoldner,             //卡西尼
            Hungarian                   //匈牙利EOV
        }

        /// <summary>
        /// 椭球转换方法
        /// </summary>
        public enum ConvertEnum
        {
            None = 0,
            Bursa = 1,
            Modensky = 2,
            Onetouch = 3,
            PolynomialRegression = 4,
            MolodenskiBadekas = 5
        }

        /// <summary>
        /// 高程拟合模型
        /// </summary>
        public enum HFixEnum
        {
            None = 0,
            Constant = 1,
            Pane = 2,
            Curve = 3,
            OneStep = 4
        }

        /// <summary>
        /// 投影面高程的椭球扩展方式
        /// </summary>
        public enum ExpandMethod
        {
            /// <summary>
            /// unknow has value 0 and falls into the same default branch as expand in
            /// InitExpandParameters.
            /// </summary>
            unknow,         //同膨胀法
            translation,    //椭球平移法
            expand,         //椭球膨胀法
            morph           //椭球变形法
        }

        #endregion

        /// <summary>
        /// 当前连接接收机的序列号，由宿主程序设置；未连接时为null
        /// </summary>
        public static string ReceiverID = null;

        /// <summary>
        /// 参数过期提示是否已显示
        /// </summary>
        public static bool IsMsgBoxShowed = false;

        /// <summary>
        /// 当前年
        /// </summary>
        public static int Now_Year { get { return DateTime.Today.Year; } }

        /// <summary>
        /// 当前月
        /// </summary>
        public static int Now_Month { get { return DateTime.Today.Month; } }

        /// <summary>
        /// 当前日
        /// </summary>
        public static int Now_Day { get { return DateTime.Today.Day; } }

        /// <summary>
        /// 字符串表：128、150为格网文件目录（相对程序目录），166、176、186、196为高程格网类型1-4的扩展名
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(int id)
        {
            // Any id other than the six listed returns an empty string.
            switch (id)
            {
                case 128:
                    return "/";
                case 150:
                    return "/Grid/";
                case 166:
                    return "GGF";
                case 176:
                    return "BIN";
                case 186:
                    return "GRD";
                case 196:
                    return "ASC";
                default:
                    return "";
            }
        }

        /// <summary>
        /// 是否为零
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsZero(double value)
        {
            // Exact comparison with no tolerance: 1e-300 is not zero, while -0.0 is.
            return value == 0;
        }

        /// <summary>
        /// Householder QR分解求最小二乘解：a为m×n系数阵（按行存放），b为m维常数向量，
        /// 解存于b的前n个元素，q为m×m工作阵；失败返回0
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int LeastSquareSolve(double[] a, int m, int n, double[] b, double[] q)
        {
            // The steps below read the upper triangle of a and the columns of q as the factors
            // left by QRDecompose. A zero return stops before b is touched.
            if (QRDecompose(a, m, n, q) == 0)
                return 0;

            double[] c = new double[n];
            // c[i] is the dot product of column i of q (row-major m×m) with b, formed for the
            // first n columns only.
            for (int i = 0; i < n; i++)
                for (int j = 0; j < m; j++)
                    c[i] += q[j * m + i] * b[j];

            // Back substitution from the last unknown upward. Each b[k] with k > i has already
            // been replaced by its solved value, which is what the sum needs, while c keeps the
            // transformed right side. An exactly zero diagonal returns 0 with b partly
            // overwritten.
            for (int i = n - 1; i >= 0; i--)
            {
                if (a[i * n + i] == 0)
                    return 0;
                double t = c[i];
                for (int k = i + 1; k < n; k++)
                    t -= a[i * n + k] * b[k];
                b[i] = t / a[i * n + i];
            }
            return 1;
        }

        /// <summary>
        /// 全选主元高斯消去法解n阶线性方程组，解存于b，js记录列交换；奇异时返回false
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool LUp9(double[] a, int n, double[] b, int[] js)
        {
            // Full pivoting: at step k the largest magnitude in the lower-right block picks the
            // pivot row, and its column is recorded in js[k]. Example: a = [1 3; 2 4] picks 4 at
            // (1,1), so the rows become [2 4; 1 3]. The columns then become [4 2; 3 1], leaving
            // the unknowns in the order (x1, x0).
            for (int k = 0; k < n; k++)
            {
                double d = 0;
                int row = k;
                js[k] = k;
                for (int i = k; i < n; i++)
                    for (int j = k; j < n; j++)
                        if (Math.Abs(a[i * n + j]) > d)
                        {
                            d = Math.Abs(a[i * n + j]);
                            row = i;
                            js[k] = j;
                        }
                // A zero maximum means the remaining block is all zeros; false is returned with a
                // and b already changed.
                if (d == 0)
                    return false;

                for (int j = 0; j < n; j++)
                {
                    Swap(a, k * n + j, row * n + j);
                }
                Swap(b, k, row);
                // The column swap covers every row, so rows already eliminated stay consistent
                // with the reordered unknowns.
                for (int i = 0; i < n; i++)
                {
                    Swap(a, i * n + k, i * n + js[k]);
                }

                for (int i = k + 1; i < n; i++)
                {
                    double f = a[i * n + k] / a[k * n + k];
                    for (int j = k; j < n; j++)
                        a[i * n + j] -= f * a[k * n + j];
                    b[i] -= f * b[k];
                }
            }

            for (int i = n - 1; i >= 0; i--)
            {
                double t = b[i];
                for (int j = i + 1; j < n; j++)
                    t -= a[i * n + j] * b[j];
                b[i] = t / a[i * n + i];
            }
            // Undoes the column swaps in reverse step order, returning each solved unknown to its
            // original index. In the example above, Swap(b, 0, 1) restores (x0, x1).
            for (int k = n - 1; k >= 0; k--)
                Swap(b, k, js[k]);
            return true;
        }

        private static void Swap(double[] v, int i, int j)
        {
            double t = v[i];
            v[i] = v[j];
            v[j] = t;
        }
    }
}
