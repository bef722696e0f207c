/*
 * Fits and evaluates polynomial models of the difference between the heights Z and H over
 * horizontal coordinates X and Y. GetHFixPar builds a constant fit itself and passes plane and
 * curve fits to other routines. GetTGOHFixPar and GetFreeHFixPar fit a plane about a centroid or a
 * rounded origin. HFixCalus evaluates a fitted ZHDHFixPar at a point and turns the parameter
 * covariance into a precision value. The static flags IsEncrypted and processingmode are shared by
 * every call, so they must not change between fitting and evaluating.
 */
using System;
using Algorithm;



namespace QUADATIA.CoordLib
{
    public partial class Coord
    {
        /// <summary>
        /// When 1, HFixCalus decrypts par with par.EncryptionPWD before reading it and encrypts it
        /// again before returning. Any other value skips both steps.
        /// </summary>
        public static int IsEncrypted = 0;
        /// <summary>
        /// Nonzero makes the constant fit use H minus Z and HFixCalus return -A. Zero fits Z minus
        /// H and returns A. Both pairings therefore yield Z minus H, and plane and curve models
        /// ignore this flag.
        /// </summary>
        public static int processingmode;


        ///<summary>
        /// 基于拟合计算高程异常
        ///</summary>
        ///<param name="Model">拟合模型 详见HFixEnum</param>
        ///<param name="par">拟合参数</param>
        ///<param name="x">x</param>
        ///<param name="y">y</param>
        ///<param name="D">拟合参数协方差阵</param>
        ///<param name="sigma">精度评定</param>
        ///<returns>拟合后的高程异常</returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static double HFixCalus(HFixEnum Model, ZHDHFixPar par, double x,double y,Algorithm.Matrix D, ref double sigma)
        {
            double N = 0;
            double[] L;
            Matrix P;
            Matrix Kx;

            // Decryption must come first because X0, Y0 and the coefficients are all read below.
            if (IsEncrypted == 1)
            {
                par.Decrypt(par.EncryptionPWD);
            }
            // Shifting to the parameter origin gives the design row and the polynomial the same
            // reduced x and y that the fit used.
            x -= par.X0; y -= par.Y0;
            switch (Model)
            {
                // Returns 0 and leaves sigma as the caller passed it.
                case HFixEnum.None:
                    N = 0;
                    break;
                case HFixEnum.Constant:
                    L = new double[1];
                    L[0] = 1;
                    P = new Matrix(1, 1, L);
                    // P·D·Pᵀ is the variance of the predicted value, so D must be a square
                    // covariance whose size matches the row length (1, 3 or 6). Sigma is the
                    // square root of that variance.
                    Kx = P * D * P.Transpose();
                    sigma = Math.Sqrt(Kx[0, 0]);
                    if (processingmode != 0)
                    {
                        N = -par.A;
                    }
                    else
                    {
                        N = (par.A);
                    }
                    break;
                case HFixEnum.Pane:
                    L = new double[3];
                    L[0] = 1;
                    // For reduced x=10 and y=20 the row is [1, 10, 20]. With a diagonal D this
                    // gives a variance of D00 + 100·D11 + 400·D22.
                    L[1] = x;
                    L[2] = y;
                    P = new Matrix(1, 3, L);
                    Kx = P * D * P.Transpose();
                    sigma = Math.Sqrt(Kx[0, 0]);
                    N = ((par.A + par.B * x + par.C * y));
                    break;
                case HFixEnum.Curve:
                    // The row order 1, x, y, x², y², xy must match the coefficient order A to F
                    // and the row order of D.
                    L = new double[6];
                    L[0] = 1;
                    L[1] = x;
                    L[2] = y;
                    L[3] = x * x;
                    L[4] = y * y;
                    L[5] = x * y;
                    P = new Matrix(1, 6, L);
                    Kx = P * D * P.Transpose();
                    sigma = Math.Sqrt(Kx[0, 0]);
                    N = (par.A + par.B * x + par.C * y + par.D * Math.Pow(x, 2) + par.E * Math.Pow(y, 2) + par.F * x * y);
                    break;
                // Unlisted models return 0 and leave sigma unchanged.
                default:
                    break;
            }
            // Re-encrypting leaves par in the same encrypted form it arrived in.
            if (IsEncrypted == 1)
            {
                par.Encrypt(par.EncryptionPWD);
            }
            return N;
        }

