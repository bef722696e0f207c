/*
 * Converts plane coordinates x, y and height h back to latitude B, longitude L and height H, with
 * every choice read from datumPar. Optional second XYZ and XY correction grids first shift the
 * plane coordinates. If B and L correction grids are configured and both files are found, the
 * result is a projection on the target ellipsoid plus the grid offsets. Otherwise a plane
 * transform chosen by nPlaneMethod and a height step chosen by nHeightMethod run, and
 * eConvertMethod then decides how B, L and H are computed. A height grid can replace H at the end;
 * ellipsoid constants come from tempPar.pEllipser when nVersion is below 17 and from datumPar
 * fields otherwise.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace QUADATIA.CoordLib
{
	public partial class Coord
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void xyhtoBLH(QUADATIADatumPar datumPar, QUADATIATempPar tempPar, double x, double y, double h, ref double B, ref double L, ref double H)
		{
			// Only the B/L grid branch sets this, and only when both grid files were found; when
			// true, the plane transform, height fit and datum conversion below are all skipped.
			bool fixGridApplied = false;
			IsEncrypted = datumPar.IsEncrypted;
			// y is passed by reference and may change here, so planeY below holds the value after
			// this call.
			DeleteReelNumber((Coord.ProjectionEnum)datumPar.nProj, datumPar.PPs, ref y);
			// planeX and planeY keep the coordinates from before any grid or plane transform; the
			// height fit in processingmode and TGOHeightFix read them instead of the shifted x, y.
			double planeX = x;
			double planeY = y;
			double geoX = 0d;
			double geoY = 0d;
			double geoZ = 0d;
			// -1 means no fitted height was stored; the check after the datum conversion compares
			// against this value.
			double savedH = -1d;
			// Paths that never assign H return the input height.
			H = h;

			if (datumPar.IsEnable2ndXYZGrid != 0 && datumPar.XYZGridFile2 != "" && File.Exists(datumPar.pXYZGrid2.FilePath))
			{
				double dx = 0d;
				double dy = 0d;
				double dh = 0d;
				B = 0d;
				L = 0d;
				H = 0d;
				double gridX = x;
				double gridY = y;
				InitGrid(datumPar.pXYZGrid2, datumPar.nGridType);
				// Two-pass lookup: the shift read at (x, y) gives an estimate of the uncorrected
				// point, and the shift read at that estimate is the one applied. For example, if
				// the first pass returns dx = 0.3, the second lookup is made at x - 0.3. If the
				// first lookup returns -1, the second one reads at the original point. Only the
				// second pass changes h.
				if (Grid.GridFixXYZ(datumPar.pXYZGrid2, x, y, ref dy, ref dx, ref dh) != -1)
				{
					gridX -= dx;
					gridY -= dy;
				}
				if (Grid.GridFixXYZ(datumPar.pXYZGrid2, gridX, gridY, ref dy, ref dx, ref dh) != -1)
				{
					x -= dx;
					y -= dy;
					h += dh;
				}
			}

			// Uses the same two-pass scheme without height, and sees x, y after any shift from the
			// XYZ grid above.
			if (datumPar.IsEnable2ndXYGrid != 0 && datumPar.XYGridFile2 != "" && File.Exists(datumPar.pXYGrid2.FilePath))
			{
				double gridX = x;
				double gridY = y;
				double dx = 0d;
				double dy = 0d;
				InitGrid(datumPar.pXYGrid2, datumPar.nGridType);
				if (Grid.GridFixXY(datumPar.pXYGrid2, x, y, ref dy, ref dx) != -1)
				{
					gridX -= dx;
					gridY -= dy;
				}
				if (Grid.GridFixXY(datumPar.pXYGrid2, gridX, gridY, ref dy, ref dx) != -1)
				{
					x -= dx;
					y -= dy;
				}
			}

			// Both grid names must be set, but file existence is only checked below; a missing
			// file leaves its FilePath empty.
			if (datumPar.IsEnableBGrid != 0 && datumPar.IsEnableLGrid != 0 && datumPar.BGridFile != "" && datumPar.LGridFile != "")
			{
				if (datumPar.nVersion < 17)
				{
					xtoB((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
				}
				else
				{
					xtoB((Coord.ProjectionEnum)datumPar.nProj, datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
				}
				string dataPath = Application.StartupPath;

				// FilePath is cleared first, so a file found in neither folder leaves it empty
				// rather than keeping an earlier path.
				InitGrid(datumPar.pBFixGrid, 4);
				datumPar.pBFixGrid.FilePath = "";
				if (File.Exists(dataPath + GetString(128) + datumPar.BGridFile))
				{
					datumPar.pBFixGrid.FilePath = dataPath + GetString(128) + datumPar.BGridFile;
				}
				else if (File.Exists(dataPath + GetString(150) + datumPar.BGridFile))
				{
					datumPar.pBFixGrid.FilePath = dataPath + GetString(150) + datumPar.BGridFile;
				}
				double dB = GetGridValue(datumPar.pBFixGrid, B, L);
				// Divides by 10000 and 3600, then converts degrees to radians: a grid value of
				// 36000 gives 3.6 arcseconds, which is 0.001 degrees or about 1.745e-5 radians.
				dB = dB / 10000d / 3600d / 180d * Math.PI;
				B += dB;

				InitGrid(datumPar.pLFixGrid, 4);
				datumPar.pLFixGrid.FilePath = "";
				if (File.Exists(dataPath + GetString(128) + datumPar.LGridFile))
				{
					datumPar.pLFixGrid.FilePath = dataPath + GetString(128) + datumPar.LGridFile;
				}
				else if (File.Exists(dataPath + GetString(150) + datumPar.LGridFile))
				{
					datumPar.pLFixGrid.FilePath = dataPath + GetString(150) + datumPar.LGridFile;
				}
				// This lookup uses B after its correction has already been added.
				double dL = GetGridValue(datumPar.pLFixGrid, B, L);
				dL = dL / 10000d / 3600d / 180d * Math.PI;
				L += dL;
				// If either file was missing, the offsets already added stay in B and L, but every
				// branch below calls xtoB again and overwrites them.
				fixGridApplied = datumPar.pBFixGrid.FilePath != "" && datumPar.pLFixGrid.FilePath != "";
			}

			if (!fixGridApplied)
			{
				// Method 3 applies X2XBursa to the plane coordinates and projects on the source
				// ellipsoid; nPlaneMethod and nHeightMethod are not used on this path.
				if (datumPar.eConvertMethod == 3)
				{
					X2XBursa(datumPar.SPs, ref x, ref y, ref h);
					if (datumPar.nVersion < 17)
					{
						xtoB((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
					}
					else
					{
						xtoB((Coord.ProjectionEnum)datumPar.nProj, datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
					}
					// For projection types other than 0, 1 and 2, H is the h returned by X2XBursa
					// rather than the height from xtoB.
					if (datumPar.nProj != 0 && datumPar.nProj != 1 && datumPar.nProj != 2)
					{
						H = h;
					}
				}
				else
				{
					// Values not listed here leave x and y unchanged. Case 3 does a single grid
					// lookup, unlike the two-pass correction above.
					switch (datumPar.nPlaneMethod)
					{
					case 1:
						xtox_false(datumPar.FPs, ref x, ref y);
						break;
					case 7:
						xtox_JD_false(datumPar.FPs, ref x, ref y);
						break;
					case 5:
						Malaysian.CalPolyFitBackward(ref x, ref y, datumPar.PolyFit);
						break;
					case 2:
						TGO_xtox_false(datumPar.TFPs, ref x, ref y);
						break;
					case 4:
						Free_xtox_false(datumPar.FFPs, ref x, ref y);
						break;
					case 6:
						xtox_LGOOneStep_false(datumPar.KPs, ref x, ref y);
						break;
					case 3:
						if (datumPar.XYGridFile != null && File.Exists(datumPar.pXYGrid.FilePath))
						{
							double dx = 0d;
							double dy = 0d;
							InitGrid(datumPar.pXYGrid, datumPar.nGridType);
							if (Grid.GridFixXY(datumPar.pXYGrid, x, y, ref dy, ref dx) != -1)
							{
								x -= dx;
								y -= dy;
							}
						}
						break;
					}

					// Picks the coordinates for the height fit. With processingmode set, these are
					// the untransformed plane coordinates. Otherwise, with a conversion method
					// set, the current B and L are projected on the source ellipsoid. If
					// eConvertMethod is 0, the current x, y are used.
					if (datumPar.nHeightMethod == 1 && datumPar.nHFixMode != 0)
					{
						double fitX = x;
						double fitY = y;
						if (processingmode != 0)
						{
							fitX = planeX;
							fitY = planeY;
						}
						else if (datumPar.eConvertMethod != 0)
						{
							fitX = 0d;
							fitY = 0d;
							if (datumPar.nVersion < 17)
							{
								Btox((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF, datumPar.PPs, B, L, ref H, ref fitX, ref fitY, datumPar.PPs.North, datumPar.PPs.Eath);
							}
							else
							{
								Btox((Coord.ProjectionEnum)datumPar.nProj, datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, B, L, ref H, ref fitX, ref fitY, datumPar.PPs.North, datumPar.PPs.Eath);
							}
							// B and L hold their values from entry, or zero after the XYZ grid
							// branch; when both are zero the Btox result is discarded.
							if (B == 0d && L == 0d)
							{
								fitX = x;
								fitY = y;
							}
						}

						// Mode 5 projects into local fitB, fitL and fitH, so B and L are not
						// changed before the datum conversion.
						if (datumPar.nHFixMode == 5)
						{
							double fitB = 0d;
							double fitL = 0d;
							double fitH = 0d;
							if (datumPar.nVersion < 17)
							{
								xtoB((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF, datumPar.PPs, x, y, h, ref fitB, ref fitL, ref fitH, datumPar.PPs.North, datumPar.PPs.Eath);
							}
							else
							{
								xtoB((Coord.ProjectionEnum)datumPar.nProj, datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, x, y, h, ref fitB, ref fitL, ref fitH, datumPar.PPs.North, datumPar.PPs.Eath);
							}
							H = h + HeightFix_JD((Coord.HFixEnum)datumPar.nHFixMode, datumPar.HPs_JD, fitB, fitL);
						}
						else
						{
							// B, L and H are recomputed here, but the next statement overwrites H
							// with the fitted height.
							if (processingmode != 0)
							{
								if (datumPar.nVersion < 17)
								{
									xtoB((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
								}
								else
								{
									xtoB((Coord.ProjectionEnum)datumPar.nProj, datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
								}
							}
							H = h + HeightFix((Coord.HFixEnum)datumPar.nHFixMode, datumPar.HPs, fitX, fitY);
						}
						// In processingmode the fitted height replaces h, so later projections use
						// it; savedH keeps it for the restore after XtoB.
						if (processingmode != 0)
						{
							h = H;
						}
						savedH = H;
					}
					else if (datumPar.nHeightMethod == 2)
					{
						// Uses the coordinates from before any grid or plane transform, not the
						// current x, y.
						h += TGOHeightFix(datumPar.THPs, planeX, planeY);
						H = h;
					}

					if (datumPar.nHeightMethod == 4)
					{
						if (datumPar.nVersion < 17)
						{
							xtoB((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
						}
						else
						{
							xtoB((Coord.ProjectionEnum)datumPar.nProj, datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
						}
						h += FourParHeightFix(datumPar.FHPs, B, L);
						H = h;
					}

					var transformType = datumPar.eConvertMethod;
					// Types 1, 2 and 5 project on the target ellipsoid and convert to geocentric
					// XYZ using h. They then apply the inverse transform and return to geodetic
					// coordinates on the source ellipsoid.
					if (transformType == 1 || transformType == 2 || transformType == 5)
					{
						if (datumPar.nVersion < 17)
						{
							xtoB((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
							BtoX(tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF, B, L, h, ref geoX, ref geoY, ref geoZ);
						}
						else
						{
							xtoB((Coord.ProjectionEnum)datumPar.nProj, datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
							BtoX(datumPar.LEAxis, datumPar.LEOblate, B, L, h, ref geoX, ref geoY, ref geoZ);
						}
						if (transformType == 5)
						{
							XtoX_MolodenskiBadekas_Reverse(datumPar.SPs, ref geoX, ref geoY, ref geoZ);
						}
						else if (helmertformula != 0)
						{
							X2XBursa_Inverse(datumPar.SPs, ref geoX, ref geoY, ref geoZ);
						}
						else
						{
							XtoX_Bursa_Simple_False__(datumPar.SPs, ref geoX, ref geoY, ref geoZ);
						}
						if (datumPar.nVersion < 17)
						{
							XtoB(tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF, geoX, geoY, geoZ, ref B, ref L, ref H);
						}
						else
						{
							XtoB(datumPar.SEAxis, datumPar.SEOblate, geoX, geoY, geoZ, ref B, ref L, ref H);
						}
						// XtoB overwrote H, so a fitted height from the fit above is put back when
						// processingmode is 0.
						if (savedH != -1d && processingmode == 0)
						{
							H = savedH;
						}
					}
					else if (transformType == 4)
					{
						// Projects on the target ellipsoid, keeps h as H for projection types
						// other than 0, 1 and 2, then applies the backward polynomial regression
						// to B, L and H.
						if (datumPar.nVersion < 17)
						{
							xtoB((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
						}
						else
						{
							xtoB((Coord.ProjectionEnum)datumPar.nProj, datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
						}
						if (datumPar.nProj != 0 && datumPar.nProj != 1 && datumPar.nProj != 2)
						{
							H = h;
						}
						Malaysian.CalPolyRegBackward(ref B, ref L, ref H, datumPar.PolyRegression);
					}
					else if (processingmode == 1)
					{
						// Unlike the branch for types 1, 2 and 5, BtoX here takes H from the
						// projection, not h.
						if (datumPar.nVersion < 17)
						{
							xtoB((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
							BtoX(tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF, B, L, H, ref geoX, ref geoY, ref geoZ);
							XtoB(tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF, geoX, geoY, geoZ, ref B, ref L, ref H);
						}
						else
						{
							xtoB((Coord.ProjectionEnum)datumPar.nProj, datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
							BtoX(datumPar.LEAxis, datumPar.LEOblate, B, L, H, ref geoX, ref geoY, ref geoZ);
							XtoB(datumPar.SEAxis, datumPar.SEOblate, geoX, geoY, geoZ, ref B, ref L, ref H);
						}
						if (processingmode == 0 && (datumPar.nHeightMethod != 1 || datumPar.nHFixMode == 0))
						{
							H = h;
						}
					}
					else
					{
						// The projected height goes into a local variable, so H keeps its earlier
						// value: h from the start, or a corrected height.
						double ellipsoidHeight = 0d;
						if (datumPar.nVersion < 17)
						{
							xtoB((Coord.ProjectionEnum)datumPar.nProj, tempPar.pEllipser[datumPar.nSourceEllipse].dA, tempPar.pEllipser[datumPar.nSourceEllipse].dF, datumPar.PPs, x, y, h, ref B, ref L, ref ellipsoidHeight, datumPar.PPs.North, datumPar.PPs.Eath);
						}
						else
						{
							xtoB((Coord.ProjectionEnum)datumPar.nProj, datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, x, y, h, ref B, ref L, ref ellipsoidHeight, datumPar.PPs.North, datumPar.PPs.Eath);
						}
					}
				}
			}

			// Runs after every path, including the B/L grid path, and replaces H with the grid
			// value at the final B and L plus the current h.
			if (datumPar.nHeightMethod == 3 && datumPar.UserType <= 1 && datumPar.pHFixGrid.FilePath != "" && File.Exists(datumPar.pHFixGrid.FilePath))
			{
				double heightCorrection = GetGridValue(datumPar.pHFixGrid, B, L);
				H = heightCorrection + h;
			}
		}
	}
}
