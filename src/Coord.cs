/*
 * Converts a geodetic latitude, longitude and height into plane coordinates and a height through a
 * fixed chain of stages chosen by the fields of datumPar. A license check runs first and can end
 * the call with -9999 in all three outputs. After that, either a latitude/longitude grid
 * correction projects the point straight onto the target ellipsoid, or a datum shift, a plane
 * transform and a height fit run in turn. Optional second plane and 3D grids and a height grid
 * follow, and AddReelNumber finishes y. Enabled grid stages reinitialise the grid objects held in
 * datumPar and rewrite their FilePath fields, so the call changes datumPar.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace QUADATIA.CoordLib
{
    /// <summary>
    /// 坐标转换类
    /// </summary>
    public partial class Coord
    {
        /// <summary>
        /// 大地平面坐标转换
        /// </summary>
        /// <param name="datumPar"></param>
        /// <param name="tempPar"></param>
        /// <param name="B"></param>
        /// <param name="L"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void BLHtoxyh(
            QUADATIADatumPar datumPar,
            QUADATIATempPar tempPar,
            double B, double L, double H,
            ref double x, ref double y, ref double h)
        {
            // Becomes true only when both the B and the L grid files were found. In that case the
            // grid-projected x and y stand, and the whole datum-shift, plane-transform and
            // height-fit block is skipped.
            bool isGridProjected = false;   //是否已经过经纬度格网改正并投影

            /*******************************
             * 加密参数检查：限定设备及有效期
             * ******************************/
            IsEncrypted = datumPar.IsEncrypted;
            // IsEncrypted is used unqualified inside a static method, so it is static class state
            // and keeps the flag of the last datumPar passed in. Only the value 1 triggers the
            // device and expiry checks.
            if (IsEncrypted == 1)
            {
                if (datumPar.IsLimitDevice)
                {
                    // The allowed list is split on commas, and each entry is compared to
                    // ReceiverID exactly, with no trimming or case folding.
                    string[] deviceIds = datumPar.LimitedDeviceID.Split(new char[] { ',' });
                    bool isDeviceFound = false;
                    for (int i = 0; i < deviceIds.Length; i++)
                    {
                        if (deviceIds[i] == ReceiverID)
                        {
                            isDeviceFound = true;
                            break;
                        }
                    }

                    if (!isDeviceFound)
                    {
                        // The value -9999 in all three outputs marks a refused conversion. No
                        // exception is raised, so callers have to test for it.
                        x = -9999d;
                        y = -9999d;
                        h = -9999d;
                        return;
                    }
                }

                // new DateTime throws if the stored year, month or day is out of range. Because
                // the test is <=, the check already fails on the expiry day itself.
                DateTime expireDate = new DateTime(datumPar.expirDateYear, datumPar.expirDateMonth, datumPar.expirDateDay);
                DateTime today = new DateTime(Now_Year, Now_Month, Now_Day);
                if (expireDate <= today)
                {
                    // IsMsgBoxShowed is shared state, so the message appears only until the flag
                    // is set. Every later call still returns -9999.
                    if (!IsMsgBoxShowed)
                    {
                        MessageBox.Show("License file expired, please contact the supplier! ");
                        IsMsgBoxShowed = true;
                    }

                    x = -9999d;
                    y = -9999d;
                    h = -9999d;
                    return;
                }
            }

            double geoX = 0, geoY = 0, geoZ = 0;   //地心坐标
            double inputH = H;
            double hGridValue = 0;
            // h starts as the input height, so the source-ellipsoid projection below has a value
            // to pass by reference.
            h = H;
            double srcPlaneX = 0, srcPlaneY = 0;   //源椭球投影坐标
            double inputB = B;
            double inputL = L;
            double correctedB = 0;
            double correctedL = 0;

            //源椭球和目标椭球参数
            double srcAxis, srcOblate, dstAxis, dstOblate;
            // Below version 17 the ellipsoids are looked up by index in the table in tempPar. From
            // version 17 on, datumPar carries the semi-major axis and flattening directly.
            if (datumPar.nVersion < 17)
            {
                srcAxis = tempPar.pEllipser[datumPar.nSourceEllipse].dA;
                srcOblate = tempPar.pEllipser[datumPar.nSourceEllipse].dF;
                dstAxis = tempPar.pEllipser[datumPar.nTargetEllipse].dA;
                dstOblate = tempPar.pEllipser[datumPar.nTargetEllipse].dF;
            }
            else
            {
                srcAxis = datumPar.SEAxis;
                srcOblate = datumPar.SEOblate;
                dstAxis = datumPar.LEAxis;
                dstOblate = datumPar.LEOblate;
            }

            ProjectionEnum proj = (ProjectionEnum)datumPar.nProj;

            /*******************************
             * 经纬度格网改正
             * ******************************/
            if (datumPar.IsEnableBGrid != 0 && datumPar.IsEnableLGrid != 0 &&
                datumPar.BGridFile != "" && datumPar.LGridFile != "")
            {
                string gridPath = Application.StartupPath;

                InitGrid(datumPar.pBFixGrid, 4);
                // FilePath is cleared first. If the file is in neither candidate folder, it stays
                // empty, and the later isGridProjected test treats that as failure.
                datumPar.pBFixGrid.FilePath = "";
                if (File.Exists(gridPath + GetString(128) + datumPar.BGridFile))
                {
                    datumPar.pBFixGrid.FilePath = gridPath + GetString(128) + datumPar.BGridFile;
                }
                else if (File.Exists(gridPath + GetString(150) + datumPar.BGridFile))
                {
                    datumPar.pBFixGrid.FilePath = gridPath + GetString(150) + datumPar.BGridFile;
                }

                // The grid value is turned into radians: divide by 10000 and by 3600, then by 180,
                // and multiply by pi. For example, 36000 gives 3.6 seconds, which is 0.001 degree,
                // about 1.745e-5 rad. B and L are therefore in radians, and the correction is
                // subtracted from them.
                double dB = GetGridValue(datumPar.pBFixGrid, inputB, inputL);
                dB = dB / 10000d / 3600d / 180d * Math.PI;
                correctedB = inputB - dB;

                InitGrid(datumPar.pLFixGrid, 4);
                datumPar.pLFixGrid.FilePath = "";
                if (File.Exists(gridPath + GetString(128) + datumPar.LGridFile))
                {
                    datumPar.pLFixGrid.FilePath = gridPath + GetString(128) + datumPar.LGridFile;
                }
                else if (File.Exists(gridPath + GetString(150) + datumPar.LGridFile))
                {
                    datumPar.pLFixGrid.FilePath = gridPath + GetString(150) + datumPar.LGridFile;
                }

                // The L correction is also looked up at the original inputB and inputL, not at
                // correctedB, so both corrections read the same grid point.
                double dL = GetGridValue(datumPar.pLFixGrid, inputB, inputL);
                dL = dL / 10000d / 3600d / 180d * Math.PI;
                correctedL = inputL - dL;

                // Projects the corrected position directly onto the target ellipsoid. H is passed
                // by reference and may be changed, which is why it is restored below when a file
                // is missing.
                Btox(proj, dstAxis, dstOblate, datumPar.PPs,
                               correctedB, correctedL, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);

                isGridProjected = datumPar.pBFixGrid.FilePath != "" && datumPar.pLFixGrid.FilePath != "";
                if (!isGridProjected)
                {
                    H = inputH;     //格网文件缺失时按基准转换，还原投影改变的高程
                }
            }

            //源椭球上的投影坐标
            Btox(proj, srcAxis, srcOblate, datumPar.PPs,
                           B, L, ref h, ref srcPlaneX, ref srcPlaneY, datumPar.PPs.North, datumPar.PPs.Eath);

            if (!isGridProjected)
            {
                // Method 3 is a plane-only transform: the source projection goes through XtoX
                // instead of a geocentric shift. The plane-transform and height-fit stages below
                // do not run for it.
                if (datumPar.eConvertMethod == 3)
                {
                    /*******************
                     * 先投影，再进行平面转换
                     * *******************/
                    Btox(proj, srcAxis, srcOblate, datumPar.PPs,
                                   B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                    h = H;
                    XtoX((ConvertEnum)datumPar.eConvertMethod, datumPar.SPs, ref x, ref y, ref h);
                }
                else
                {
                    // tempH is a copy, so this projection leaves H untouched for the datum shift.
                    // tempX and tempY keep the source-ellipsoid plane coordinates, which several
                    // plane methods below use instead of x and y.
                    double tempH = inputH;
                    double tempX = 0;
                    double tempY = 0;
                    Btox(proj, srcAxis, srcOblate, datumPar.PPs,
                                   B, L, ref tempH, ref tempX, ref tempY, datumPar.PPs.North, datumPar.PPs.Eath);

                    /*******************
                     * 椭球转换
                     * *******************/
                    int convertMethod = datumPar.eConvertMethod;
                    // Methods 1, 2 and 5 convert geodetic to geocentric on the source ellipsoid,
                    // shift with XtoX, and convert back to geodetic on the target ellipsoid. This
                    // overwrites B, L and H, and the later height fits read those converted
                    // values.
                    if (convertMethod == 1 || convertMethod == 2 || convertMethod == 5)
                    {
                        BtoX(srcAxis, srcOblate, B, L, H, ref geoX, ref geoY, ref geoZ);
                        XtoX((ConvertEnum)convertMethod, datumPar.SPs, ref geoX, ref geoY, ref geoZ);
                        XtoB(dstAxis, dstOblate, geoX, geoY, geoZ, ref B, ref L, ref H);
                        h = H;
                        Btox(proj, dstAxis, dstOblate, datumPar.PPs,
                                       B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                        // UserType 3 or higher gets a height of zero instead of the converted one.
                        if (datumPar.UserType >= 3)
                        {
                            h = 0d;
                        }
                    }
                    else if (convertMethod == 4)
                    {
                        //多项式迭代计算
                        Malaysian.CalPolyRegForward(ref B, ref L, ref H, datumPar.PolyRegression);
                        h = H;
                        Btox(proj, dstAxis, dstOblate, datumPar.PPs,
                                       B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                        if (datumPar.UserType >= 3)
                        {
                            h = 0d;
                        }
                    }
                    else if (processingmode == 1)
                    {
                        // With processingmode 1, a seven-parameter set of all zeros is used, so
                        // the Bursa step only moves the point from the source to the target
                        // ellipsoid, with no shift, rotation or scale.
                        QUADATIASevenPar sevenPar = new QUADATIASevenPar();
                        sevenPar.DX = 0d;
                        sevenPar.DY = 0d;
                        sevenPar.DZ = 0d;
                        sevenPar.WX = 0d;
                        sevenPar.WZ = 0d;
                        sevenPar.WY = 0d;
                        sevenPar.K = 0d;
                        // Encrypt multiplies each double field by the factor, so these zeros stay
                        // zero.
                        if (datumPar.IsEncrypted == 1)
                        {
                            sevenPar.Encrypt(datumPar.EncryptionPWD);
                        }

                        BtoX(srcAxis, srcOblate, B, L, H, ref geoX, ref geoY, ref geoZ);
                        XtoX(ConvertEnum.Bursa, sevenPar, ref geoX, ref geoY, ref geoZ);
                        XtoB(dstAxis, dstOblate, geoX, geoY, geoZ, ref B, ref L, ref H);
                        h = H;
                        // Unlike the other branches, this projection passes h, not H, by
                        // reference.
                        Btox(proj, dstAxis, dstOblate, datumPar.PPs,
                                       B, L, ref h, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                        if (datumPar.UserType >= 3)
                        {
                            h = 0d;
                        }
                    }
                    else
                    {
                        //无转换，直接投影
                        Btox(proj, srcAxis, srcOblate, datumPar.PPs,
                                       B, L, ref H, ref x, ref y, datumPar.PPs.North, datumPar.PPs.Eath);
                        h = H;
                    }

                    /*******************
                     * 平面转换
                     * *******************/
                    switch (datumPar.nPlaneMethod)
                    {
                        case 1://四参数
                            // With processingmode 1, the four-parameter transform works on the
                            // datum-shifted x and y. Otherwise it works on the source projection
                            // tempX, tempY and replaces x and y with the result, so the
                            // datum-shift plane result is dropped.
                            if (processingmode == 1)
                            {
                                xtox(datumPar.FPs, ref x, ref y);
                            }
                            else
                            {
                                xtox(datumPar.FPs, ref tempX, ref tempY);
                                x = tempX;
                                y = tempY;
                            }
                            break;

                        case 2://TGO平面转换
                            TGO_xtox(datumPar.TFPs, ref x, ref y);
                            break;

                        case 3://平面格网改正
                            // Runs only if a grid name is set and pXYGrid.FilePath exists.
                            // GridFixXY takes dy before dx in its arguments, and a return of -1
                            // leaves x and y unchanged.
                            if (datumPar.XYGridFile != null && File.Exists(datumPar.pXYGrid.FilePath))
                            {
                                double gridDx = 0;
                                double gridDy = 0;
                                InitGrid(datumPar.pXYGrid, datumPar.nGridType);
                                if (Grid.GridFixXY(datumPar.pXYGrid, x, y, ref gridDy, ref gridDx) != -1)
                                {
                                    x = x + gridDx;
                                    y = y + gridDy;
                                }
                            }
                            break;

                        case 4://自由平面转换
                            // Works on the source projection tempX and tempY whatever
                            // processingmode is.
                            Free_xtox(datumPar.FFPs, ref tempX, ref tempY);
                            x = tempX;
                            y = tempY;
                            break;

                        case 5://多项式拟合计算
                            Malaysian.CalPolyFitForward(ref x, ref y, datumPar.PolyFit);
                            break;

                        case 6://一步法转换
                            // Chooses between x, y and the source projection in the same way as
                            // the four-parameter case.
                            if (processingmode == 1)
                            {
                                xtox_LGOOneStep(datumPar.KPs, ref x, ref y);
                            }
                            else
                            {
                                xtox_LGOOneStep(datumPar.KPs, ref tempX, ref tempY);
                                x = tempX;
                                y = tempY;
                            }
                            break;

                        case 7://四参数_JD
                            // Chooses between x, y and the source projection in the same way as
                            // the four-parameter case.
                            if (processingmode == 1)
                            {
                                xtox_JD(datumPar.FPs, ref x, ref y);
                            }
                            else
                            {
                                xtox_JD(datumPar.FPs, ref tempX, ref tempY);
                                x = tempX;
                                y = tempY;
                            }
                            break;

                        // Any other nPlaneMethod, including 0, leaves x and y as the datum step
                        // produced them.
                        default:
                            break;
                    }

                    /*******************
                     * 高程拟合
                     * *******************/
                    int heightMethod = datumPar.nHeightMethod;
                    // Method 1 needs a nonzero nHFixMode. Mode 5 fits by B and L, which hold
                    // converted values after a datum shift; the other modes fit by plane
                    // coordinates.
                    if (heightMethod == 1 && datumPar.nHFixMode != 0)
                    {
                        // A nonzero processingmode subtracts the fit from the converted h at the
                        // converted x and y. Zero restarts from the input height and fits at the
                        // source-ellipsoid projection srcPlaneX, srcPlaneY.
                        if (processingmode != 0)
                        {
                            if (datumPar.nHFixMode == 5)
                            {
                                h = h - HeightFix_JD((HFixEnum)datumPar.nHFixMode, datumPar.HPs_JD, B, L);
                            }
                            else
                            {
                                h = h - HeightFix((HFixEnum)datumPar.nHFixMode, datumPar.HPs, x, y);
                            }
                        }
                        else
                        {
                            h = inputH;
                            if (datumPar.nHFixMode == 5)
                            {
                                h = h - HeightFix_JD((HFixEnum)datumPar.nHFixMode, datumPar.HPs_JD, B, L);
                            }
                            else
                            {
                                h = h - HeightFix((HFixEnum)datumPar.nHFixMode, datumPar.HPs, srcPlaneX, srcPlaneY);
                            }
                        }
                    }
                    else if (heightMethod == 2)
                    {
                        h = h - TGOHeightFix(datumPar.THPs, x, y);
                    }
                    else if (heightMethod == 4)
                    {
                        // Method 4 fits by B and L. Method 3 is handled by the height grid stage
                        // at the end.
                        h = h - FourParHeightFix(datumPar.FHPs, B, L);
                    }
                }
            }

            /*******************
             * 第二平面格网改正
             * *******************/
            if (datumPar.IsEnable2ndXYGrid != 0 && datumPar.XYGridFile2 != "" &&
                File.Exists(datumPar.pXYGrid2.FilePath))
            {
                // This second plane grid runs on every path that passed the license check,
                // including the grid-projected path and plane-only method 3.
                double gridDx = 0;
                double gridDy = 0;
                InitGrid(datumPar.pXYGrid2, datumPar.nGridType);
                if (Grid.GridFixXY(datumPar.pXYGrid2, x, y, ref gridDy, ref gridDx) != -1)
                {
                    x = x + gridDx;
                    y = y + gridDy;
                }
            }

            /*******************
             * 第二三维格网改正
             * *******************/
            if (datumPar.IsEnable2ndXYZGrid != 0 && datumPar.XYZGridFile2 != "" &&
                File.Exists(datumPar.pXYZGrid2.FilePath) &&
                (datumPar.eConvertMethod == 1 || datumPar.eConvertMethod == 2 || datumPar.eConvertMethod == 5))
            {
                // The 3D grid applies only with the geocentric methods 1, 2 and 5. Its dx and dy
                // are added, while its dz is subtracted from h.
                double gridDx = 0;
                double gridDy = 0;
                double gridDz = 0;
                InitGrid(datumPar.pXYZGrid2, datumPar.nGridType);
                if (Grid.GridFixXYZ(datumPar.pXYZGrid2, x, y, ref gridDy, ref gridDx, ref gridDz) != -1)
                {
                    x = x + gridDx;
                    y = y + gridDy;
                    h = h - gridDz;
                }
            }

            /*******************
             * 高程格网改正
             * *******************/
            if (datumPar.nHeightMethod == 3 && datumPar.UserType <= 1 &&
                datumPar.HGridFile != "" && datumPar.HGridFile.Length > 3)
            {
                // Needs nHeightMethod 3, UserType at most 1, and a name longer than three
                // characters, so that a three-letter extension can be cut off.
                string heightGridPath = Application.StartupPath;
                // The upper-cased last three characters choose grid type 1 to 4. An extension that
                // matches none of them leaves pHFixGrid without an InitGrid call here.
                string extension = datumPar.HGridFile.Substring(datumPar.HGridFile.Length - 3, 3).ToUpper();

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

                datumPar.pHFixGrid.FilePath = "";
                if (File.Exists(heightGridPath + GetString(128) + datumPar.HGridFile))
                {
                    datumPar.pHFixGrid.FilePath = heightGridPath + GetString(128) + datumPar.HGridFile;
                }
                else if (File.Exists(heightGridPath + GetString(150) + datumPar.HGridFile))
                {
                    datumPar.pHFixGrid.FilePath = heightGridPath + GetString(150) + datumPar.HGridFile;
                }

                // If neither folder holds the file, FilePath stays empty, File.Exists returns
                // false, and h keeps its earlier value.
                if (File.Exists(datumPar.pHFixGrid.FilePath))
                {
                    hGridValue = GetGridValue(datumPar.pHFixGrid, inputB, inputL);
                    // Replaces h with the input height minus the grid value at the original
                    // inputB, inputL, discarding any datum-shifted or fitted height. For example,
                    // 50.0 with a grid value of 12.3 gives 37.7.
                    h = inputH - hGridValue;
                }
            }

            //添加带号
            AddReelNumber(proj, datumPar.PPs, ref y);
        }
    }
}
