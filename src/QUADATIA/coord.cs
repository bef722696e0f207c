using System;
using System.Windows.Forms;
using System.IO;
using System.Runtime.CompilerServices;

namespace QUADATIA
{
    namespace CoordLib
    {
        public partial class Coord
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static void BLHtoxyh(QUADATIADatumPar datumPar, QUADATIATempPar tempPar, double B, double L, double H, ref double x, ref double y, ref double h, ref double B54, ref double L54, ref double H54)
            {
                QUADATIASevenPar pars;
                bool BLGridFixed = false;
                double S00, S01, S02;
                double H0, dHGrid;
                double xSE, ySE;
                double B0, L0, H1;
                double dB, dL;
                double hTemp, xTemp, yTemp;
                double hRes;
                double dx, dy;
                double Ax, Ay;
                double dXH, dYH, dHH;
                double xRound, yRound;

                string[] devices;
                bool found;

                int i;

                string fullpath;
                string ext;

                IsEncrypted = datumPar.IsEncrypted;
                if (IsEncrypted == 1)
                {
                    if (datumPar.IsLimitDevice)
                    {
                        devices = datumPar.LimitedDeviceID.Split(new char[] { ',' });
                        found = false;
                        for (i = 0; i < devices.Length; i++)
                        {
                            if (devices[i] == ReceiverID)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            x = -9999;
                            y = -9999;
                            h = -9999;
                            return;
                        }
                    }

                    DateTime expirDate = new DateTime(datumPar.expirDateYear, datumPar.expirDateMonth, datumPar.expirDateDay);
                    DateTime nowDate = new DateTime(Now_Year, Now_Month, Now_Day);
                    if (expirDate < nowDate)
                    {
                        if (!IsMsgBoxShowed)
                        {
                            MessageBox.Show("");
                            IsMsgBoxShowed = true;
                        }

                        x = -9999;
                        y = -9999;
                        h = -9999;
                        return;
                    }
                }

                S00 = 0;
                S01 = 0;
                S02 = 0;
                H0 = H;
                dHGrid = 0;
                h = H;
                xSE = 0;
                ySE = 0;
                B0 = B;
                L0 = L;
                H1 = H;
                B54 = B0;
                L54 = L0;

                //经纬度格网改正
                if (datumPar.IsEnableBGrid != 0 && datumPar.IsEnableLGrid != 0 && datumPar.BGridFile != "" && datumPar.LGridFile != "")
                {
                    fullpath = Application.StartupPath;

                    SetGridType(datumPar.pBFixGrid, 4);
                    if (File.Exists(fullpath + "" + datumPar.BGridFile))
                        datumPar.pBFixGrid.FilePath = fullpath + "" + datumPar.BGridFile;
                    else if (File.Exists(fullpath + "" + datumPar.BGridFile))
                        datumPar.pBFixGrid.FilePath = fullpath + "" + datumPar.BGridFile;

                    dB = GridInterpolate(datumPar.pBFixGrid, B0, L0);
                    dB = dB / 10000 / 3600 / 180 * Math.PI;
                    B54 = B0 - dB;

                    SetGridType(datumPar.pLFixGrid, 4);
                    if (File.Exists(fullpath + "" + datumPar.LGridFile))
                        datumPar.pLFixGrid.FilePath = fullpath + "" + datumPar.LGridFile;
                    else if (File.Exists(fullpath + "" + datumPar.LGridFile))
                        datumPar.pLFixGrid.FilePath = fullpath + "" + datumPar.LGridFile;

                    dL = GridInterpolate(datumPar.pLFixGrid, B0, L0);
                    dL = dL / 10000 / 3600 / 180 * Math.PI;
                    L54 = L0 - dL;

                    if (datumPar.nVersion >= 17)
                        Btox((ProjectionEnum)GetProjType(datumPar), datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, B54, L54, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                    else
                        Btox((ProjectionEnum)GetProjType(datumPar), tempPar.pEllipser[GetLocalEllipseIndex(datumPar)].a, tempPar.pEllipser[GetLocalEllipseIndex(datumPar)].rf, datumPar.PPs, B54, L54, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);

                    BLGridFixed = true;
                }

                if (datumPar.nVersion >= 17)
                    Btox((ProjectionEnum)GetProjType(datumPar), datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, B, L, ref h, ref xSE, ref ySE, datumPar.PPs.North, datumPar.PPs.Eath);
                else
                    Btox((ProjectionEnum)GetProjType(datumPar), tempPar.pEllipser[GetEllipseIndex(datumPar)].a, tempPar.pEllipser[GetEllipseIndex(datumPar)].rf, datumPar.PPs, B, L, ref h, ref xSE, ref ySE, datumPar.PPs.North, datumPar.PPs.Eath);

                if (!BLGridFixed)
                {
                    if (GetConvertMethod(datumPar) == 3)
                    {
                        if (datumPar.nVersion >= 17)
                            Btox((ProjectionEnum)GetProjType(datumPar), datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                        else
                            Btox((ProjectionEnum)GetProjType(datumPar), tempPar.pEllipser[GetEllipseIndex(datumPar)].a, tempPar.pEllipser[GetEllipseIndex(datumPar)].rf, datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);

                        h = H;
                        XtoX((ConvertEnum)GetConvertMethod(datumPar), datumPar.SPs, ref x, ref y, ref h);
                    }
                    else
                    {
                        hTemp = H1;
                        xTemp = 0;
                        yTemp = 0;
                        if (datumPar.nVersion >= 17)
                            Btox((ProjectionEnum)GetProjType(datumPar), datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, B, L, ref hTemp, ref xTemp, ref yTemp, datumPar.PPs.North, datumPar.PPs.Eath);
                        else
                            Btox((ProjectionEnum)GetProjType(datumPar), tempPar.pEllipser[GetEllipseIndex(datumPar)].a, tempPar.pEllipser[GetEllipseIndex(datumPar)].rf, datumPar.PPs, B, L, ref hTemp, ref xTemp, ref yTemp, datumPar.PPs.North, datumPar.PPs.Eath);

                        if (GetConvertMethod(datumPar) == 1 || GetConvertMethod(datumPar) == 2 || GetConvertMethod(datumPar) == 5)
                        {
                            if (datumPar.nVersion >= 17)
                                BtoX(datumPar.SEAxis, datumPar.SEOblate, B, L, H, ref S00, ref S01, ref S02);
                            else
                                BtoX(tempPar.pEllipser[GetEllipseIndex(datumPar)].a, tempPar.pEllipser[GetEllipseIndex(datumPar)].rf, B, L, H, ref S00, ref S01, ref S02);

                            XtoX((ConvertEnum)GetConvertMethod(datumPar), datumPar.SPs, ref S00, ref S01, ref S02);

                            if (datumPar.nVersion >= 17)
                                XtoB(datumPar.LEAxis, datumPar.LEOblate, S00, S01, S02, ref B, ref L, ref H);
                            else
                                XtoB(tempPar.pEllipser[GetLocalEllipseIndex(datumPar)].a, tempPar.pEllipser[GetLocalEllipseIndex(datumPar)].rf, S00, S01, S02, ref B, ref L, ref H);

                            B54 = B;
                            L54 = L;
                            h = H;

                            if (datumPar.nVersion >= 17)
                                Btox((ProjectionEnum)GetProjType(datumPar), datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                            else
                                Btox((ProjectionEnum)GetProjType(datumPar), tempPar.pEllipser[GetLocalEllipseIndex(datumPar)].a, tempPar.pEllipser[GetLocalEllipseIndex(datumPar)].rf, datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);

                            if (datumPar.UserType >= 3)
                                h = 0;
                        }
                        else if (GetConvertMethod(datumPar) == 4)
                        {
                            Malaysian.CalPolyRegForward(ref B, ref L, ref H, datumPar.PolyRegression);
                            B54 = B;
                            L54 = L;
                            h = H;

                            if (datumPar.nVersion >= 17)
                                Btox((ProjectionEnum)GetProjType(datumPar), datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                            else
                                Btox((ProjectionEnum)GetProjType(datumPar), tempPar.pEllipser[GetLocalEllipseIndex(datumPar)].a, tempPar.pEllipser[GetLocalEllipseIndex(datumPar)].rf, datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);

                            if (datumPar.UserType >= 3)
                                h = 0;
                        }
                        else if (processingmode == 1)
                        {
                            pars = new QUADATIASevenPar(); //空参数
                            pars.DX = 0;
                            pars.DY = 0;
                            pars.DZ = 0;
                            pars.WX = 0;
                            pars.WZ = 0;
                            pars.WY = 0;
                            pars.K = 0;
                            if (datumPar.IsEncrypted == 1)
                                pars.Encrypt(datumPar.EncryptionPWD);

                            if (datumPar.nVersion >= 17)
                                BtoX(datumPar.SEAxis, datumPar.SEOblate, B, L, H, ref S00, ref S01, ref S02);
                            else
                                BtoX(tempPar.pEllipser[GetEllipseIndex(datumPar)].a, tempPar.pEllipser[GetEllipseIndex(datumPar)].rf, B, L, H, ref S00, ref S01, ref S02);

                            XtoX(ConvertEnum.Bursa, pars, ref S00, ref S01, ref S02);

                            if (datumPar.nVersion >= 17)
                                XtoB(datumPar.LEAxis, datumPar.LEOblate, S00, S01, S02, ref B, ref L, ref H);
                            else
                                XtoB(tempPar.pEllipser[GetLocalEllipseIndex(datumPar)].a, tempPar.pEllipser[GetLocalEllipseIndex(datumPar)].rf, S00, S01, S02, ref B, ref L, ref H);

                            B54 = B;
                            L54 = L;
                            h = H;

                            if (datumPar.nVersion >= 17)
                                Btox((ProjectionEnum)GetProjType(datumPar), datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, B, L, ref h, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                            else
                                Btox((ProjectionEnum)GetProjType(datumPar), tempPar.pEllipser[GetLocalEllipseIndex(datumPar)].a, tempPar.pEllipser[GetLocalEllipseIndex(datumPar)].rf, datumPar.PPs, B, L, ref h, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);

                            if (datumPar.UserType >= 3)
                                h = 0;
                        }
                        else
                        {
                            if (datumPar.nVersion >= 17)
                                Btox((ProjectionEnum)GetProjType(datumPar), datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                            else
                                Btox((ProjectionEnum)GetProjType(datumPar), tempPar.pEllipser[GetEllipseIndex(datumPar)].a, tempPar.pEllipser[GetEllipseIndex(datumPar)].rf, datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);

                            h = H;
                        }

                        //平面转换
                        if (GetPlaneConvertMethod(datumPar) != 0)
                        {
                            if (GetPlaneConvertMethod(datumPar) == 1)
                            {
                                if (processingmode != 1 && GetConvertMethod(datumPar) == 0)
                                {
                                    xtox(datumPar.FPs, ref xTemp, ref yTemp);
                                    x = xTemp;
                                    y = yTemp;
                                }
                                else
                                    xtox(datumPar.FPs, ref x, ref y);
                            }

                            if (GetPlaneConvertMethod(datumPar) == 7)
                            {
                                if (processingmode != 1 && GetConvertMethod(datumPar) == 0)
                                {
                                    xtox_JD(datumPar.FPs, ref xTemp, ref yTemp);
                                    x = xTemp;
                                    y = yTemp;
                                }
                                else
                                    xtox_JD(datumPar.FPs, ref x, ref y);
                            }

                            if (GetPlaneConvertMethod(datumPar) == 5)
                            {
                                Malaysian.CalPolyFitForward(ref x, ref y, datumPar.PolyFit);
                            }
                            else if (GetPlaneConvertMethod(datumPar) == 2)
                            {
                                TGO_xtox(datumPar.TFPs, ref x, ref y);
                            }
                            else if (GetPlaneConvertMethod(datumPar) == 4)
                            {
                                Free_xtox(datumPar.FFPs, ref x, ref y);
                            }

                            if (GetPlaneConvertMethod(datumPar) == 6)
                            {
                                xtox_LGOOneStep(datumPar.KPs, ref x, ref y);
                            }
                            else if (GetPlaneConvertMethod(datumPar) == 3 && datumPar.pXYGrid != null && File.Exists(datumPar.pXYGrid.FilePath))
                            {
                                dx = 0;
                                dy = 0;
                                SetGridType(datumPar.pXYGrid, GetGridFixMode(datumPar));
                                if (Grid.GridFixXY(datumPar.pXYGrid, x, y, ref dy, ref dx) != -1) //格网改正量
                                {
                                    x = x + dx;
                                    y = y + dy;
                                }
                            }

                            hRes = 0;
                            if (datumPar.nVersion >= 17)
                                xtoB((ProjectionEnum)GetProjType(datumPar), datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, x, y, h, ref B54, ref L54, ref hRes, datumPar.PPs.North, datumPar.PPs.Eath);
                            else
                                xtoB((ProjectionEnum)GetProjType(datumPar), tempPar.pEllipser[GetLocalEllipseIndex(datumPar)].a, tempPar.pEllipser[GetLocalEllipseIndex(datumPar)].rf, datumPar.PPs, x, y, h, ref B54, ref L54, ref hRes, datumPar.PPs.North, datumPar.PPs.Eath);
                        }

                        //高程拟合
                        if (GetHeightFitMethod(datumPar) == 1 && GetHFixType(datumPar) != 0)
                        {
                            if (processingmode == 0)
                            {
                                h = H0;
                                if (GetHFixType(datumPar) == 3)
                                {
                                    xRound = Math.Round(xSE, 4);
                                    yRound = Math.Round(ySE, 4);
                                    h = h - GetHeightAnomaly((HFixEnum)GetHFixType(datumPar), datumPar.HPs, xRound, yRound);
                                }
                                else if (GetHFixType(datumPar) == 5)
                                    h = h - GetHeightAnomalyJD((HFixEnum)GetHFixType(datumPar), datumPar.HPs_JD, B, L);
                                else
                                    h = h - GetHeightAnomaly((HFixEnum)GetHFixType(datumPar), datumPar.HPs, xSE, ySE);
                            }
                            else
                            {
                                if (GetHFixType(datumPar) == 5)
                                    h = h - GetHeightAnomalyJD((HFixEnum)GetHFixType(datumPar), datumPar.HPs_JD, B, L);
                                else
                                    h = h - GetHeightAnomaly((HFixEnum)GetHFixType(datumPar), datumPar.HPs, x, y);
                            }
                        }
                        else if (GetHeightFitMethod(datumPar) == 2)
                        {
                            h = h - CalcTHPsHeight(datumPar.THPs, x, y);
                        }
                        else if (GetHeightFitMethod(datumPar) == 4)
                        {
                            h = h - CalcFHPsHeight(datumPar.FHPs, B, L);
                        }
                    }
                }

                if (datumPar.IsEnable2ndXYGrid != 0 && datumPar.XYGridFile2 != "")
                {
                    fullpath = Application.StartupPath;
                    datumPar.pXYGrid2.FilePath = fullpath + "" + datumPar.XYGridFile2;
                    if (File.Exists(datumPar.pXYGrid2.FilePath))
                    {
                        Ax = 0;
                        Ay = 0;
                        SetGridType(datumPar.pXYGrid2, GetGridFixMode(datumPar));
                        if (Grid.GridFixXY(datumPar.pXYGrid2, x, y, ref Ay, ref Ax) != -1) //格网二改正量
                        {
                            x = x + Ax;
                            y = y + Ay;
                        }
                    }
                }

                if (datumPar.IsEnable2ndXYZGrid != 0 && datumPar.XYZGridFile2 != "")
                {
                    fullpath = Application.StartupPath;
                    datumPar.pXYZGrid2.FilePath = fullpath + "" + datumPar.XYZGridFile2;
                    if (File.Exists(datumPar.pXYZGrid2.FilePath))
                    {
                        dXH = 0;
                        dYH = 0;
                        dHH = 0;
                        SetGridType(datumPar.pXYZGrid2, GetGridFixMode(datumPar));
                        xRound = Math.Round(x, 4);
                        yRound = Math.Round(y, 4);
                        if (Grid.GridFixXYZ(datumPar.pXYZGrid2, xRound, yRound, ref dYH, ref dXH, ref dHH) != -1) //XYZ格网改正量
                        {
                            x = x + dXH;
                            y = y + dYH;
                            h = h - dHH;
                        }
                    }
                }

                //高程格网改正
                if (GetHeightFitMethod(datumPar) == 3 && datumPar.UserType <= 1 && GetHGridFile(datumPar) != "" && GetHGridFile(datumPar).Length > 4 && GetHGridFile(datumPar).IndexOf('.') > 0)
                {
                    fullpath = Application.StartupPath;
                    ext = GetHGridFile(datumPar).Substring(GetHGridFile(datumPar).Length - 3, 3).ToLower();

                    if (ext == "")
                        SetGridType(datumPar.pHFixGrid, 1);
                    else if (ext == "")
                        SetGridType(datumPar.pHFixGrid, 2);
                    else if (ext == "")
                        SetGridType(datumPar.pHFixGrid, 3);
                    else if (ext == "")
                        SetGridType(datumPar.pHFixGrid, 4);

                    if (File.Exists(fullpath + "" + GetHGridFile(datumPar)))
                        datumPar.pHFixGrid.FilePath = fullpath + "" + GetHGridFile(datumPar);
                    else if (File.Exists(fullpath + "" + GetHGridFile(datumPar)))
                        datumPar.pHFixGrid.FilePath = fullpath + "" + GetHGridFile(datumPar);

                    if (File.Exists(datumPar.pHFixGrid.FilePath))
                    {
                        dHGrid = GridInterpolate(datumPar.pHFixGrid, B0, L0);
                        h = H0 - dHGrid;
                    }
                }

                AddReelNumber((ProjectionEnum)GetProjType(datumPar), datumPar.PPs, ref y);
            }
        }
    }
}
