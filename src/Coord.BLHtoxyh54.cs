/*
 * Converts a geodetic position B, L, H into plane coordinates x, y and a height h for one
 * configured datum, and also returns the latitude and longitude after conversion in B54 and L54. A
 * datum marked encrypted first passes a device-list check and an expiry check, and a failure
 * returns -9999 in x, y and h. The position then follows one of two routes. The first applies
 * latitude and longitude correction grids and projects the result. The second runs the datum
 * conversion chosen by eConvertMethod and processingmode, then an optional plane transformation
 * and an optional height fit. Secondary XY and XYZ grids, a height grid and AddReelNumber run
 * last, in that order, on whatever the earlier stages produced. The grid objects on datumPar get
 * their FilePath rewritten on each call, and IsEncrypted and IsMsgBoxShowed are class-level state
 * shared between calls.
 */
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
            /// <summary>
            /// B, L and H are by-value parameters that the conversion branches overwrite with
            /// target-ellipsoid values. Later steps that read B and L therefore see the converted
            /// values whenever a geodetic conversion ran. The untouched inputs are kept in inputB,
            /// inputL, inputH and H1.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static void BLHtoxyh(QUADATIADatumPar datumPar, QUADATIATempPar tempPar, double B, double L, double H, ref double x, ref double y, ref double h, ref double B54, ref double L54, ref double H54)
            {
                QUADATIASevenPar pars;
                bool BLGridFixed = false;
                double geoX, geoY, geoZ;
                double inputH, dHGrid;
                double xSE, ySE;
                double inputB, inputL, H1;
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

                // IsEncrypted is a class-level field, so each call overwrites the value a previous
                // call left for other code that reads it.
                IsEncrypted = datumPar.IsEncrypted;
                if (IsEncrypted == 1)
                {
                    if (datumPar.IsLimitDevice)
                    {
                        // Entries are compared with ReceiverID exactly, with no trimming. In a
                        // list written as "A, B", the second entry is " B" and does not match a
                        // receiver "B".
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
                            // On rejection only x, y and h are set, so B54 and L54 keep whatever
                            // the caller passed in.
                            x = -9999;
                            y = -9999;
                            h = -9999;
                            return;
                        }
                    }

                    DateTime expirDate = new DateTime(datumPar.expirDateYear, datumPar.expirDateMonth, datumPar.expirDateDay);
                    DateTime nowDate = new DateTime(Now_Year, Now_Month, Now_Day);
                    // Only a strictly earlier expiry date rejects the call, so a position is still
                    // converted on the expiry day itself. The comparison uses the Now_Year,
                    // Now_Month and Now_Day fields rather than the system clock.
                    if (expirDate < nowDate)
                    {
                        // IsMsgBoxShowed makes the message appear once across calls, while every
                        // later call still returns -9999.
                        if (!IsMsgBoxShowed)
                        {
                            MessageBox.Show("License file expired, please contact the supplier! ");
                            IsMsgBoxShowed = true;
                        }

                        x = -9999;
                        y = -9999;
                        h = -9999;
                        return;
                    }
                }

                geoX = 0;
                geoY = 0;
                geoZ = 0;
                inputH = H;
                dHGrid = 0;
                h = H;
                xSE = 0;
                ySE = 0;
                inputB = B;
                inputL = L;
                H1 = H;
                // B54 and L54 start as the input values, so routes that never reach a geodetic
                // conversion or back-calculation return the input latitude and longitude
                // unchanged.
                B54 = inputB;
                L54 = inputL;

                //经纬度格网改正
                if (datumPar.IsEnableBGrid != 0 && datumPar.IsEnableLGrid != 0 && datumPar.BGridFile != "" && datumPar.LGridFile != "")
                {
                    fullpath = Application.StartupPath;

                    InitGrid(datumPar.pBFixGrid, 4);
                    // FilePath is cleared before the search, so when neither folder has the file
                    // it stays empty and BLGridFixed below becomes false.
                    datumPar.pBFixGrid.FilePath = "";
                    if (File.Exists(fullpath + GetString(128) + datumPar.BGridFile))
                        datumPar.pBFixGrid.FilePath = fullpath + GetString(128) + datumPar.BGridFile;
                    else if (File.Exists(fullpath + GetString(150) + datumPar.BGridFile))
                        datumPar.pBFixGrid.FilePath = fullpath + GetString(150) + datumPar.BGridFile;

                    dB = GetGridValue(datumPar.pBFixGrid, inputB, inputL);
                    // The grid value is divided by 10000 and then by 3600 and turned from degrees
                    // into radians, which treats it as ten-thousandths of an arc-second. For
                    // example, 36000 becomes 3.6 arc-seconds, 0.001 degrees, about 1.745e-5 rad,
                    // and that amount is subtracted from inputB.
                    dB = dB / 10000 / 3600 / 180 * Math.PI;
                    B54 = inputB - dB;

                    InitGrid(datumPar.pLFixGrid, 4);
                    datumPar.pLFixGrid.FilePath = "";
                    if (File.Exists(fullpath + GetString(128) + datumPar.LGridFile))
                        datumPar.pLFixGrid.FilePath = fullpath + GetString(128) + datumPar.LGridFile;
                    else if (File.Exists(fullpath + GetString(150) + datumPar.LGridFile))
                        datumPar.pLFixGrid.FilePath = fullpath + GetString(150) + datumPar.LGridFile;

                    dL = GetGridValue(datumPar.pLFixGrid, inputB, inputL);
                    dL = dL / 10000 / 3600 / 180 * Math.PI;
                    L54 = inputL - dL;

                    // This version test recurs throughout the method. Version 17 and later read
                    // the semi-axis and flattening stored on datumPar (LE for the target
                    // ellipsoid, SE for the source), while older versions index tempPar.pEllipser
                    // by nTargetEllipse or nSourceEllipse.
                    if (datumPar.nVersion >= 17)
                        Btox((ProjectionEnum)datumPar.nProj, datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, B54, L54, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                    else
                        Btox((ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF, datumPar.PPs, B54, L54, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);

                    // The grid route counts as complete only when both grid files were found.
                    // Otherwise the code falls through to the normal datum conversion below, and H
                    // is reset because the projection call above takes it by ref.
                    BLGridFixed = datumPar.pBFixGrid.FilePath != "" && datumPar.pLFixGrid.FilePath != "";
                    if (!BLGridFixed)
                        H = inputH;     //格网文件缺失时按基准转换，还原投影改变的高程
                }

                // The input position is always projected on the source ellipsoid into xSE and ySE.
                // The height fit in processing mode 0 evaluates its model at these source-side
                // coordinates.
                if (datumPar.nVersion >= 17)
                    Btox((ProjectionEnum)datumPar.nProj, datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, B, L, ref h, ref xSE, ref ySE, datumPar.PPs.North, datumPar.PPs.Eath);
                else
                    Btox((ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF, datumPar.PPs, B, L, ref h, ref xSE, ref ySE, datumPar.PPs.North, datumPar.PPs.Eath);

                // When the latitude and longitude grids were applied, the whole conversion, plane
                // and height-fit block is skipped. x and y then come from the grid-corrected
                // projection, and h is whatever the source projection above left in it.
                if (!BLGridFixed)
                {
                    // Conversion method 3 works directly on projected coordinates. The
                    // source-ellipsoid projection is passed through XtoX together with the height.
                    if (datumPar.eConvertMethod == 3)
                    {
                        if (datumPar.nVersion >= 17)
                            Btox((ProjectionEnum)datumPar.nProj, datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                        else
                            Btox((ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF, datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);

                        h = H;
                        XtoX((ConvertEnum)datumPar.eConvertMethod, datumPar.SPs, ref x, ref y, ref h);
                    }
                    else
                    {
                        // xTemp and yTemp hold a source-ellipsoid projection made from the
                        // original height H1. Plane methods 1 and 7 use it instead of x and y when
                        // no datum conversion ran outside processing mode 1.
                        hTemp = H1;
                        xTemp = 0;
                        yTemp = 0;
                        if (datumPar.nVersion >= 17)
                            Btox((ProjectionEnum)datumPar.nProj, datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, B, L, ref hTemp, ref xTemp, ref yTemp, datumPar.PPs.North, datumPar.PPs.Eath);
                        else
                            Btox((ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF, datumPar.PPs, B, L, ref hTemp, ref xTemp, ref yTemp, datumPar.PPs.North, datumPar.PPs.Eath);

                        // Methods 1, 2 and 5 go through Cartesian coordinates: BtoX on the source
                        // ellipsoid, XtoX with SPs, then XtoB on the target ellipsoid. B54, L54
                        // and h take the converted geodetic values before the final projection.
                        if (datumPar.eConvertMethod == 1 || datumPar.eConvertMethod == 2 || datumPar.eConvertMethod == 5)
                        {
                            if (datumPar.nVersion >= 17)
                                BtoX(datumPar.SEAxis, datumPar.SEOblate, B, L, H, ref geoX, ref geoY, ref geoZ);
                            else
                                BtoX(tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF, B, L, H, ref geoX, ref geoY, ref geoZ);

                            XtoX((ConvertEnum)datumPar.eConvertMethod, datumPar.SPs, ref geoX, ref geoY, ref geoZ);

                            if (datumPar.nVersion >= 17)
                                XtoB(datumPar.LEAxis, datumPar.LEOblate, geoX, geoY, geoZ, ref B, ref L, ref H);
                            else
                                XtoB(tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF, geoX, geoY, geoZ, ref B, ref L, ref H);

                            B54 = B;
                            L54 = L;
                            h = H;

                            if (datumPar.nVersion >= 17)
                                Btox((ProjectionEnum)datumPar.nProj, datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                            else
                                Btox((ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF, datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);

                            // For UserType 3 and above, the height returned from these conversion
                            // routes is forced to 0.
                            if (datumPar.UserType >= 3)
                                h = 0;
                        }
                        else if (datumPar.eConvertMethod == 4)
                        {
                            // Method 4 adjusts B, L and H in place with the datum's polynomial
                            // regression, and the result is then projected on the target
                            // ellipsoid.
                            Malaysian.CalPolyRegForward(ref B, ref L, ref H, datumPar.PolyRegression);
                            B54 = B;
                            L54 = L;
                            h = H;

                            if (datumPar.nVersion >= 17)
                                Btox((ProjectionEnum)datumPar.nProj, datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                            else
                                Btox((ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF, datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);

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
                                BtoX(datumPar.SEAxis, datumPar.SEOblate, B, L, H, ref geoX, ref geoY, ref geoZ);
                            else
                                BtoX(tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF, B, L, H, ref geoX, ref geoY, ref geoZ);

                            XtoX(ConvertEnum.Bursa, pars, ref geoX, ref geoY, ref geoZ);

                            if (datumPar.nVersion >= 17)
                                XtoB(datumPar.LEAxis, datumPar.LEOblate, geoX, geoY, geoZ, ref B, ref L, ref H);
                            else
                                XtoB(tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF, geoX, geoY, geoZ, ref B, ref L, ref H);

                            B54 = B;
                            L54 = L;
                            h = H;

                            // Unlike the other branches, this projection takes h by ref rather
                            // than H.
                            if (datumPar.nVersion >= 17)
                                Btox((ProjectionEnum)datumPar.nProj, datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, B, L, ref h, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                            else
                                Btox((ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF, datumPar.PPs, B, L, ref h, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);

                            if (datumPar.UserType >= 3)
                                h = 0;
                        }
                        else
                        {
                            // With no conversion at all, the position is projected on the source
                            // ellipsoid and h is whatever that projection leaves in H.
                            if (datumPar.nVersion >= 17)
                                Btox((ProjectionEnum)datumPar.nProj, datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                            else
                                Btox((ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF, datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);

                            h = H;
                        }

                        //平面转换
                        if (datumPar.nPlaneMethod != 0)
                        {
                            if (datumPar.nPlaneMethod == 1)
                            {
                                // This condition picks the same case as the final else of the
                                // conversion chain: processing mode other than 1 with
                                // eConvertMethod 0. In that case the transformation starts from
                                // xTemp and yTemp, built from H1.
                                if (processingmode != 1 && datumPar.eConvertMethod == 0)
                                {
                                    xtox(datumPar.FPs, ref xTemp, ref yTemp);
                                    x = xTemp;
                                    y = yTemp;
                                }
                                else
                                    xtox(datumPar.FPs, ref x, ref y);
                            }

                            if (datumPar.nPlaneMethod == 7)
                            {
                                if (processingmode != 1 && datumPar.eConvertMethod == 0)
                                {
                                    xtox_JD(datumPar.FPs, ref xTemp, ref yTemp);
                                    x = xTemp;
                                    y = yTemp;
                                }
                                else
                                    xtox_JD(datumPar.FPs, ref x, ref y);
                            }

                            if (datumPar.nPlaneMethod == 5)
                            {
                                Malaysian.CalPolyFitForward(ref x, ref y, datumPar.PolyFit);
                            }
                            else if (datumPar.nPlaneMethod == 2)
                            {
                                TGO_xtox(datumPar.TFPs, ref x, ref y);
                            }
                            else if (datumPar.nPlaneMethod == 4)
                            {
                                Free_xtox(datumPar.FFPs, ref x, ref y);
                            }

                            if (datumPar.nPlaneMethod == 6)
                            {
                                xtox_LGOOneStep(datumPar.KPs, ref x, ref y);
                            }
                            else if (datumPar.nPlaneMethod == 3 && datumPar.pXYGrid != null && File.Exists(datumPar.pXYGrid.FilePath))
                            {
                                dx = 0;
                                dy = 0;
                                InitGrid(datumPar.pXYGrid, datumPar.nGridType);
                                // GridFixXY takes the y correction before the x correction. A
                                // return of -1 means no correction, and x and y are left as they
                                // were.
                                if (Grid.GridFixXY(datumPar.pXYGrid, x, y, ref dy, ref dx) != -1) //格网改正量
                                {
                                    x = x + dx;
                                    y = y + dy;
                                }
                            }

                            // After any plane transformation, B54 and L54 are recomputed from the
                            // adjusted x and y on the target ellipsoid, so they agree with the
                            // returned plane coordinates. The height computed there, hRes, is
                            // discarded.
                            hRes = 0;
                            if (datumPar.nVersion >= 17)
                                xtoB((ProjectionEnum)datumPar.nProj, datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, x, y, h, ref B54, ref L54, ref hRes, datumPar.PPs.North, datumPar.PPs.Eath);
                            else
                                xtoB((ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF, datumPar.PPs, x, y, h, ref B54, ref L54, ref hRes, datumPar.PPs.North, datumPar.PPs.Eath);
                        }

                        //高程拟合
                        if (datumPar.nHeightMethod == 1 && datumPar.nHFixMode != 0)
                        {
                            // In processing mode 0 the fit restarts from inputH and evaluates the
                            // model on the source-side xSE and ySE. Fit mode 3 first rounds them
                            // to four decimals, and fit mode 5 uses B and L instead.
                            if (processingmode == 0)
                            {
                                h = inputH;
                                if (datumPar.nHFixMode == 3)
                                {
                                    xRound = Math.Round(xSE, 4);
                                    yRound = Math.Round(ySE, 4);
                                    h = h - HeightFix((HFixEnum)datumPar.nHFixMode, datumPar.HPs, xRound, yRound);
                                }
                                else if (datumPar.nHFixMode == 5)
                                    h = h - HeightFix_JD((HFixEnum)datumPar.nHFixMode, datumPar.HPs_JD, B, L);
                                else
                                    h = h - HeightFix((HFixEnum)datumPar.nHFixMode, datumPar.HPs, xSE, ySE);
                            }
                            else
                            {
                                // Other processing modes subtract the correction from the current
                                // h, evaluated at the final x and y.
                                if (datumPar.nHFixMode == 5)
                                    h = h - HeightFix_JD((HFixEnum)datumPar.nHFixMode, datumPar.HPs_JD, B, L);
                                else
                                    h = h - HeightFix((HFixEnum)datumPar.nHFixMode, datumPar.HPs, x, y);
                            }
                        }
                        else if (datumPar.nHeightMethod == 2)
                        {
                            h = h - TGOHeightFix(datumPar.THPs, x, y);
                        }
                        else if (datumPar.nHeightMethod == 4)
                        {
                            h = h - FourParHeightFix(datumPar.FHPs, B, L);
                        }
                    }
                }

                // These secondary grids act on the output of every earlier route, including the
                // latitude and longitude grid route. Their file is looked for only in the
                // GetString(128) folder, and FilePath is rewritten on each call.
                if (datumPar.IsEnable2ndXYGrid != 0 && datumPar.XYGridFile2 != "")
                {
                    fullpath = Application.StartupPath;
                    datumPar.pXYGrid2.FilePath = fullpath + GetString(128) + datumPar.XYGridFile2;
                    if (File.Exists(datumPar.pXYGrid2.FilePath))
                    {
                        Ax = 0;
                        Ay = 0;
                        InitGrid(datumPar.pXYGrid2, datumPar.nGridType);
                        // A return of -1 leaves x and y unchanged. The reversed y-then-x order of
                        // the outputs matches the call at 295.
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
                    datumPar.pXYZGrid2.FilePath = fullpath + GetString(128) + datumPar.XYZGridFile2;
                    if (File.Exists(datumPar.pXYZGrid2.FilePath))
                    {
                        dXH = 0;
                        dYH = 0;
                        dHH = 0;
                        InitGrid(datumPar.pXYZGrid2, datumPar.nGridType);
                        // x and y are rounded to four decimals for the lookup only. The unrounded
                        // values receive the corrections.
                        xRound = Math.Round(x, 4);
                        yRound = Math.Round(y, 4);
                        if (Grid.GridFixXYZ(datumPar.pXYZGrid2, xRound, yRound, ref dYH, ref dXH, ref dHH) != -1) //XYZ格网改正量
                        {
                            x = x + dXH;
                            y = y + dYH;
                            // The height correction is subtracted, while the plane corrections are
                            // added.
                            h = h - dHH;
                        }
                    }
                }

                //高程格网改正
                if (datumPar.nHeightMethod == 3 && datumPar.UserType <= 1 && datumPar.HGridFile != "" && datumPar.HGridFile.Length > 4 && datumPar.HGridFile.IndexOf('.') > 0)
                {
                    fullpath = Application.StartupPath;
                    ext = datumPar.HGridFile.Substring(datumPar.HGridFile.Length - 3, 3).ToUpper();

                    if (ext == GetString(166))
                        InitGrid(datumPar.pHFixGrid, 1);
                    else if (ext == GetString(176))
                        InitGrid(datumPar.pHFixGrid, 2);
                    else if (ext == GetString(186))
                        InitGrid(datumPar.pHFixGrid, 3);
                    else if (ext == GetString(196))
                        InitGrid(datumPar.pHFixGrid, 4);

                    datumPar.pHFixGrid.FilePath = "";
                    if (File.Exists(fullpath + GetString(128) + datumPar.HGridFile))
                        datumPar.pHFixGrid.FilePath = fullpath + GetString(128) + datumPar.HGridFile;
                    else if (File.Exists(fullpath + GetString(150) + datumPar.HGridFile))
                        datumPar.pHFixGrid.FilePath = fullpath + GetString(150) + datumPar.HGridFile;

                    if (File.Exists(datumPar.pHFixGrid.FilePath))
                    {
                        dHGrid = GetGridValue(datumPar.pHFixGrid, inputB, inputL);
                        // When the height grid file exists, h is rebuilt from inputH at inputB and
                        // inputL. Any height produced earlier, including an XYZ-grid height
                        // correction, is replaced.
                        h = inputH - dHGrid;
                    }
                }

                // AddReelNumber runs last and changes only y, after every plane correction has
                // been applied.
                AddReelNumber((ProjectionEnum)datumPar.nProj, datumPar.PPs, ref y);
            }
        }
    }
}
