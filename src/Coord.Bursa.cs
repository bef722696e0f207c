/*
 * Converts one point's three-dimensional coordinates with seven-parameter datum transformations,
 * in place through the ref X, Y, Z arguments. Forward methods apply translation DX/DY/DZ,
 * rotations WX/WY/WZ and a scale K given in parts per million. Inverse methods undo them by
 * solving a 3x3 linear system. When the static IsEncrypted flag is 1, each method first decrypts
 * sPar in place with its own EncryptionPWD and re-encrypts it before returning. Any code that
 * reads sPar's fields must sit between those two calls.
 */
using System;
using Algorithm;

namespace QUADATIA.CoordLib
{
    public partial class Coord
    {
        #region 转换成测量坐标系-单点模式

        /// <summary>
        /// 转换成测量坐标系_单点模式_布尔莎
        /// </summary>
        /// <param name="sPar">转换参数</param>
        /// <param name="X">输出X</param>
        /// <param name="Y">输出Y</param>
        /// <param name="Z">输出Z</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void XtoX_Bursa_Simple__(QUADATIASevenPar sPar, ref Double X, ref Double Y, ref Double Z)
        {
            // Results go into temporaries first because each output formula reads all three of the
            // original X, Y and Z.
            Double DBX, DBY, DBZ;
            // Decrypt changes sPar itself, so the same object must be re-encrypted at the end. The
            // guard must match the one below, or sPar is left decrypted or encrypted twice.
            if (1 == IsEncrypted)
            {
                sPar.Decrypt(sPar.EncryptionPWD);
            }
            // Small-angle Bursa form: the rotations multiply the coordinates directly, so WX/WY/WZ
            // must be in radians. The ppm scale factor applies only to the point's own term, not
            // to the rotation terms. Example with K = 2, no rotation and DX = 100: X = 1000 gives
            // 100 + 1.000002 * 1000 = 1100.002.
            DBX = sPar.DX + (1 + sPar.K * 0.000001) * X + sPar.WZ * Y - sPar.WY * Z;
            DBY = sPar.DY + (1 + sPar.K * 0.000001) * Y - sPar.WZ * X + sPar.WX * Z;
            DBZ = sPar.DZ + (1 + sPar.K * 0.000001) * Z + sPar.WY * X - sPar.WX * Y;
            // Write-back happens only after all three results are computed. Assigning X earlier
            // would corrupt the DBY and DBZ formulas.
            X = DBX;
            Y = DBY;
            Z = DBZ;
            if (1 == IsEncrypted)
            {
                sPar.Encrypt(sPar.EncryptionPWD);
            }
        }

        /// <summary>
        /// 转换成测量坐标系_单点模式_莫洛金类型
        /// </summary>
        /// <param name="sPar">转换参数</param>
        /// <param name="X">输出X</param>
        /// <param name="Y">输出Y</param>
        /// <param name="Z">输出Z</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void XtoX_MolodenskiBadekas(QUADATIASevenPar sPar, ref Double X, ref Double Y, ref Double Z)
        {
            // As in the Bursa form, all three results are computed before any ref argument is
            // overwritten.
            Double DBX, DBY, DBZ;
            if (1 == IsEncrypted)
            {
                sPar.Decrypt(sPar.EncryptionPWD);
            }
            // Rotation and scale act about the pivot (X0, Y0, Z0) rather than the origin. The
            // point is shifted by the pivot, rotated and scaled, then shifted back and translated.
            // With a zero pivot this becomes the Simple111 form, where scale multiplies the
            // rotated vector.
            DBX = sPar.DX + sPar.X0 + (1 + sPar.K * 0.000001) * ((X - sPar.X0) + sPar.WZ * (Y - sPar.Y0) - sPar.WY * (Z - sPar.Z0));
            DBY = sPar.DY + sPar.Y0 + (1 + sPar.K * 0.000001) * ((Y - sPar.Y0) - sPar.WZ * (X - sPar.X0) + sPar.WX * (Z - sPar.Z0));
            DBZ = sPar.DZ + sPar.Z0 + (1 + sPar.K * 0.000001) * ((Z - sPar.Z0) + sPar.WY * (X - sPar.X0) - sPar.WX * (Y - sPar.Y0));
            X = DBX;
            Y = DBY;
            Z = DBZ;
            if (1 == IsEncrypted)
            {
                sPar.Encrypt(sPar.EncryptionPWD);
            }
        }

        #endregion

        #region 转换成测量坐标系---尚未验证