        ///<summary>
        ///拟合高程异常参数计算
        ///</summary>
        ///<param name="pXYZArray">用于计算的点列表</param>
        ///<param name="nUsed">用于计算的点数</param>
        ///<param name="Model">拟合模型 详见HFixEnum</param>
        ///<param name="par">拟合计算后的参数</param>
        ///<returns>成功状态及方程解</returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool GetHFixPar(QUADATIACalusH[] pXYZArray, int nUsed, HFixEnum Model, ref ZHDHFixPar par)
        {
            double sigma0 = 0;
            double rms = 0;
            Matrix D = new Matrix(0, 0);
            try
            {
                // A point count below one, or above the array length, fails before any work is
                // done.
                if (nUsed > pXYZArray.Length)
                {
                    return false;
                }
                if (nUsed < 1)
                {
                    return false;
                }
                // Array.Resize assigns the new array only to this parameter, so the caller's array
                // keeps its length.
                Array.Resize(ref pXYZArray, nUsed);    //只取前nUsed个点参与拟合

                // For None or unlisted models col stays 0. No fit then runs, and the existing par
                // only goes through the NaN check.
                int col = 0;
                switch (Model)
                {
                    case HFixEnum.Constant:
                        col = 1;
                        break;
                    case HFixEnum.Pane:
                        col = 3;
                        break;
                    case HFixEnum.Curve:
                        col = 6;
                        break;
                    default:
                        break;
                }
                double[] B = new double[nUsed * col];
                double[] pZArray = new double[nUsed];
                double[] pResult = new double[nUsed * nUsed];

                switch (Model)
                {
                    case HFixEnum.Constant:
                        for (int i = 0; i < nUsed; i++)
                        {
                            B[i * col] = 1;
                            if (processingmode != 0)
                            {
                                pZArray[i] = pXYZArray[i].H - pXYZArray[i].Z;
                            }
                            else
                            {
                                pZArray[i] = pXYZArray[i].Z - pXYZArray[i].H;
                            }
                        }
                        // The solution is read back from the start of pZArray. par.A is written
                        // only when the solver returns nonzero.
                        if (LeastSquareSolve(B, nUsed, col, pZArray, pResult) != 0)
                        {
                            par.A = pZArray[0];
                        }
                        break;
                    case HFixEnum.Pane:
                        // The plane and curve routines receive the trimmed array and replace par
                        // as a whole.
                        par = GenerateSplineFittingPar(pXYZArray, ref rms, ref sigma0, ref D);
                        break;
                    case HFixEnum.Curve:
                        par = CurveFit(pXYZArray, ref rms, ref sigma0, ref D);
                        break;
                    default:
                        break;
                }

                // A NaN in any coefficient resets par to its default value and reports failure.
                if (double.IsNaN(par.A) || double.IsNaN(par.B) || double.IsNaN(par.C)
                    || double.IsNaN(par.D) || double.IsNaN(par.E) || double.IsNaN(par.F))
                {
                    par = default(ZHDHFixPar);
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                // Any exception inside the fit is reported as false instead of being thrown.
                return false;
            }
        }

        ///<summary>
        ///平面拟合高程异常参数计算（以点位重心为原点）
        ///</summary>
        ///<param name="pXYZArray">用于计算的点列表</param>
        ///<param name="nUsed">用于计算的点数</param>
        ///<param name="par">拟合计算后的参数</param>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool GetTGOHFixPar(QUADATIACalusH[] pXYZArray, int nUsed, ref ZHDTGOHFixPar par)
        {
            if (nUsed > pXYZArray.Length)
            {
                return false;
            }
            if (nUsed < 1)
            {
                return false;
            }

            int col = 3;
            double[] B = new double[nUsed * col];
            double[] pZArray = new double[nUsed];
            double[] pResult = new double[nUsed * nUsed];
            double XMean = 0;
            double YMean = 0;
            // The centroid of the used points becomes the origin of the plane.
            for (int i = 0; i < nUsed; i++)
            {
                XMean += pXYZArray[i].X;
                YMean += pXYZArray[i].Y;
            }
            XMean /= nUsed;
            YMean /= nUsed;

            // Observations are always H minus Z here, whatever processingmode is. For X values 100
            // and 102, XMean is 101 and the design offsets are -1 and +1.
            for (int i = 0; i < nUsed; i++)
            {
                B[i * col] = 1;
                B[i * col + 1] = pXYZArray[i].X - XMean;
                B[i * col + 2] = pXYZArray[i].Y - YMean;
                pZArray[i] = pXYZArray[i].H - pXYZArray[i].Z;
            }

            if (LeastSquareSolve(B, nUsed, col, pZArray, pResult) != 0)
            {
                par.H0 = pZArray[0];
                // Both slopes are multiplied by 1000000. N0 and E0 keep the centroid, so
                // evaluation has to subtract it in the same way.
                par.Kb = pZArray[1] * 1000000;
                par.Kl = pZArray[2] * 1000000;
                par.N0 = XMean;
                par.E0 = YMean;
                return true;
            }
            return false;
        }

        ///<summary>
        ///平面拟合高程异常参数计算（原点取整到角分）
        ///</summary>
        ///<param name="pXYZArray">用于计算的点列表</param>
        ///<param name="nUsed">用于计算的点数</param>
        ///<param name="par">拟合计算后的参数</param>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool GetFreeHFixPar(QUADATIACalusH[] pXYZArray, int nUsed, ref QUADATIAFreeHFixPar par)
        {
            double XSum = 0;
            double YSum = 0;
            // Sums of X and Y are used to compute the mean origin below.
            for (int i = 0; i < nUsed; i++)
            {
                XSum += pXYZArray[i].X;
                YSum += pXYZArray[i].Y;
            }
            // 弧度转角分后取整，再转回弧度
            par.B0 = (int)(XSum * 3437.7467707849396 / nUsed + 0.5) * Math.PI / 10800.0;
            par.L0 = (int)(YSum * 3437.7467707849396 / nUsed + 0.5) * Math.PI / 10800.0;

            int col = 3;
            double[] B = new double[nUsed * col];
            double[] pZArray = new double[nUsed];
            double[] pResult = new double[nUsed * nUsed];
            for (int i = 0; i < nUsed; i++)
            {
                B[i * col] = 1;
                B[i * col + 1] = pXYZArray[i].X - par.B0;
                B[i * col + 2] = pXYZArray[i].Y - par.L0;
                pZArray[i] = pXYZArray[i].H - pXYZArray[i].Z;
            }

            // On solver failure this returns false, but B0 and L0 have already been written.
            if (LeastSquareSolve(B, nUsed, col, pZArray, pResult) == 0)
            {
                return false;
            }
            // The signs are negated so the stored plane describes Z minus H instead of the fitted
            // H minus Z.
            par.H0 = -pZArray[0];
            par.Kb = -pZArray[1];
            par.Kl = -pZArray[2];
            return true;
        }
    }
}
