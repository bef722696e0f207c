using System;
using System.Runtime.CompilerServices;

namespace QUADATIA.CoordLib
{
	public partial class Coord
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void xyhtoBLH(QUADATIADatumPar datumPar, QUADATIATempPar tempPar, double x, double y, double h, ref double B, ref double L, ref double H)
		{
			bool fixGridApplied = false;
			IsEncrypted = datumPar.IsEncrypted;
			DeleteReelNumber((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), datumPar.PPs, ref y);
			double planeX = x;
			double planeY = y;
			double geoX = 0d;
			double geoY = 0d;
			double geoZ = 0d;
			double savedH = -1d;
			H = h;

			if (datumPar.IsEnable2ndXYZGrid != 0 && r3IVrK7xhMJLJ7sAxn(datumPar.XYZGridFile2, "") && bQih9ZBm5TeWr82XK6(datumPar.pXYZGrid2.FilePath))
			{
				double dx = 0d;
				double dy = 0d;
				double dh = 0d;
				B = 0d;
				L = 0d;
				H = 0d;
				double gridX = x;
				double gridY = y;
				su3JhOfOEGLZ6CYTjL(datumPar.pXYZGrid2, zvrV7M45PuORa0MSOQ(datumPar));
				if (Grid.GridFixXYZ(datumPar.pXYZGrid2, x, y, ref dy, ref dx, ref dh) != -1d)
				{
					gridX -= dx;
					gridY -= dy;
				}
				if (Grid.GridFixXYZ(datumPar.pXYZGrid2, gridX, gridY, ref dy, ref dx, ref dh) != -1d)
				{
					x -= dx;
					y -= dy;
					h += dh;
				}
			}

			if (datumPar.IsEnable2ndXYGrid != 0 && r3IVrK7xhMJLJ7sAxn(datumPar.XYGridFile2, "") && bQih9ZBm5TeWr82XK6(datumPar.pXYGrid2.FilePath))
			{
				double gridX = x;
				double gridY = y;
				double dx = 0d;
				double dy = 0d;
				su3JhOfOEGLZ6CYTjL(datumPar.pXYGrid2, zvrV7M45PuORa0MSOQ(datumPar));
				if (Grid.GridFixXY(datumPar.pXYGrid2, x, y, ref dy, ref dx) != -1d)
				{
					gridX -= dx;
					gridY -= dy;
				}
				if (Grid.GridFixXY(datumPar.pXYGrid2, gridX, gridY, ref dy, ref dx) != -1d)
				{
					x -= dx;
					y -= dy;
				}
			}

			if (datumPar.IsEnableBGrid != 0 && datumPar.IsEnableLGrid != 0 && r3IVrK7xhMJLJ7sAxn(datumPar.BGridFile, "") && r3IVrK7xhMJLJ7sAxn(datumPar.LGridFile, ""))
			{
				if (datumPar.nVersion < 17)
				{
					xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), FN9P7GomrABCWZCJOw(tempPar.pEllipser[aTsaC5EatBdkcb8wmK(datumPar)]), RkNRmvsOGEchnMjdjW(tempPar.pEllipser[aTsaC5EatBdkcb8wmK(datumPar)]), datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
				}
				else
				{
					xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
				}
				string dataPath = (string)ktOT4b1oHMBZeQORvr();

				su3JhOfOEGLZ6CYTjL(datumPar.pBFixGrid, 4);
				if (bQih9ZBm5TeWr82XK6(X19PXWheKYAsArfTjE(dataPath, eVE8cQis93M5sdxcun(128), datumPar.BGridFile)))
				{
					datumPar.pBFixGrid.FilePath = (string)X19PXWheKYAsArfTjE(dataPath, eVE8cQis93M5sdxcun(128), datumPar.BGridFile);
				}
				else if (bQih9ZBm5TeWr82XK6(X19PXWheKYAsArfTjE(dataPath, eVE8cQis93M5sdxcun(150), datumPar.BGridFile)))
				{
					datumPar.pBFixGrid.FilePath = (string)X19PXWheKYAsArfTjE(dataPath, eVE8cQis93M5sdxcun(150), datumPar.BGridFile);
				}
				double dB = VyFT4NSs7Yki0jyrER(datumPar.pBFixGrid, B, L);
				dB = dB / 10000d / 3600d / 180d * Math.PI;
				B += dB;

				su3JhOfOEGLZ6CYTjL(datumPar.pLFixGrid, 4);
				if (bQih9ZBm5TeWr82XK6(X19PXWheKYAsArfTjE(dataPath, eVE8cQis93M5sdxcun(128), datumPar.LGridFile)))
				{
					datumPar.pLFixGrid.FilePath = (string)X19PXWheKYAsArfTjE(dataPath, eVE8cQis93M5sdxcun(128), datumPar.LGridFile);
				}
				else if (bQih9ZBm5TeWr82XK6(X19PXWheKYAsArfTjE(dataPath, eVE8cQis93M5sdxcun(150), datumPar.LGridFile)))
				{
					datumPar.pLFixGrid.FilePath = (string)X19PXWheKYAsArfTjE(dataPath, eVE8cQis93M5sdxcun(150), datumPar.LGridFile);
				}
				double dL = VyFT4NSs7Yki0jyrER(datumPar.pLFixGrid, B, L);
				dL = dL / 10000d / 3600d / 180d * Math.PI;
				L += dL;
				fixGridApplied = true;
			}

