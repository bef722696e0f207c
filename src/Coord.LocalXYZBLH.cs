/*
 * Turns plane coordinates, or geocentric XYZ, into geodetic BLH and geocentric XYZ in the local
 * datum. XYZ2LocalXYZBLH converts XYZ to BLH on the source ellipsoid, projects that to plane xyh
 * with BLHtoxyh, strips the zone number from y, then passes the result to xyh2LocalXYZBLH. That
 * method removes false offsets, applies an optional second XYZ grid correction, inverse-projects
 * to BLH and computes XYZ. When nVersion is below 17, ellipsoid axes come from the tempPar
 * ellipsoid table; otherwise they come from datumPar's own fields.
 */
using System.IO;

namespace QUADATIA.CoordLib
{
	public partial class Coord
	{
		/// <summary>
		/// xyh转本地坐标系BLH
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void xyh2LocalXYZBLH(QUADATIADatumPar datumPar, QUADATIATempPar tempPar,
			double x, double y, double h,
			ref double B, ref double L, ref double H,
			ref double X, ref double Y, ref double Z)
		{
			double FixX = 0.0;
			double FixY = 0.0;
			double FixH = 0.0;

			double xa = 0.0;
			double ya = 0.0;

			//去除假定坐标
			if (datumPar.nPlaneMethod == 1)
			{
				// Plane methods 1 and 7 remove false offsets with different routines; any other
				// method leaves x and y unchanged.
				xtox_false(datumPar.FPs, ref x, ref y);
			}

			if (datumPar.nPlaneMethod == 7)
			{
				xtox_JD_false(datumPar.FPs, ref x, ref y);
			}

			if (datumPar.IsEnable2ndXYZGrid != 0)
			{
				if (datumPar.XYZGridFile2 != "")
				{
					if (File.Exists(datumPar.pXYZGrid2.FilePath))
					{
						FixX = 0.0;
						FixY = 0.0;
						FixH = 0.0;
						B = 0;
						L = 0;
						H = 0;

						xa = x;
						ya = y;

						//一维格网使用基准面的中央子午线
						datumPar.pXYZGrid2.CM = datumPar.PPs.Lo;

						// The grid is read twice: first at the input point to estimate the
						// corrected position, then at that estimate, so the applied shift is
						// sampled near its target. If the first read returns -1, the second read
						// uses the input point.
						if (Grid.GridFixXYZ(datumPar.pXYZGrid2, x, y, ref FixY, ref FixX, ref FixH) != -1)
						{
							xa -= FixX;
							ya -= FixY;
						}

						if (Grid.GridFixXYZ(datumPar.pXYZGrid2, xa, ya, ref FixY, ref FixX, ref FixH) != -1)
						{
							x -= FixX;
							y -= FixY;
							h += FixH;
						}
					}
				}
			}

			if (datumPar.nVersion < 17)
			{
				//将平面转换为B,L
				xtoB((Coord.ProjectionEnum)datumPar.nProj,
					tempPar.pEllipser[datumPar.nTargetEllipse].dA, tempPar.pEllipser[datumPar.nTargetEllipse].dF, datumPar.PPs,
					x,
					y,
					h,
					ref B, ref L, ref H,
					datumPar.PPs.North, datumPar.PPs.Eath);
			}
			else
			{
				//BLTOXY
				xtoB((Coord.ProjectionEnum)datumPar.nProj,
					datumPar.LEAxis,
					datumPar.LEOblate,
					datumPar.PPs,
					x,
					y,
					h,
					ref B, ref L, ref H,
					datumPar.PPs.North, datumPar.PPs.Eath);
			}

			// The height from xtoB is replaced by the grid-corrected input height h.
			H = h;

			if (datumPar.nVersion < 17)
			{
				BtoX(tempPar.pEllipser[datumPar.nTargetEllipse].dA,
					tempPar.pEllipser[datumPar.nTargetEllipse].dF,
					B,
					L,
					H,
					ref X, ref Y, ref Z);
			}
			else
			{
				BtoX(datumPar.LEAxis,
					datumPar.LEOblate,
					B,
					L,
					H,
					ref X, ref Y, ref Z);
			}
		}

		/// <summary>
		/// XYZ转本地坐标系XYZ和BLH
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void XYZ2LocalXYZBLH(QUADATIADatumPar datumPar, QUADATIATempPar tempPar,
			double X84, double Y84, double Z84,
			ref double X, ref double Y, ref double Z,
			ref double B, ref double L, ref double H)
		{
			double B84 = 0.0;
			double L84 = 0.0;
			double H84 = 0.0;
			double x = 0.0;
			double y = 0.0;
			double h = 0.0;

			if (datumPar.nVersion < 17)
			{
				XtoB(tempPar.pEllipser[datumPar.nSourceEllipse].dA,
					tempPar.pEllipser[datumPar.nSourceEllipse].dF,
					X84,
					Y84,
					Z84,
					ref B84, ref L84, ref H84);
			}
			else
			{
				XtoB(datumPar.SEAxis,
					datumPar.SEOblate,
					X84,
					Y84,
					Z84,
					ref B84, ref L84, ref H84);
			}

			BLHtoxyh(datumPar, tempPar, B84, L84, H84, ref x, ref y, ref h);

			//平面Y
			DeleteReelNumber((Coord.ProjectionEnum)datumPar.nProj, datumPar.PPs, ref y);

			// The y passed here has its zone number already removed.
			xyh2LocalXYZBLH(datumPar, tempPar, x, y, h, ref B, ref L, ref H, ref X, ref Y, ref Z);
		}
	}

}