        /// <summary>
        /// 转换成测量坐标系_布尔莎 ---尚未验证
        /// </summary>
        /// <param name="sPar">转换参数</param>
        /// <param name="X">输出X</param>
        /// <param name="Y">输出Y</param>
        /// <param name="Z">输出Z</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void XtoX_Bursa_Simple111(QUADATIASevenPar sPar, ref Double X, ref Double Y, ref Double Z)
        {
            // Temporaries keep the original X, Y and Z available to all three formulas.
            Double DBX, DBY, DBZ;
            if (1 == IsEncrypted)
            {
                sPar.Decrypt(sPar.EncryptionPWD);
            }
            // Unlike XtoX_Bursa_Simple__, the scale factor multiplies the whole rotated vector,
            // rotation terms included. The two results differ by the product of scale and
            // rotation, which is second-order small.
            DBX = sPar.DX + (1 + sPar.K * 0.000001) * (X + sPar.WZ * Y - sPar.WY * Z);
            DBY = sPar.DY + (1 + sPar.K * 0.000001) * (Y - sPar.WZ * X + sPar.WX * Z);
            DBZ = sPar.DZ + (1 + sPar.K * 0.000001) * (Z + sPar.WY * X - sPar.WX * Y);
            X = DBX;
            Y = DBY;
            Z = DBZ;
            if (1 == IsEncrypted)
            {
                sPar.Encrypt(sPar.EncryptionPWD);
            }
        }

        #endregion

        #region XYZ转换成XYZ粗差检校

        /// <summary>
        /// X2X粗差检校 布尔莎 正向转化!
        /// </summary>
        /// <param name="sPar">转换参数</param>
        /// <param name="X">输出坐标</param>
        /// <param name="Y">输出坐标</param>
        /// <param name="Z">输出坐标</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void X2XBursa(QUADATIASevenPar sPar, ref Double X, ref Double Y, ref Double Z)
        {
            // Rigorous Bursa form: a full rotation matrix built from sines and cosines replaces
            // the small-angle approximation.
            Double DBX, DBY, DBZ;
            Double a11, a12, a21, a22, a23;

            if (1 == IsEncrypted)
            {
                sPar.Decrypt(sPar.EncryptionPWD);
            }
            // Math.Cos and Math.Sin take radians, so the rotation angles must be in radians here
            // too. The third entry of the first row, -sin(WY), is written inline in the DBX
            // formula instead of being stored.
            a11 = Math.Cos(sPar.WY) * Math.Cos(sPar.WZ);
            a12 = Math.Cos(sPar.WY) * Math.Sin(sPar.WZ);
            a21 = Math.Sin(sPar.WX) * Math.Sin(sPar.WY) * Math.Cos(sPar.WZ) - Math.Cos(sPar.WX) * Math.Sin(sPar.WZ);
            a22 = Math.Sin(sPar.WX) * Math.Sin(sPar.WY) * Math.Sin(sPar.WZ) + Math.Cos(sPar.WX) * Math.Cos(sPar.WZ);
            a23 = Math.Sin(sPar.WX) * Math.Cos(sPar.WY);
            double a31 = Math.Cos(sPar.WX) * Math.Sin(sPar.WY) * Math.Cos(sPar.WZ) + Math.Sin(sPar.WX) * Math.Sin(sPar.WZ);
            double a32 = Math.Cos(sPar.WX) * Math.Sin(sPar.WY) * Math.Sin(sPar.WZ) - Math.Sin(sPar.WX) * Math.Cos(sPar.WZ);
            double a33 = Math.Cos(sPar.WX) * Math.Cos(sPar.WY);
            // Order is rotate, then scale, then translate. X2XBursa_Inverse undoes these steps in
            // reverse order.
            DBX = a11 * X + a12 * Y - Math.Sin(sPar.WY) * Z;
            DBY = a21 * X + a22 * Y + a23 * Z;
            DBZ = a31 * X + a32 * Y + a33 * Z;
            DBX = DBX * (1 + sPar.K * 0.000001);
            DBY *= 1 + sPar.K * 0.000001;
            DBZ = DBZ * (1 + sPar.K * 0.000001);
            DBX = DBX + sPar.DX;
            DBY = DBY + sPar.DY;
            DBZ = DBZ + sPar.DZ;
            X = DBX;
            Y = DBY;
            Z = DBZ;
            if (1 == IsEncrypted)
            {
                sPar.Encrypt(sPar.EncryptionPWD);
            }
        }

