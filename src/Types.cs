/*
 * Declares the plain data types shared by the coordinate code: the datum record QUADATIADatumPar
 * that gathers ellipsoid, projection, seven-parameter, plane, height and grid settings; projection
 * parameters whose double fields can be scaled and scaled back; and small structs for points,
 * common-point pairs and parameter sets. Apart from Encrypt and Decrypt these types only hold
 * values, and struct members start at zero.
 */
using System;

namespace QUADATIA.CoordLib
{
    /// <summary>
    /// 坐标基准参数
    /// </summary>
    public class QUADATIADatumPar
    {
        public int nVersion = 0;                    //版本号，17及以上使用SEAxis等椭球参数
        public int UserType = 0;                    //用户类型
        /// <summary>
        /// Int flag beside a factor defaulting to 1; QUADATIAProjPars.Encrypt and Decrypt take
        /// their factor as an argument and read neither field.
        /// </summary>
        public int IsEncrypted = 0;                 //参数是否加密
        public int EncryptionPWD = 1;               //加密因子
        public bool IsLimitDevice = false;          //是否限定设备
        public string LimitedDeviceID = "";         //限定设备号，逗号分隔
        public int expirDateYear = 1;               //有效期年
        public int expirDateMonth = 1;              //有效期月
        public int expirDateDay = 1;                //有效期日

        public int nSourceEllipse = 0;              //源椭球序号
        public int nTargetEllipse = 0;              //目标（当地）椭球序号
        public double SEAxis = 0;                   //源椭球长半轴
        public double SEOblate = 0;                 //源椭球扁率倒数
        public double LEAxis = 0;                   //当地椭球长半轴
        public double LEOblate = 0;                 //当地椭球扁率倒数

        public int nProj = 0;                       //投影方式，详见Coord.ProjectionEnum
        /// <summary>
        /// Created with the record, so a new instance has a non-null PPs with Ko = 1 and every
        /// other double zero.
        /// </summary>
        public QUADATIAProjPars PPs = new QUADATIAProjPars();        //投影参数

        public int eConvertMethod = 0;              //椭球转换方法，详见Coord.ConvertEnum
        public QUADATIASevenPar SPs = new QUADATIASevenPar();        //七参数
        public QUADATIAPolyRegPar PolyRegression = new QUADATIAPolyRegPar();   //多元回归方程参数

        public int nPlaneMethod = 0;                //平面转换方法
        /// <summary>
        /// These plane parameter fields are structs with no initializer, so each starts with every
        /// member zero, and assigning one copies its values.
        /// </summary>
        public QUADATIAFourPar FPs;                 //四参数
        public ZHDTGOFourPar TFPs;                  //TGO平面参数
        public QUADATIAFreeFourPar FFPs;            //自由平面参数
        public QUADATIAKoreaEightPar KPs;           //一步法平面参数
        public QUADATIAPolyFitPar PolyFit = new QUADATIAPolyFitPar();          //多项式拟合参数

        public int nHeightMethod = 0;               //高程方法
        public int nHFixMode = 0;                   //高程拟合模型，详见Coord.HFixEnum
        public ZHDHFixPar HPs;                      //高程拟合参数
        public ZHDHFixPar HPs_JD;                   //经纬度高程拟合参数
        /// <summary>
        /// THPs and FHPs are structs too and likewise start all zero.
        /// </summary>
        public ZHDTGOHFixPar THPs;                  //TGO高程参数
        public QUADATIAFreeHFixPar FHPs;            //自由高程参数

        public int nGridType = 0;                   //平面格网类型
        public string XYGridFile = "";              //平面格网文件
        /// <summary>
        /// Each grid setting has its own QUADATIAGrid, so each keeps its own parsed nodes;
        /// Interpolate reads the grid's FilePath, not the string field above it.
        /// </summary>
        public QUADATIAGrid pXYGrid = new QUADATIAGrid();
        public int IsEnableBGrid = 0;               //启用纬度格网
        public int IsEnableLGrid = 0;               //启用经度格网
        public string BGridFile = "";               //纬度格网文件
        public string LGridFile = "";               //经度格网文件
        public QUADATIAGrid pBFixGrid = new QUADATIAGrid();
        public QUADATIAGrid pLFixGrid = new QUADATIAGrid();
        public int IsEnable2ndXYGrid = 0;           //启用第二平面格网
        public string XYGridFile2 = "";             //第二平面格网文件
        public QUADATIAGrid pXYGrid2 = new QUADATIAGrid();
        public int IsEnable2ndXYZGrid = 0;          //启用第二三维格网
        public string XYZGridFile2 = "";            //第二三维格网文件
        public QUADATIAGrid pXYZGrid2 = new QUADATIAGrid();
        public string HGridFile = "";               //高程格网文件
        public QUADATIAGrid pHFixGrid = new QUADATIAGrid();
    }

    /// <summary>
    /// 椭球参数表
    /// </summary>
    public class QUADATIATempPar
    {
        /// <summary>
        /// Null until assigned, since the field has no initializer.
        /// </summary>
        public QUADATIADef.SEllipParam[] pEllipser;
    }

