/*
 * Turns an input latitude B, longitude L and height H into plane coordinates x, y, a height h and
 * an ellipsoidal height Hellip, using the settings in datumPar. An encrypted datum must first pass
 * a device-ID check and an expiry check; failing either returns -9999 for x, y and h. If both
 * latitude and longitude correction grid files are found, the result comes from the corrected
 * position alone. Otherwise eConvertMethod selects a datum route, then nPlaneMethod and
 * nHeightMethod apply plane and height fitting. A second XY grid and a height grid can then adjust
 * the result whichever route ran. The method reads and writes static state of Coord (IsEncrypted,
 * IsMsgBoxShowed, processingmode, ReceiverID, Now_Year/Month/Day) and rewrites FilePath on the
 * grid objects held in datumPar, so those objects change on every call.
 */
using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.IO;

namespace QUADATIA.CoordLib
{
    /// <summary>
    /// ZHD坐标基础库类
    /// </summary>
    public partial class Coord
    {
        /// <summary>
        /// BL(°)、H(m)转坐标xyh(m)、BLEllip(°)、HEllip(m)---(ΨλH)
        /// </summary>
        /// <param name="datumPar">坐标基准参数</param>
        /// <param name="B">纬度(°)</param>
        /// <param name="L">经度(°)</param>
        /// <param name="H">高程(m)</param>
        /// <param name="x">横坐标(m)</param>
        /// <param name="y">纵坐标(m)</param>
        /// <param name="h">高程/参考高(m)</param>
        /// <param name="Hellip">椭球高(m)</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void BLHtoxyh(QUADATIADatumPar datumPar, QUADATIATempPar tempPar, double B, double L, double H, ref double x, ref double y, ref double h, ref double Hellip)
        {
            // Becomes true only when both latitude and longitude grid files were found; when true,
            // the whole datum transform and plane and height fitting block below is skipped.
            bool usedBLGrid = false;

            // This is a static field, since the method is static, so the last datum passed in sets
            // the value that other members of Coord see.
            IsEncrypted = datumPar.IsEncrypted;

            if (IsEncrypted == 1)
            {
                if (datumPar.IsLimitDevice)
                {
                    // Entries are split on commas only and compared exactly with ReceiverID, so
                    // "A, B" yields " B" with a leading space, which will not match a receiver ID
                    // of "B".
                    string[] LimitedDeviceIDs = datumPar.LimitedDeviceID.Split(new char[] { ',' });
                    bool deviceFound = false;

                    for (int i = 0; i < LimitedDeviceIDs.Length; i++)
                    {
                        if (LimitedDeviceIDs[i] == ReceiverID)
                        {
                            deviceFound = true;
                            break;
                        }
                    }

                    // On rejection only x, y and h are set to -9999; Hellip keeps whatever the
                    // caller passed in, because it is assigned further down.
                    if (!deviceFound)
                    {
                        x = -9999;
                        y = -9999;
                        h = -9999;
                        return;
                    }
                }

                // Both dates have their time parts at midnight, so a difference of zero days
                // counts as expired; with an expiry on the 10th and a current date of the 10th,
                // Days is 0 and the call is refused.
                DateTime expirDate = new DateTime(datumPar.expirDateYear, datumPar.expirDateMonth, datumPar.expirDateDay);
                DateTime now = new DateTime(Now_Year, Now_Month, Now_Day);
                if ((expirDate - now).Days <= 0)
                {
                    // IsMsgBoxShowed is never reset here, so the message box appears at most once
                    // per process, while every later call still returns -9999.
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

            double spaceX = 0, spaceY = 0, spaceZ = 0;
            // H is passed on by ref to Btox and XtoB and overwritten by them, so inputH keeps the
            // caller's value for the later height fit and height grid steps.
            double inputH = H;
            double hGridValue = 0;
            h = H;
            double srcX = 0, srcY = 0;
            // gridB and gridL keep the input position; the latitude/longitude grids and the height
            // grid below look up values at these, even after B and L have been replaced by a datum
            // transform.
            double gridB = B;
            double gridL = L;
            double inputHellip = H;
            double correctedB = 0, correctedL = 0;
            // Hellip defaults to the input height; only some transform routes below replace it.
            Hellip = inputHellip;

            // 经纬度格网改正
            if (datumPar.IsEnableBGrid != 0 && datumPar.IsEnableLGrid != 0
                && datumPar.BGridFile != "" && datumPar.LGridFile != "")
            {
                string currentDir = Application.StartupPath;

                // FilePath is cleared after InitGrid and then searched again on every call. The
                // folder built with GetString(128) is tried first, then the one built with
                // GetString(150), and if neither has the file, FilePath stays "".
                InitGrid(datumPar.pBFixGrid, 4);
                datumPar.pBFixGrid.FilePath = "";
                if (File.Exists(currentDir + GetString(128) + datumPar.BGridFile))
                {
                    datumPar.pBFixGrid.FilePath = currentDir + GetString(128) + datumPar.BGridFile;
                }
                else if (File.Exists(currentDir + GetString(150) + datumPar.BGridFile))
                {
                    datumPar.pBFixGrid.FilePath = currentDir + GetString(150) + datumPar.BGridFile;
                }
                double dB = GetGridValue(datumPar.pBFixGrid, gridB, gridL);
                // The grid value is scaled by 1/10000, 1/3600 and π/180. A value of 36000 gives
                // 3.6, then 0.001, then about 1.745e-5.
                dB = dB / 10000 / 3600 / 180 * Math.PI;
                correctedB = gridB - dB;

                InitGrid(datumPar.pLFixGrid, 4);
                datumPar.pLFixGrid.FilePath = "";
                if (File.Exists(currentDir + GetString(128) + datumPar.LGridFile))
                {
                    datumPar.pLFixGrid.FilePath = currentDir + GetString(128) + datumPar.LGridFile;
                }
                else if (File.Exists(currentDir + GetString(150) + datumPar.LGridFile))
                {
                    datumPar.pLFixGrid.FilePath = currentDir + GetString(150) + datumPar.LGridFile;
                }
                double dL = GetGridValue(datumPar.pLFixGrid, gridB, gridL);
                dL = dL / 10000 / 3600 / 180 * Math.PI;
                correctedL = gridL - dL;

                // For nVersion below 17 the ellipsoid's dA and dF come from the tempPar.pEllipser
                // table, indexed by nTargetEllipse or nSourceEllipse. From 17 on they come from
                // datumPar itself (LEAxis/LEOblate for the target, SEAxis/SEOblate for the
                // source). The same choice repeats at every Btox, BtoX and XtoB call below.
                if (datumPar.nVersion < 17)
                {
                    Btox((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF,
                        datumPar.PPs, correctedB, correctedL, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                }
                else
                {
                    Btox((Coord.ProjectionEnum)datumPar.nProj, datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, correctedB, correctedL,
                        ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                }

                // If either grid file was missing, x and y from the corrected position are not
                // kept, because the datum route below writes x and y again.
                usedBLGrid = datumPar.pBFixGrid.FilePath != "" && datumPar.pLFixGrid.FilePath != "";
                if (!usedBLGrid)
                {
                    H = inputH;     //格网文件缺失时按基准转换，还原投影改变的高程
                }
            }

            if (datumPar.nVersion < 17)
            {
                // srcX and srcY take the source-ellipsoid projection of the untouched input B, L.
                // They are used only by the HeightFix call in processing mode 0 further down. h is
                // passed by ref here, so any change Btox makes to the height lands in h.
                Btox((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF,
                    datumPar.PPs, B, L, ref h, ref srcX, ref srcY, datumPar.PPs.North, datumPar.PPs.Eath);
            }
            else
            {
                Btox((Coord.ProjectionEnum)datumPar.nProj, datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, B, L,
                    ref h, ref srcX, ref srcY, datumPar.PPs.North, datumPar.PPs.Eath);
            }

            // Reached only when the latitude/longitude grid correction did not produce the final
            // position.
            if (!usedBLGrid)
            {
                int convertType = datumPar.eConvertMethod;

                // Method 3 projects on the source ellipsoid first and then applies XtoX with SPs
                // to the plane x, y and h. Hellip stays equal to the input height on this route.
                if (convertType == 3)
                {
                    if (datumPar.nVersion < 17)
                    {
                        Btox((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF,
                            datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                    }
                    else
                    {
                        Btox((Coord.ProjectionEnum)datumPar.nProj, datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, B, L,
                            ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                    }
                    h = H;
                    XtoX((Coord.ConvertEnum)convertType, datumPar.SPs, ref x, ref y, ref h);
                }
                else
                {
                    // projX and projY hold a separate source-ellipsoid projection of the input.
                    // Plane fit types 1 and 7 start from it when processingmode is not 1. projH
                    // starts from the input height.
                    double projH = inputHellip;
                    double projX = 0;
                    double projY = 0;

                    if (datumPar.nVersion < 17)
                    {
                        Btox((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF,
                            datumPar.PPs, B, L, ref projH, ref projX, ref projY, datumPar.PPs.North, datumPar.PPs.Eath);
                    }
                    else
                    {
                        Btox((Coord.ProjectionEnum)datumPar.nProj, datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, B, L,
                            ref projH, ref projX, ref projY, datumPar.PPs.North, datumPar.PPs.Eath);
                    }

                    // Methods 1, 2 and 5 go from B, L, H on the source ellipsoid to X, Y, Z, apply
                    // XtoX with SPs, and come back to B, L, H on the target ellipsoid before
                    // projecting.
                    if (convertType == 1 || convertType == 2 || convertType == 5)
                    {
                        if (datumPar.nVersion < 17)
                        {
                            BtoX(tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF,
                                B, L, H, ref spaceX, ref spaceY, ref spaceZ);
                        }
                        else
                        {
                            BtoX(datumPar.SEAxis, datumPar.SEOblate, B, L, H, ref spaceX, ref spaceY, ref spaceZ);
                        }

                        XtoX((Coord.ConvertEnum)convertType, datumPar.SPs, ref spaceX, ref spaceY, ref spaceZ);

                        if (datumPar.nVersion < 17)
                        {
                            // XtoB overwrites B, L and H, so HeightFix_JD and FourParHeightFix
                            // later in this method get the transformed latitude and longitude, not
                            // the input values.
                            XtoB(tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF,
                                spaceX, spaceY, spaceZ, ref B, ref L, ref H);
                        }
                        else
                        {
                            XtoB(datumPar.LEAxis, datumPar.LEOblate, spaceX, spaceY, spaceZ, ref B, ref L, ref H);
                        }

                        h = H;
                        Hellip = H;

                        if (datumPar.nVersion < 17)
                        {
                            Btox((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF,
                                datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                        }
                        else
                        {
                            Btox((Coord.ProjectionEnum)datumPar.nProj, datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, B, L,
                                ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                        }

                        // UserType 3 or higher sets h to zero after the transform. A later height
                        // fit can still subtract a correction from that zero.
                        if (datumPar.UserType >= 3)
                        {
                            h = 0;
                        }
                    }
                    else if (convertType == 4)
                    {
                        // CalPolyRegForward changes B, L and H in place, and the target-ellipsoid
                        // projection then uses those changed values.
                        Malaysian.CalPolyRegForward(ref B, ref L, ref H, datumPar.PolyRegression);
                        h = H;
                        Hellip = H;

                        if (datumPar.nVersion < 17)
                        {
                            Btox((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF,
                                datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                        }
                        else
                        {
                            Btox((Coord.ProjectionEnum)datumPar.nProj, datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, B, L,
                                ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                        }

                        if (datumPar.UserType >= 3)
                        {
                            h = 0;
                        }
                    }
                    else if (processingmode == 1)
                    {
                        // When no conversion method matches and processingmode is 1, a Bursa XtoX
                        // with all seven parameters set to zero is applied. The route goes from
                        // the source ellipsoid to the target ellipsoid.
                        QUADATIASevenPar sevenPar = new QUADATIASevenPar();
                        sevenPar.DX = 0;
                        sevenPar.DY = 0;
                        sevenPar.DZ = 0;
                        sevenPar.WX = 0;
                        sevenPar.WZ = 0;
                        sevenPar.WY = 0;
                        sevenPar.K = 0;

                        if (datumPar.IsEncrypted == 1)
                        {
                            sevenPar.Encrypt(datumPar.EncryptionPWD);
                        }

                        if (datumPar.nVersion < 17)
                        {
                            BtoX(tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF,
                                B, L, H, ref spaceX, ref spaceY, ref spaceZ);
                        }
                        else
                        {
                            BtoX(datumPar.SEAxis, datumPar.SEOblate, B, L, H, ref spaceX, ref spaceY, ref spaceZ);
                        }

                        XtoX(Coord.ConvertEnum.Bursa, sevenPar, ref spaceX, ref spaceY, ref spaceZ);

                        if (datumPar.nVersion < 17)
                        {
                            XtoB(tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF,
                                spaceX, spaceY, spaceZ, ref B, ref L, ref H);
                        }
                        else
                        {
                            XtoB(datumPar.LEAxis, datumPar.LEOblate, spaceX, spaceY, spaceZ, ref B, ref L, ref H);
                        }

                        h = H;
                        Hellip = H;

                        if (datumPar.nVersion < 17)
                        {
                            // Unlike the other routes, h rather than H is passed by ref here, so
                            // any height change made by Btox ends up in h.
                            Btox((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF,
                                datumPar.PPs, B, L, ref h, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                        }
                        else
                        {
                            Btox((Coord.ProjectionEnum)datumPar.nProj, datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, B, L,
                                ref h, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                        }

                        if (datumPar.UserType >= 3)
                        {
                            h = 0;
                        }
                    }
                    else
                    {
                        // With no matching method and processingmode not 1, the input is only
                        // projected on the source ellipsoid and no datum change is applied.
                        if (datumPar.nVersion < 17)
                        {
                            Btox((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF,
                                datumPar.PPs, B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                        }
                        else
                        {
                            Btox((Coord.ProjectionEnum)datumPar.nProj, datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, B, L,
                                ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                        }
                        h = H;
                        Hellip = H;
                    }

                    // 平面拟合
                    int planeFitType = datumPar.nPlaneMethod;
                    // Plane fit types 1 and 7 depend on processingmode. In mode 1 they adjust the
                    // transformed x, y. Otherwise they adjust projX, projY, and those values
                    // replace x and y, so the datum result is dropped.
                    if (planeFitType == 1)
                    {
                        if (processingmode == 1)
                        {
                            xtox(datumPar.FPs, ref x, ref y);
                        }
                        else
                        {
                            xtox(datumPar.FPs, ref projX, ref projY);
                            x = projX;
                            y = projY;
                        }
                    }
                    else if (planeFitType == 7)
                    {
                        if (processingmode == 1)
                        {
                            xtox_JD(datumPar.FPs, ref x, ref y);
                        }
                        else
                        {
                            xtox_JD(datumPar.FPs, ref projX, ref projY);
                            x = projX;
                            y = projY;
                        }
                    }
                    else if (planeFitType == 5)
                    {
                        // Types 5, 2 and 4 always adjust the x, y already produced, whatever
                        // processingmode is.
                        Malaysian.CalPolyFitForward(ref x, ref y, datumPar.PolyFit);
                    }
                    else if (planeFitType == 2)
                    {
                        TGO_xtox(datumPar.TFPs, ref x, ref y);
                    }
                    else if (planeFitType == 4)
                    {
                        Free_xtox(datumPar.FFPs, ref x, ref y);
                    }
                    else if (planeFitType == 3
                        && datumPar.XYGridFile != null
                        && File.Exists(datumPar.pXYGrid.FilePath))
                    {
                        double dX = 0;
                        double dY = 0;
                        InitGrid(datumPar.pXYGrid, datumPar.nGridType);
                        // GridFixXY writes dY before dX in its argument order. A return of -1
                        // leaves x and y unchanged. The path is not searched here, so
                        // pXYGrid.FilePath must already be set for the File.Exists test to pass.
                        if (Grid.GridFixXY(datumPar.pXYGrid, x, y, ref dY, ref dX) != -1)
                        {
                            x = x + dX;
                            y = y + dY;
                        }
                    }

                    // 高程拟合
                    int heightFitType = datumPar.nHeightMethod;
                    // Height fit type 1 runs only when nHFixMode is not 0. Mode 5 uses
                    // HeightFix_JD with latitude and longitude, and the other modes use HeightFix
                    // with plane coordinates.
                    if (heightFitType == 1 && datumPar.nHFixMode != 0)
                    {
                        if (processingmode == 0)
                        {
                            // In processing mode 0 the height fit restarts from the caller's
                            // height, so whatever the datum route put in h is discarded. For
                            // example, with an input H of 50 and a correction of 2.3, h becomes
                            // 47.7.
                            h = inputH;
                            if (datumPar.nHFixMode == 5)
                            {
                                h = h - HeightFix_JD((Coord.HFixEnum)datumPar.nHFixMode, datumPar.HPs_JD, B, L);
                            }
                            else
                            {
                                // srcX and srcY are the source projection of the input, not the
                                // transformed x, y used in the other processing mode.
                                h = h - HeightFix((Coord.HFixEnum)datumPar.nHFixMode, datumPar.HPs, srcX, srcY);
                            }
                        }
                        else
                        {
                            if (datumPar.nHFixMode == 5)
                            {
                                h = h - HeightFix_JD((Coord.HFixEnum)datumPar.nHFixMode, datumPar.HPs_JD, B, L);
                            }
                            else
                            {
                                // Outside mode 0 the correction is subtracted from the h left by
                                // the datum route, looked up at the final x, y.
                                h = h - HeightFix((Coord.HFixEnum)datumPar.nHFixMode, datumPar.HPs, x, y);
                            }
                        }
                    }
                    else if (heightFitType == 2)
                    {
                        // Type 2 is looked up at the final plane x, y, while type 4 below uses B,
                        // L, which some routes have already transformed.
                        h = h - TGOHeightFix(datumPar.THPs, x, y);
                    }
                    else if (heightFitType == 4)
                    {
                        h = h - FourParHeightFix(datumPar.FHPs, B, L);
                    }
                }
            }

            // 第二平面格网改正
            if (datumPar.IsEnable2ndXYGrid != 0
                && datumPar.XYGridFile2 != ""
                && File.Exists(datumPar.pXYGrid2.FilePath))
            {
                double dX_grid = 0, dY_grid = 0;
                InitGrid(datumPar.pXYGrid2, datumPar.nGridType);
                // This second grid also runs when the latitude/longitude grid route was used, and
                // it is the last change made to x and y. As with the first XY grid, -1 means no
                // correction.
                if (Grid.GridFixXY(datumPar.pXYGrid2, x, y, ref dY_grid, ref dX_grid) != -1)
                {
                    x = x + dX_grid;
                    y = y + dY_grid;
                }
            }

            // 高程格网改正
            if (datumPar.nHeightMethod == 3 && datumPar.UserType <= 1)
            {
                // Height method 3 is handled only here and only when UserType is 0 or 1 (or
                // below). It needs a file name longer than three characters.
                string hGridFile = datumPar.HGridFile;
                if (hGridFile != "" && hGridFile.Length > 3)
                {
                    string currentDir = Application.StartupPath;
                    // The last three characters, upper-cased, pick the grid type passed to
                    // InitGrid; "name.abc" gives "ABC". If none of the four strings match,
                    // InitGrid is not called for this grid.
                    string extension = hGridFile.Substring(hGridFile.Length - 3, 3).ToUpper();

                    if (extension == GetString(166))
                    {
                        InitGrid(datumPar.pHFixGrid, 1);
                    }
                    else if (extension == GetString(176))
                    {
                        InitGrid(datumPar.pHFixGrid, 2);
                    }
                    else if (extension == GetString(186))
                    {
                        InitGrid(datumPar.pHFixGrid, 3);
                    }
                    else if (extension == GetString(196))
                    {
                        InitGrid(datumPar.pHFixGrid, 4);
                    }

                    // The path is resolved in the same two folders and the same order as the
                    // latitude/longitude grids, and FilePath stays "" when neither has the file.
                    datumPar.pHFixGrid.FilePath = "";
                    if (File.Exists(currentDir + GetString(128) + hGridFile))
                    {
                        datumPar.pHFixGrid.FilePath = currentDir + GetString(128) + hGridFile;
                    }
                    else if (File.Exists(currentDir + GetString(150) + hGridFile))
                    {
                        datumPar.pHFixGrid.FilePath = currentDir + GetString(150) + hGridFile;
                    }

                    hGridValue = GetGridValue(datumPar.pHFixGrid, gridB, gridL);
                    // h is set from the caller's height at the input position, replacing any
                    // earlier height fit. An input H of 120.0 and a grid value of 30.5 give 89.5.
                    h = inputH - hGridValue;
                }
            }
        }
    }
}