        /// <summary>
        /// X2X粗差检校 布尔莎 逆转化!
        /// </summary>
        /// <param name="sPar">转换参数</param>
        /// <param name="X">输出逆坐标</param>
        /// <param name="Y">输出逆坐标</param>
        /// <param name="Z">输出逆坐标</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void X2XBursa_Inverse(QUADATIASevenPar sPar, ref Double X, ref Double Y, ref Double Z)
        {
            // A only carries the translated and descaled coordinates until they are copied into
            // the array B.
            ZHDPT A = new ZHDPT();
            Double a11, a12, a13, a21, a22, a23, a31, a32, a33;

            if (1 == IsEncrypted)
            {
                sPar.Decrypt(sPar.EncryptionPWD);
            }
            // Builds the same rotation matrix as X2XBursa, this time with a13 stored, so the
            // system solved below is the forward one.
            a11 = Math.Cos(sPar.WY) * Math.Cos(sPar.WZ);
            a12 = Math.Cos(sPar.WY) * Math.Sin(sPar.WZ);
            a13 = -Math.Sin(sPar.WY);
            a21 = Math.Sin(sPar.WX) * Math.Sin(sPar.WY) * Math.Cos(sPar.WZ) - Math.Cos(sPar.WX) * Math.Sin(sPar.WZ);
            a22 = Math.Sin(sPar.WX) * Math.Sin(sPar.WY) * Math.Sin(sPar.WZ) + Math.Cos(sPar.WX) * Math.Cos(sPar.WZ);
            a23 = Math.Sin(sPar.WX) * Math.Cos(sPar.WY);
            a31 = Math.Cos(sPar.WX) * Math.Sin(sPar.WY) * Math.Cos(sPar.WZ) + Math.Sin(sPar.WX) * Math.Sin(sPar.WZ);
            a32 = Math.Cos(sPar.WX) * Math.Sin(sPar.WY) * Math.Sin(sPar.WZ) - Math.Sin(sPar.WX) * Math.Cos(sPar.WZ);
            a33 = Math.Cos(sPar.WX) * Math.Cos(sPar.WY);

            // Removes translation first and then scale, the reverse of the forward order. Example
            // with K = 2 and DX = 100: X = 1100.002 becomes 1000.002, then 1000.002 / 1.000002 =
            // 1000.
            A.X = X - sPar.DX;
            A.Y = Y - sPar.DY;
            A.Z = Z - sPar.DZ;
            A.X = A.X / (sPar.K * 0.000001 + 1);
            A.Y = A.Y / (sPar.K * 0.000001 + 1);
            A.Z = A.Z / (sPar.K * 0.000001 + 1);

            // Row-major 3x3 rotation matrix. Solving rotation * v = B recovers the original point.
            Double[,] array = new Double[3, 3] {
                                { a11, a12, a13 },
                                { a21, a22, a23 },
                                { a31, a32, a33 }
                            };
            Double[] B = new Double[] { A.X, A.Y, A.Z };
            Matrix result = new Matrix();
            Matrix ap = new Matrix();
            Matrix mu = new Matrix();
            Matrix mv = new Matrix();
            Matrix rotation = new Matrix(array);
            Matrix constants = new Matrix(3, 1, B);
            // The solution is read from result, so result must hold three values in X, Y, Z order.
            // 1e-10 is the tolerance handed to the solver; ap, mu and mv are passed along empty.
            new LEquations(rotation, constants).GetRootsetGinv(result, ap, mu, mv, 0.0000000001);
            Double[] outResult = result.ToArray();
            X = outResult[0];
            Y = outResult[1];
            Z = outResult[2];
            if (1 == IsEncrypted)
            {
                sPar.Encrypt(sPar.EncryptionPWD);
            }
        }

        /// <summary>
        /// 布尔莎 逆转化 (整体尺度)
        /// </summary>
        /// <param name="sPar">转换参数</param>
        /// <param name="X">输出逆坐标</param>
        /// <param name="Y">输出逆坐标</param>
        /// <param name="Z">输出逆坐标</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void XtoX_Bursa_Simple_False(QUADATIASevenPar sPar, ref Double X, ref Double Y, ref Double Z)
        {
            if (1 == IsEncrypted)
            {
                sPar.Decrypt(sPar.EncryptionPWD);
            }
            // Inverts the Simple111 form. Translation and scale are removed first, leaving R * v =
            // B, with R the small-angle skew matrix. X, Y and Z are overwritten here already, so a
            // failed solve leaves them translated and descaled rather than as passed in.
            X = X - sPar.DX;
            Y = Y - sPar.DY;
            Z = Z - sPar.DZ;
            X = X / (1 + sPar.K * 0.000001);
            Y = Y / (1 + sPar.K * 0.000001);
            Z = Z / (1 + sPar.K * 0.000001);

            Double[] B = new Double[3];
            B[0] = X;
            B[1] = Y;
            B[2] = Z;
            // Row-major small-angle rotation matrix, identical to the one Simple111 applies.
            Double[] A = new Double[] {
                         1, sPar.WZ, -sPar.WY,
                        -sPar.WZ, 1, sPar.WX,
                         sPar.WY, -sPar.WX, 1 };
            Double[] Q = new Double[9];
            Int32 RowCount = 3;
            Int32 ColCount = 3;
            // The solution is read back from B, and only when the call returns nonzero. Q is
            // passed alongside the 3x3 system.
            if (0 != LeastSquareSolve(A, RowCount, ColCount, B, Q))
            {
                X = B[0];
                Y = B[1];
                Z = B[2];
            }
            if (1 == IsEncrypted)
            {
                sPar.Encrypt(sPar.EncryptionPWD);
            }
        }