    /// <summary>
    /// 投影参数
    /// </summary>
    public class QUADATIAProjPars
    {
        public double Lo = 0;           //中央子午线（弧度）
        public double Bo = 0;           //原点纬度（弧度）
        public double B1 = 0;           //第一标准纬线/斜轴方位角（弧度）
        public double B2 = 0;           //第二标准纬线/格网旋转角（弧度）
        public double Bc = 0;           //投影面高程所在纬度（弧度）
        public double PH = 0;           //投影面高程
        /// <summary>
        /// Ko defaults to 1, so a new instance has unit scale; Encrypt multiplies it like the other
        /// doubles.
        /// </summary>
        public double Ko = 1;           //尺度比
        public double NF = 0;           //北加常数
        public double EF = 0;           //东加常数
        /// <summary>
        /// Add is an int and the flags are bools, so Encrypt and Decrypt leave them and
        /// EncryptionPWD untouched.
        /// </summary>
        public int Add = 0;             //带号
        public bool bAdd = false;       //是否加带号
        public bool North = true;       //true:北方向
        public bool Eath = true;        //true:东方向
        public int EncryptionPWD = 1;   //加密因子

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
                // Only the nine double fields, Lo through EF, are scaled; GetFields returns public
                // fields, which here are all fields.
                if (fieldInfo.FieldType != typeof(double))
                {
                    continue;
                }
                //获取成员变量值
                object obj = fieldInfo.GetValue(this);
                // Multiplies by the integer factor; e.g. Factor 3 turns Lo = 0.5 into 1.5, and
                // Decrypt(3) gives 0.5 back apart from rounding.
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
                // Same double-only filter as Encrypt, so exactly the scaled fields are divided
                // back.
                if (fieldInfo.FieldType != typeof(double))
                {
                    continue;
                }
                //获取成员变量值
                object obj = fieldInfo.GetValue(this);
                // Factor is converted to double, so 0 gives infinity for non-zero fields and NaN
                // for zero ones instead of throwing; calling Decrypt twice divides twice.
                fieldInfo.SetValue(this, Convert.ToDouble(obj) / Factor);
            }
        }
    }

    /// <summary>
    /// 空间点
    /// </summary>
    public struct ZHDPT
    {
        /// <summary>
        /// A struct, so new ZHDPT[n] holds n zeroed points whose members can be written directly,
        /// as GetSevenPar_Modensky does.
        /// </summary>
        public double X;
        public double Y;
        public double Z;
    }

    /// <summary>
    /// 高程拟合点：X、Y平面坐标，Z椭球高，H正常高
    /// </summary>
    public struct QUADATIACalusH
    {
        public double X;
        public double Y;
        public double Z;
        public double H;
    }

    /// <summary>
    /// 四参数公共点：SX、SY源坐标，DX、DY目标坐标
    /// </summary>
    public struct QUADATIACalusFour
    {
        public double SX;
        public double SY;
        public double DX;
        public double DY;
    }

    /// <summary>
    /// 七参数公共点：B、L、H源大地坐标（弧度、米），x、y、h当地坐标
    /// </summary>
    public struct QUADATIACalusSeven
    {
        public double B;
        public double L;
        public double H;
        public double x;
        public double y;
        public double h;
    }

    /// <summary>
    /// 四参数：平移DX、DY，旋转T（弧度），尺度K
    /// </summary>
    public struct QUADATIAFourPar
    {
        public double DX;
        public double DY;
        public double T;
        public double K;
    }

    /// <summary>
    /// TGO平面参数：绕X0、Y0旋转缩放后平移DX、DY
    /// </summary>
    public struct ZHDTGOFourPar
    {
        public double DX;
        public double DY;
        public double T;
        public double K;
        public double X0;
        public double Y0;
    }

    /// <summary>
    /// 自由平面参数：X0、Y0为源坐标重心的负值
    /// </summary>
    public struct QUADATIAFreeFourPar
    {
        /// <summary>
        /// Same six fields as ZHDTGOFourPar but a distinct type, so one can't be assigned to the
        /// other without copying each field.
        /// </summary>
        public double DX;
        public double DY;
        public double T;
        public double K;
        public double X0;
        public double Y0;
    }

    /// <summary>
    /// 一步法平面参数
    /// </summary>
    public struct QUADATIAKoreaEightPar
    {
        public double DX;
        public double DY;
        public double T;
        public double K;
        public double X0;
        public double Y0;
        /// <summary>
        /// Adds Lat0 and Lon0 to the same six fields as the TGO and free plane parameters.
        /// </summary>
        public double Lat0;
        public double Lon0;
    }

    /// <summary>
    /// TGO高程参数：H0常数，Kb、Kl倾斜（ppm），N0、E0原点
    /// </summary>
    public struct ZHDTGOHFixPar
    {
        public double H0;
        public double Kb;
        public double Kl;
        public double N0;
        public double E0;
    }

    /// <summary>
    /// 自由高程参数：B0、L0原点（弧度），H0常数，Kb、Kl倾斜（米/弧度）
    /// </summary>
    public struct QUADATIAFreeHFixPar
    {
        public double B0;
        public double L0;
        public double H0;
        public double Kb;
        public double Kl;
    }

    /// <summary>
    /// 一步法平面公共点
    /// </summary>
    public struct ZHDLGOCalusOneStep
    {
        /// <summary>
        /// Same four fields as QUADATIACalusFour but a separate type.
        /// </summary>
        public double SX;
        public double SY;
        public double DX;
        public double DY;
    }

    /// <summary>
    /// 一步法七参数公共点：X0、Y0、H目标坐标，x、y、h源坐标
    /// </summary>
    public struct ZHDLGOCalusOneStepSeven
    {
        public double X0;
        public double Y0;
        public double H;
        public double x;
        public double y;
        public double h;
    }

    /// <summary>
    /// 一步法七参数
    /// </summary>
    public struct ZHDLGOOneStepSeven
    {
        /// <summary>
        /// Same seven member names as QUADATIASevenPar but a separate type, so values have to be
        /// copied field by field.
        /// </summary>
        public double DX;
        public double DY;
        public double DZ;
        public double WX;
        public double WY;
        public double WZ;
        public double K;
    }
}