			if (!fixGridApplied)
			{
				if (Mav0GiIBNlduBd4Wlx(datumPar) == 3)
				{
					XtoX_Bursa(datumPar.SPs, ref x, ref y, ref h);
					if (datumPar.nVersion < 17)
					{
						xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), FN9P7GomrABCWZCJOw(tempPar.pEllipser[jtWjjULmTc58gZ5r8u(datumPar)]), RkNRmvsOGEchnMjdjW(tempPar.pEllipser[jtWjjULmTc58gZ5r8u(datumPar)]), datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
					}
					else
					{
						xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
					}
					if (coYP3mH4GFAdnCl2a6(datumPar) != 0 && IqlHN50VQyIlPuDmbm(datumPar) != 1 && coYP3mH4GFAdnCl2a6(datumPar) != 2)
					{
						H = h;
					}
				}
				else
				{
					switch (IqlHN50VQyIlPuDmbm(datumPar))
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
						if (QYItdCvXwWvFi4d6S5(datumPar) != null && bQih9ZBm5TeWr82XK6(datumPar.pXYGrid.FilePath))
						{
							double dx = 0d;
							double dy = 0d;
							su3JhOfOEGLZ6CYTjL(datumPar.pXYGrid, zvrV7M45PuORa0MSOQ(datumPar));
							if (Grid.GridFixXY(datumPar.pXYGrid, x, y, ref dy, ref dx) != -1d)
							{
								x -= dx;
								y -= dy;
							}
						}
						break;
					}

