/*
 * Fits coordinate-transformation parameters from matched point pairs. Two private routines
 * estimate a plane four-parameter fit (rotation and scale in closed form from centred cross sums),
 * and two public GetSevenPar overloads produce seven parameters. The array overload passes
 * Cartesian point pairs straight to HelmertFormula. The control-point overload first builds source
 * and target Cartesian coordinates with BtoX and xtoB, then dispatches by ConvertEnum to a Bursa,
 * Modensky or four-parameter-based solver. Both overloads turn any NaN parameter into a false
 * return with default parameters.
 */
using System;

namespace QUADATIA.CoordLib
{
	public partial class Coord
	{
		/// <summary>
		/// Estimates rotation and scale in closed form about the centroids, then runs a shift-only
		/// least-squares solve as a feasibility check. It stores the shift as destination centroid
		/// minus source centroid and the centre (X0, Y0) as the source centroid.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool CalcTGOFourPar(QUADATIACalusFour[] source, int count, ref ZHDTGOFourPar fourPar)
		{
			// One point fixes no direction, so rotation and scale would be undefined.
			if (count < 2)
			{
				return false;
			}

			QUADATIACalusFour[] centered = new QUADATIACalusFour[count];

			double meanSX = 0.0;
			double meanSY = 0.0;
			double meanDX = 0.0;
			double meanDY = 0.0;
			for (int i = 0; i < count; i++)
			{
				meanSX += source[i].SX;
				meanSY += source[i].SY;
				meanDX += source[i].DX;
				meanDY += source[i].DY;
			}
			meanSX /= count;
			meanSY /= count;
			meanDX /= count;
			meanDY /= count;

			double x0 = meanSX;
			double y0 = meanSY;
			double shiftX = meanDX - meanSX;
			double shiftY = meanDY - meanSY;

			for (int i = 0; i < count; i++)
			{
				centered[i].SX = source[i].SX - meanSX;
				centered[i].SY = source[i].SY - meanSY;
				centered[i].DX = source[i].DX - meanDX;
				centered[i].DY = source[i].DY - meanDY;
			}

			double sumDYSX = 0.0;
			double sumSYDX = 0.0;
			double sumSXDX = 0.0;
			double sumSYDY = 0.0;
			double sumSXSX = 0.0;
			double sumSYSY = 0.0;
			for (int i = 0; i < count; i++)
			{
				sumDYSX += centered[i].DY * centered[i].SX;
				sumSYDX += centered[i].SY * centered[i].DX;
				sumSXDX += centered[i].SX * centered[i].DX;
				sumSYDY += centered[i].SY * centered[i].DY;
				sumSXSX += centered[i].SX * centered[i].SX;
				sumSYSY += centered[i].SY * centered[i].SY;
			}

			// With centred pairs, numerator sums DY·SX − SY·DX and denominator sums SX·DX + SY·DY.
			// For example, (1,0)→(2,0) and (−1,0)→(−2,0) give numerator 0, denominator 4 and
			// squareSum 2, so rotation is 0 and scale is 4/2 = 2.
			double numerator = sumDYSX - sumSYDX;
			double denominator = sumSXDX + sumSYDY;
			double squareSum = sumSXSX + sumSYSY;
			// A zero denominator also rejects fits whose cross sums cancel exactly, such as a pure
			// 90° turn. A zero squareSum means every source point sits on the centroid.
			if (denominator == 0.0 || squareSum == 0.0)
			{
				return false;
			}

			double rotation = Math.Atan2(numerator, denominator);
			double scale = Math.Sqrt(numerator * numerator + denominator * denominator) / squareSum;

			// As a rows×2 row-major matrix, design rows 2i and 2i+1 are [1,0] and [0,1]. Residual
			// holds what remains of each raw destination coordinate after rotating and scaling the
			// raw source. Normal is a (2·count)² scratch buffer.
			double[] design = new double[count * 2 * 2];
			double[] residual = new double[count * 2];
			double[] normal = new double[count * 2 * count * 2];
			for (int i = 0; i < count; i++)
			{
				int column = 0;
				design[i * 4 + column * 2] = 1.0;
				design[i * 4 + 1 + column * 2] = 0.0;
				column++;
				design[i * 4 + column * 2] = 0.0;
				design[i * 4 + 1 + column * 2] = 1.0;

				residual[i * 2] = source[i].DX - source[i].SX * Math.Cos(rotation) * scale + source[i].SY * Math.Sin(rotation) * scale;
				residual[i * 2 + 1] = source[i].DY - source[i].SY * Math.Cos(rotation) * scale - source[i].SX * Math.Sin(rotation) * scale;
			}

			int rows = count * 2;
			int columns = 2;
			// A zero return from LeastSquareSolve fails the whole fit, and fourPar is left
			// untouched.
			if (LeastSquareSolve(design, rows, columns, residual, normal) == 0)
			{
				return false;
			}

			fourPar.DX = shiftX;
			fourPar.DY = shiftY;
			fourPar.T = rotation;
			fourPar.K = scale;
			fourPar.X0 = x0;
			fourPar.Y0 = y0;
			return true;
		}