        /// <summary>
        /// 布尔莎 逆转化 (线性化尺度)
        /// </summary>
        /// <param name="sPar">转换参数</param>
        /// <param name="X">输出逆坐标</param>
        /// <param name="Y">输出逆坐标</param>
        /// <param name="Z">输出逆坐标</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void XtoX_Bursa_Simple_False__(QUADATIASevenPar sPar, ref Double X, ref Double Y, ref Double Z)
        {
            if (1 == IsEncrypted)
            {
                sPar.Decrypt(sPar.EncryptionPWD);
            }
            // Inverts XtoX_Bursa_Simple__. Because scale touches only the diagonal there, it sits
            // on the diagonal here instead of being divided out first.
            Double Scale = sPar.K * 0.000001;
            Double DX = sPar.DX;
            Double DY = sPar.DY;
            Double DZ = sPar.DZ;
            Double WX = sPar.WX;
            Double WY = sPar.WY;
            Double WZ = sPar.WZ;
            // Row-major coefficients of the forward equations, e.g. row one is X' - DX =
            // (1+Scale)X + WZ*Y - WY*Z.
            Double[] A = new Double[] {
                         1 + Scale, WZ, -WY,
                        -WZ, 1 + Scale, WX,
                         WY, -WX, 1 + Scale };
            Double[] B = new Double[] { X - DX, Y - DY, Z - DZ };
            // ID is passed to LUp9 with the matrix and right-hand side. The solution is read from
            // B.
            Int32[] ID = new Int32[3];
            // If LUp9 returns false, X, Y and Z keep their input values, because nothing was
            // assigned before this point.
            if (LUp9(A, 3, B, ID))
            {
                X = B[0];
                Y = B[1];
                Z = B[2];
            }
            if (1 == IsEncrypted)
            {
                sPar.Encrypt(sPar.EncryptionPWD);
            }
        }

        /// <summary>
        /// 测量坐标系转成大地坐标系_单点模式_莫洛金斯基类型__逆模式
        /// </summary>
        /// <param name="sPar">转换参数</param>
        /// <param name="X">转换为的大地坐标</param>
        /// <param name="Y">转换为的大地坐标</param>
        /// <param name="Z">转换为的大地坐标</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void XtoX_MolodenskiBadekas_Reverse(QUADATIASevenPar sPar, ref Double X, ref Double Y, ref Double Z)
        {
            if (1 == IsEncrypted)
            {
                sPar.Decrypt(sPar.EncryptionPWD);
            }
            // Inverts XtoX_MolodenskiBadekas by solving (1+Scale) * R * (v - pivot) = input - D -
            // pivot for v.
            Double Scale = sPar.K * 0.000001;
            Double DX = sPar.DX;
            Double DY = sPar.DY;
            Double DZ = sPar.DZ;
            Double WX = sPar.WX;
            Double WY = sPar.WY;
            Double WZ = sPar.WZ;
            Double X0 = sPar.X0;
            Double Y0 = sPar.Y0;
            Double Z0 = sPar.Z0;
            // Every rotation term is multiplied by 1 + Scale because the forward method scales the
            // whole rotated offset from the pivot.
            Double[] A = new Double[] {
                         1 + Scale, (1 + Scale) * WZ, -(1 + Scale) * WY,
                        -(1 + Scale) * WZ, 1 + Scale, (1 + Scale) * WX,
                         (1 + Scale) * WY, -(1 + Scale) * WX, 1 + Scale };
            // Subtracting the pivot along with the translation leaves the unknown as the offset
            // from the pivot, not the point itself.
            Double[] B = new Double[] { X - DX - X0, Y - DY - Y0, Z - DZ - Z0 };
            Int32[] ID = new Int32[3];
            // On success the pivot is added back to the solved offset. On failure X, Y and Z stay
            // as passed in.
            if (LUp9(A, 3, B, ID))
            {
                X = B[0] + X0;
                Y = B[1] + Y0;
                Z = B[2] + Z0;
            }
            if (1 == IsEncrypted)
            {
                sPar.Encrypt(sPar.EncryptionPWD);
            }
        }

        #endregion
    }
}
