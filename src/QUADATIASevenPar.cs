/*
 * Holds datum transform values: three shifts, three rotations and a scale. The first class adds a
 * rotation centre and integer serial and factor fields, and both classes can scale their values in
 * place. Encrypt multiplies every public double field, found through reflection, by a factor, and
 * Decrypt divides by it, so Decrypt with the same factor restores the values up to rounding. Both
 * classes derive from System.Attribute, limited to structs and single use. QUADATIADef only nests
 * the ellipsoid parameter struct.
 */
using System;

namespace QUADATIA.CoordLib
{
    /// <summary>
    /// 七参数类定义
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = false)]
    public class QUADATIASevenPar : System.Attribute
    {
        public double DX = 0;		    //x方向平移参数
        public double DY = 0;		    //y方向平移参数
        public double DZ = 0;		    //z方向平移参数
        public double WX = 0;		    //x方向旋转参数
        public double WY = 0;		    //Y方向旋转参数
        public double WZ = 0;		    //Z方向旋转参数
        public double K = 0;		    //尺度参数
        /// <summary>
        /// The rotation centre fields are doubles, so Encrypt and Decrypt scale them as well.
        /// </summary>
        public double X0 = 0;		    //Molodenski-Badekas旋转中心X
        public double Y0 = 0;		    //Molodenski-Badekas旋转中心Y
        public double Z0 = 0;		    //Molodenski-Badekas旋转中心Z
        /// <summary>
        /// Integer fields are skipped by Encrypt and Decrypt and keep their values.
        /// </summary>
        public int EncrySerialNo = 0;	//加密序列号
        /// <summary>
        /// Defaults to 1, and a factor of 1 leaves every double unchanged.
        /// </summary>
        public int EncryptionPWD = 1;	//加密因子
        public QUADATIASevenPar()
        { }

        /// <summary>
        /// Leaves X0, Y0 and Z0 at zero.
        /// </summary>
        public QUADATIASevenPar(double Dx, double Dy, double Dz, double Wx, double Wy, double Wz, double K)
        {
            this.DX = Dx;
            this.DY = Dy;
            this.DZ = Dz;
            this.WX = Wx;
            this.WY = Wy;
            this.WZ = Wz;
            this.K = K;
        }
        /// <summary>
        /// Sets only the shifts and the serial number; rotations and scale stay zero.
        /// </summary>
        public QUADATIASevenPar(double Dx, double Dy, double Dz, int EncryptionSerialNo)
        {
            this.DX = Dx;
            this.DY = Dy;
            this.DZ = Dz;
            this.EncrySerialNo = EncryptionSerialNo;
        }

        #region 加密/解密
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="Factor">加密因子</param>
        public void Encrypt(int Factor)
        {
            //获取类成员变量
            System.Reflection.FieldInfo[] fieldInfos = this.GetType().GetFields();
            //遍历类成员变量
            foreach (System.Reflection.FieldInfo fieldInfo in fieldInfos)
            {
                // GetFields returns public fields only, so every public double is scaled and the
                // two int fields are skipped.
                if (fieldInfo.FieldType != typeof(double))
                {
                    continue;
                }
                //获取成员变量值
                object obj = fieldInfo.GetValue(this);
                // For example, DX 2.5 with factor 3 becomes 7.5. A factor of 0 turns every double
                // into zero.
                fieldInfo.SetValue(this, Convert.ToDouble(obj) * Factor);

            }
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="Factor">解密因子</param>
        public void Decrypt(int Factor)
        {
            //获取类成员变量
            System.Reflection.FieldInfo[] fieldInfos = this.GetType().GetFields();
            //遍历类成员变量
            foreach (System.Reflection.FieldInfo fieldInfo in fieldInfos)
            {
                // Only double fields are changed, matching Encrypt field for field.
                if (fieldInfo.FieldType != typeof(double))
                {
                    continue;
                }
                //获取成员变量值
                object obj = fieldInfo.GetValue(this);
                // Dividing by the factor undoes Encrypt: 7.5 / 3 gives 2.5. A factor of 0 raises
                // no exception, since this is double division, and turns the values into infinity
                // or NaN.
                fieldInfo.SetValue(this, Convert.ToDouble(obj) / Factor);

            }
        }
        #endregion
    }
    /// <summary>
    /// ZHD坐标转换定义
    /// </summary>
    public class QUADATIADef
    {
        /// <summary>
        /// 椭球参数
        /// </summary>
        public struct SEllipParam
        {
            public double dA;                            //椭球长半轴
            public double dF;		                       //椭球扁率
            public double dE;		                       //椭球第一偏心率
            public double dE2;                           //椭球第二偏心率
        };

    }

    /// <summary>
    /// ZHD七参数类定义
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = false)]
    public class QUADATIASevenPar1 : System.Attribute
    {
        /// <summary>
        /// Same layout as QUADATIASevenPar but without the rotation centre and the factor field, so
        /// its Encrypt and Decrypt scale exactly these seven doubles.
        /// </summary>
        public double DX = 0;		    //x方向平移参数
        public double DY = 0;		    //y方向平移参数
        public double DZ = 0;		    //z方向平移参数
        public double WX = 0;		    //x方向旋转参数
        public double WY = 0;		    //Y方向旋转参数
        public double WZ = 0;		    //Z方向旋转参数
        public double K = 0;		    //尺度参数
        public int EncrySerialNo = 0;	//加密序列号
        public QUADATIASevenPar1()
        { }

        public QUADATIASevenPar1(double Dx, double Dy, double Dz, double Wx, double Wy, double Wz, double K)
        {
            this.DX = Dx;
            this.DY = Dy;
            this.DZ = Dz;
            this.WX = Wx;
            this.WY = Wy;
            this.WZ = Wz;
            this.K = K;
        }
        public QUADATIASevenPar1(double Dx, double Dy, double Dz, int EncryptionSerialNo)
        {
            this.DX = Dx;
            this.DY = Dy;
            this.DZ = Dz;
            this.EncrySerialNo = EncryptionSerialNo;
        }

        #region 加密/解密
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="Factor">加密因子</param>
        public void Encrypt(int Factor)
        {
            //获取类成员变量
            System.Reflection.FieldInfo[] fieldInfos = this.GetType().GetFields();
            //遍历类成员变量
            foreach (System.Reflection.FieldInfo fieldInfo in fieldInfos)
            {
                // Same reflection pass as in QUADATIASevenPar; EncrySerialNo, an int, is skipped.
                if (fieldInfo.FieldType != typeof(double))
                {
                    continue;
                }
                //获取成员变量值
                object obj = fieldInfo.GetValue(this);
                fieldInfo.SetValue(this, Convert.ToDouble(obj) * Factor);

            }
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="Factor">解密因子</param>
        public void Decrypt(int Factor)
        {
            //获取类成员变量
            System.Reflection.FieldInfo[] fieldInfos = this.GetType().GetFields();
            //遍历类成员变量
            foreach (System.Reflection.FieldInfo fieldInfo in fieldInfos)
            {
                if (fieldInfo.FieldType != typeof(double))
                {
                    continue;
                }
                //获取成员变量值
                object obj = fieldInfo.GetValue(this);
                // With the same factor this undoes Encrypt. Factor 0 gives infinity or NaN rather
                // than an exception.
                fieldInfo.SetValue(this, Convert.ToDouble(obj) / Factor);

            }
        }
        #endregion
    }
}