		/// <summary>
		/// Uses the same closed-form rotation and scale as CalcTGOFourPar. It stores the
		/// destination centroid in DX/DY and the negated source centroid in X0/Y0 instead of a
		/// centroid difference.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool CalcFreeFourPar(QUADATIACalusFour[] source, int count, ref QUADATIAFreeFourPar fourPar)
		{
			if (count < 2)
			{
				return false;
			}

			QUADATIACalusFour[] centered = new QUADATIACalusFour[count];

			double meanSX = 0.0;
			double meanSY = 0.0;
			double meanDX = 0.0;
			double meanDY = 0.0;
			for (int i = 0; i < count; i++)
			{
				meanSX += source[i].SX;
				meanSY += source[i].SY;
				meanDX += source[i].DX;
				meanDY += source[i].DY;
			}
			meanSX /= count;
			meanSY /= count;
			meanDX /= count;
			meanDY /= count;

			// These are written before the degeneracy check, so on a false return fourPar already
			// holds the centroids but its T and K are unchanged.
			fourPar.DX = meanDX;
			fourPar.DY = meanDY;
			fourPar.X0 = -meanSX;
			fourPar.Y0 = -meanSY;

			for (int i = 0; i < count; i++)
			{
				centered[i].SX = source[i].SX - meanSX;
				centered[i].SY = source[i].SY - meanSY;
				centered[i].DX = source[i].DX - meanDX;
				centered[i].DY = source[i].DY - meanDY;
			}

			double sumDYSX = 0.0;
			double sumSYDX = 0.0;
			double sumSXDX = 0.0;
			double sumSYDY = 0.0;
			double sumSXSX = 0.0;
			double sumSYSY = 0.0;
			for (int i = 0; i < count; i++)
			{
				sumDYSX += centered[i].DY * centered[i].SX;
				sumSYDX += centered[i].SY * centered[i].DX;
				sumSXDX += centered[i].SX * centered[i].DX;
				sumSYDY += centered[i].SY * centered[i].DY;
				sumSXSX += centered[i].SX * centered[i].SX;
				sumSYSY += centered[i].SY * centered[i].SY;
			}

			double numerator = sumDYSX - sumSYDX;
			double denominator = sumSXDX + sumSYDY;
			double squareSum = sumSXSX + sumSYSY;
			if (denominator == 0.0 || squareSum == 0.0)
			{
				return false;
			}

			double rotation = Math.Atan2(numerator, denominator);
			double scale = Math.Sqrt(numerator * numerator + denominator * denominator) / squareSum;
			fourPar.T = rotation;
			fourPar.K = scale;
			return true;
		}

		/// <summary>
		/// Solves seven parameters directly from Cartesian source and destination arrays through
		/// HelmertFormula.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static bool GetSevenPar(ZHDPT[] pXYZSArray, ZHDPT[] pXYZDArray, ref QUADATIASevenPar sevenPar)
		{
			bool result = true;
			HelmertFormula.PointPairs pointPairs = new HelmertFormula.PointPairs(pXYZSArray, pXYZDArray);
			sevenPar = HelmertFormula.InverseTransformSeven(pointPairs);
			// A NaN in any of the seven values marks the solve as failed, and the caller then
			// receives default parameters.
			if (double.IsNaN(sevenPar.DX) || double.IsNaN(sevenPar.DY) || double.IsNaN(sevenPar.DZ)
				|| double.IsNaN(sevenPar.WX) || double.IsNaN(sevenPar.WY) || double.IsNaN(sevenPar.WZ)
				|| double.IsNaN(sevenPar.K))
			{
				result = false;
				sevenPar = default(QUADATIASevenPar);
			}
			return result;
		}