					if (iviV2c5bL3HS0vSqe2(datumPar) == 1 && q1bOuJYiJEHPEwkLkD(datumPar) != 0)
					{
						double fitX = x;
						double fitY = y;
						if (processingmode != 0)
						{
							fitX = planeX;
							fitY = planeY;
						}
						else if (Mav0GiIBNlduBd4Wlx(datumPar) != 0)
						{
							fitX = 0d;
							fitY = 0d;
							if (datumPar.nVersion < 17)
							{
								Btox((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), FN9P7GomrABCWZCJOw(tempPar.pEllipser[jtWjjULmTc58gZ5r8u(datumPar)]), RkNRmvsOGEchnMjdjW(tempPar.pEllipser[jtWjjULmTc58gZ5r8u(datumPar)]), datumPar.PPs, B, L, ref H, ref fitX, ref fitY, datumPar.PPs.North, datumPar.PPs.Eath);
							}
							else
							{
								Btox((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, B, L, ref H, ref fitX, ref fitY, datumPar.PPs.North, datumPar.PPs.Eath);
							}
							if (B == 0d && L == 0d)
							{
								fitX = x;
								fitY = y;
							}
						}

						if (q1bOuJYiJEHPEwkLkD(datumPar) == 5)
						{
							double fitB = 0d;
							double fitL = 0d;
							double fitH = 0d;
							if (datumPar.nVersion < 17)
							{
								xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), FN9P7GomrABCWZCJOw(tempPar.pEllipser[jtWjjULmTc58gZ5r8u(datumPar)]), RkNRmvsOGEchnMjdjW(tempPar.pEllipser[jtWjjULmTc58gZ5r8u(datumPar)]), datumPar.PPs, x, y, h, ref fitB, ref fitL, ref fitH, datumPar.PPs.North, datumPar.PPs.Eath);
							}
							else
							{
								xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, x, y, h, ref fitB, ref fitL, ref fitH, datumPar.PPs.North, datumPar.PPs.Eath);
							}
							H = h + Tee0cN8LYOLkIZtHi0((Coord.HFixEnum)q1bOuJYiJEHPEwkLkD(datumPar), datumPar.HPs_JD, fitB, fitL);
						}
						else
						{
							if (processingmode != 0)
							{
								if (datumPar.nVersion < 17)
								{
									xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), FN9P7GomrABCWZCJOw(tempPar.pEllipser[jtWjjULmTc58gZ5r8u(datumPar)]), RkNRmvsOGEchnMjdjW(tempPar.pEllipser[jtWjjULmTc58gZ5r8u(datumPar)]), datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
								}
								else
								{
									xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
								}
							}
							H = h + pvdkqonq8PVl3HgDsM((Coord.HFixEnum)q1bOuJYiJEHPEwkLkD(datumPar), datumPar.HPs, fitX, fitY);
						}
						if (processingmode != 0)
						{
							h = H;
						}
						savedH = H;
					}
					else if (iviV2c5bL3HS0vSqe2(datumPar) == 2)
					{
						h += qMedfXX4fBY50kjWsO(datumPar.THPs, planeX, planeY);
						H = h;
					}

					if (iviV2c5bL3HS0vSqe2(datumPar) == 4)
					{
						if (datumPar.nVersion < 17)
						{
							xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), FN9P7GomrABCWZCJOw(tempPar.pEllipser[jtWjjULmTc58gZ5r8u(datumPar)]), RkNRmvsOGEchnMjdjW(tempPar.pEllipser[jtWjjULmTc58gZ5r8u(datumPar)]), datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
						}
						else
						{
							xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
						}
						h += PGf13R9bvAhWo5ZBus(datumPar.FHPs, B, L);
						H = h;
					}

					var transformType = Mav0GiIBNlduBd4Wlx(datumPar);
					if (transformType == 1 || transformType == 2 || transformType == 5)
					{
						if (datumPar.nVersion < 17)
						{
							xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), FN9P7GomrABCWZCJOw(tempPar.pEllipser[aTsaC5EatBdkcb8wmK(datumPar)]), RkNRmvsOGEchnMjdjW(tempPar.pEllipser[aTsaC5EatBdkcb8wmK(datumPar)]), datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
							BtoX(FN9P7GomrABCWZCJOw(tempPar.pEllipser[aTsaC5EatBdkcb8wmK(datumPar)]), RkNRmvsOGEchnMjdjW(tempPar.pEllipser[aTsaC5EatBdkcb8wmK(datumPar)]), B, L, h, ref geoX, ref geoY, ref geoZ);
						}
						else
						{
							xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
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
							XtoB(FN9P7GomrABCWZCJOw(tempPar.pEllipser[jtWjjULmTc58gZ5r8u(datumPar)]), RkNRmvsOGEchnMjdjW(tempPar.pEllipser[jtWjjULmTc58gZ5r8u(datumPar)]), geoX, geoY, geoZ, ref B, ref L, ref H);
						}
						else
						{
							XtoB(datumPar.SEAxis, datumPar.SEOblate, geoX, geoY, geoZ, ref B, ref L, ref H);
						}
						if (savedH != -1d)
						{
							H = savedH;
						}
					}
					else if (transformType == 4)
					{
						if (datumPar.nVersion < 17)
						{
							xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), FN9P7GomrABCWZCJOw(tempPar.pEllipser[aTsaC5EatBdkcb8wmK(datumPar)]), RkNRmvsOGEchnMjdjW(tempPar.pEllipser[aTsaC5EatBdkcb8wmK(datumPar)]), datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
						}
						else
						{
							xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
						}
						if (coYP3mH4GFAdnCl2a6(datumPar) != 0 && coYP3mH4GFAdnCl2a6(datumPar) != 1 && coYP3mH4GFAdnCl2a6(datumPar) != 2)
						{
							H = h;
						}
						Malaysian.CalPolyRegBackward(ref B, ref L, ref H, datumPar.PolyRegression);
					}
					else if (processingmode == 1)
					{
						if (datumPar.nVersion < 17)
						{
							xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), FN9P7GomrABCWZCJOw(tempPar.pEllipser[aTsaC5EatBdkcb8wmK(datumPar)]), RkNRmvsOGEchnMjdjW(tempPar.pEllipser[aTsaC5EatBdkcb8wmK(datumPar)]), datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
							BtoX(FN9P7GomrABCWZCJOw(tempPar.pEllipser[aTsaC5EatBdkcb8wmK(datumPar)]), RkNRmvsOGEchnMjdjW(tempPar.pEllipser[aTsaC5EatBdkcb8wmK(datumPar)]), B, L, H, ref geoX, ref geoY, ref geoZ);
							XtoB(FN9P7GomrABCWZCJOw(tempPar.pEllipser[jtWjjULmTc58gZ5r8u(datumPar)]), RkNRmvsOGEchnMjdjW(tempPar.pEllipser[jtWjjULmTc58gZ5r8u(datumPar)]), geoX, geoY, geoZ, ref B, ref L, ref H);
						}
						else
						{
							xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), datumPar.LEAxis, datumPar.LEOblate, datumPar.PPs, x, y, h, ref B, ref L, ref H, datumPar.PPs.North, datumPar.PPs.Eath);
							BtoX(datumPar.LEAxis, datumPar.LEOblate, B, L, H, ref geoX, ref geoY, ref geoZ);
							XtoB(datumPar.SEAxis, datumPar.SEOblate, geoX, geoY, geoZ, ref B, ref L, ref H);
						}
						if (processingmode == 0 && (iviV2c5bL3HS0vSqe2(datumPar) != 1 || q1bOuJYiJEHPEwkLkD(datumPar) == 0))
						{
							H = h;
						}
					}
					else
					{
						double ellipsoidHeight = 0d;
						if (datumPar.nVersion < 17)
						{
							xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), FN9P7GomrABCWZCJOw(tempPar.pEllipser[jtWjjULmTc58gZ5r8u(datumPar)]), RkNRmvsOGEchnMjdjW(tempPar.pEllipser[jtWjjULmTc58gZ5r8u(datumPar)]), datumPar.PPs, x, y, h, ref B, ref L, ref ellipsoidHeight, datumPar.PPs.North, datumPar.PPs.Eath);
						}
						else
						{
							xtoB((Coord.ProjectionEnum)coYP3mH4GFAdnCl2a6(datumPar), datumPar.SEAxis, datumPar.SEOblate, datumPar.PPs, x, y, h, ref B, ref L, ref ellipsoidHeight, datumPar.PPs.North, datumPar.PPs.Eath);
						}
					}
				}
			}

			if (iviV2c5bL3HS0vSqe2(datumPar) == 3 && !(datumPar.UserType > 1) && r3IVrK7xhMJLJ7sAxn(datumPar.pHFixGrid.FilePath, "") && bQih9ZBm5TeWr82XK6(datumPar.pHFixGrid.FilePath))
			{
				double heightCorrection = VyFT4NSs7Yki0jyrER(datumPar.pHFixGrid, B, L);
				H = heightCorrection + h;
			}
		}
	}
}