		/// <summary>
		/// Builds Cartesian pairs from each control point: the source from its B, L, H on the (sa,
		/// sf) ellipsoid, the target from its plane x, y, h on the (da, df) ellipsoid. It then
		/// solves with the method chosen by nConvert.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static bool GetSevenPar(QUADATIACalusSeven[] pSevenArray, Coord.ConvertEnum nConvert, Coord.ProjectionEnum nModel, QUADATIAProjPars par, double sa, double sf, double da, double df, ref QUADATIASevenPar sevenPar)
		{
			// A null pSevenArray throws here. An empty one yields zero-length pair arrays.
			int count = pSevenArray.GetLength(0);
			bool result = false;

			switch (nConvert)
			{
				// None leaves result false and sevenPar as passed in, though the NaN check below
				// still applies.
				case Coord.ConvertEnum.None:
					break;
				case Coord.ConvertEnum.Bursa:
				{
					ZHDPT[] sourceArray = new ZHDPT[count];
					ZHDPT[] targetArray = new ZHDPT[count];
					for (int i = 0; i < count; i++)
					{
						double sourceX = 0.0;
						double sourceY = 0.0;
						double sourceZ = 0.0;
						double targetX = 0.0;
						double targetY = 0.0;
						double targetZ = 0.0;
						BtoX(sa, sf, pSevenArray[i].B, pSevenArray[i].L, pSevenArray[i].H, ref sourceX, ref sourceY, ref sourceZ);
						// Formatting with "0.####" and parsing back rounds to four decimals, e.g.
						// 1234.567891 becomes 1234.5679. Both calls use the current culture, so
						// the text round-trips.
						sourceArray[i].X = double.Parse(sourceX.ToString("0.####"));
						sourceArray[i].Y = double.Parse(sourceY.ToString("0.####"));
						sourceArray[i].Z = double.Parse(sourceZ.ToString("0.####"));

						double height = 0.0;
						// xtoB converts the plane x, y into the values that BtoX then takes as B
						// and L, reusing sourceX and sourceY. Its height output is discarded, and
						// the point's own h is used instead.
						xtoB(nModel, da, df, par, pSevenArray[i].x, pSevenArray[i].y, pSevenArray[i].h, ref sourceX, ref sourceY, ref height, true, true);
						BtoX(da, df, sourceX, sourceY, pSevenArray[i].h, ref targetX, ref targetY, ref targetZ);
						targetArray[i].X = double.Parse(targetX.ToString("0.####"));
						targetArray[i].Y = double.Parse(targetY.ToString("0.####"));
						targetArray[i].Z = double.Parse(targetZ.ToString("0.####"));
					}

					// The helmertformula field chooses the solver. The HelmertFormula branch
					// always reports true, leaving the NaN check below as its only failure signal.
					if (helmertformula != 1)
					{
						result = GetSevenPar_Bursa(count, sourceArray, targetArray, ref sevenPar);
					}
					else
					{
						HelmertFormula.PointPairs pointPairs = new HelmertFormula.PointPairs(sourceArray, targetArray);
						sevenPar = HelmertFormula.InverseTransformSeven(pointPairs);
						result = true;
					}
					break;
				}
				case Coord.ConvertEnum.Modensky:
				{
					ZHDPT[] sourceArray = new ZHDPT[count];
					ZHDPT[] targetArray = new ZHDPT[count];
					for (int i = 0; i < count; i++)
					{
						double sourceX = 0.0;
						double sourceY = 0.0;
						double sourceZ = 0.0;
						double targetX = 0.0;
						double targetY = 0.0;
						double targetZ = 0.0;
						BtoX(sa, sf, pSevenArray[i].B, pSevenArray[i].L, pSevenArray[i].H, ref sourceX, ref sourceY, ref sourceZ);
						sourceArray[i].X = sourceX;
						sourceArray[i].Y = sourceY;
						sourceArray[i].Z = sourceZ;

						// Unlike the Bursa branch, this passes pSevenArray[i].h by reference, so
						// xtoB's height overwrites the caller's element. That new value is the one
						// BtoX uses.
						xtoB(nModel, da, df, par, pSevenArray[i].x, pSevenArray[i].y, pSevenArray[i].h, ref sourceX, ref sourceY, ref pSevenArray[i].h, true, true);
						BtoX(da, df, sourceX, sourceY, pSevenArray[i].h, ref targetX, ref targetY, ref targetZ);
						targetArray[i].X = targetX;
						targetArray[i].Y = targetY;
						targetArray[i].Z = targetZ;
					}

					result = GetSevenPar_Modensky(count, sourceArray, targetArray, ref sevenPar);
					break;
				}
				case Coord.ConvertEnum.Onetouch:
					// Delegates the whole conversion, including coordinate preparation, to
					// GetSevenParByFourPar.
					result = GetSevenParByFourPar(pSevenArray, count, nModel, sa, sf, da, df, par, ref sevenPar);
					break;
			}

			// Runs after every branch, so a NaN result from any solver becomes false with default
			// parameters.
			if (double.IsNaN(sevenPar.DX) || double.IsNaN(sevenPar.DY) || double.IsNaN(sevenPar.DZ)
				|| double.IsNaN(sevenPar.WX) || double.IsNaN(sevenPar.WY) || double.IsNaN(sevenPar.WZ)
				|| double.IsNaN(sevenPar.K))
			{
				result = false;
				sevenPar = default(QUADATIASevenPar);
			}
			return result;
		}
	}
}
