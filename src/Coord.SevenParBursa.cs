/*
 * Estimates datum transformation parameters by least squares from paired control points.
 * GetSevenPar_Bursa, GetSixPar and GetThreePar build a stacked design matrix with three rows per
 * point. They put target-minus-source differences in the value vector and read the solved unknowns
 * back from the front of that vector once LeastSquareSolve returns nonzero. GetSevenParByFourPar
 * chains several steps. It projects geodetic points to plane coordinates, takes the plane rotation
 * from a four-parameter fit and removes it from the local points. It then solves the remaining
 * parameters with GetSixPar, puts the rotation back as WZ and corrects DZ from the mean height
 * residual.
 */
using System;
using System.Runtime.CompilerServices;

namespace QUADATIA.CoordLib
{
    public partial class Coord
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool GetSevenParByFourPar(QUADATIACalusSeven[] points, int count, Coord.ProjectionEnum projection, double sa, double sf, double da, double df, QUADATIAProjPars projPars, ref QUADATIASevenPar sevenPar)
        {
            // Three points give nine equations, so fewer points return false before any projection
            // or fitting is done.
            if (count < 3)
            {
                return false;
            }

            ZHDPT[] projected = new ZHDPT[count];
            ZHDPT[] local = new ZHDPT[count];
            QUADATIACalusFour[] fourPoints = new QUADATIACalusFour[count];
            // One height variable starting at zero is shared by every Btox call in the loop.
            double height = 0d;
            for (int i = 0; i < count; i++)
            {
                double north = 0d;
                double east = 0d;
                // Each B,L pair is projected to north/east. These plane coordinates are the source
                // of the four-parameter fit and the target of the later six-parameter fit, with
                // the point's H kept as the projected Z.
                Btox(projection, sa, sf, projPars, points[i].B, points[i].L, ref height, ref north, ref east, true, true);
                fourPoints[i].SX = north;
                fourPoints[i].SY = east;
                fourPoints[i].DX = points[i].x;
                fourPoints[i].DY = points[i].y;
                projected[i].X = north;
                projected[i].Y = east;
                projected[i].Z = points[i].H;
                local[i].X = points[i].x;
                local[i].Y = points[i].y;
                local[i].Z = points[i].h;
            }

            QUADATIAFourPar fourPar = default(QUADATIAFourPar);
            GetFourPar(fourPoints, count, ref fourPar);
            // The fitted rotation is negated so that turning the local x,y by it removes the
            // rotation found by the four-parameter fit.
            double rotation = -fourPar.T;

            ZHDPT[] rotated = new ZHDPT[count];
            for (int i = 0; i < count; i++)
            {
                double rx = fourPoints[i].DX;
                double ry = fourPoints[i].DY;
                // A four-parameter set with zero shifts and unit scale makes xtox apply only the
                // rotation.
                QUADATIAFourPar turn = default(QUADATIAFourPar);
                turn.DX = 0d;
                turn.DY = 0d;
                turn.T = rotation;
                turn.K = 1d;
                xtox(turn, ref rx, ref ry);
                rotated[i].X = rx;
                rotated[i].Y = ry;
                rotated[i].Z = points[i].h;
            }

            // The source is the rotated local points and the target is the projected points. The
            // six-parameter fit therefore solves shifts, X and Y rotations and scale with the Z
            // rotation already taken out.
            if (!GetSixPar(count, rotated, projected, ref sevenPar))
            {
                return false;
            }
            // GetSixPar leaves WZ at zero; negating the negated value restores the four-parameter
            // rotation T here.
            sevenPar.WZ = -rotation;

            // Adds up the height residuals after each projected point is mapped back with the
            // inverse Bursa transform.
            double sum = 0d;
            for (int i = 0; i < count; i++)
            {
                double px = projected[i].X;
                double py = projected[i].Y;
                double pz = projected[i].Z;
                X2XBursa_Inverse(sevenPar, ref px, ref py, ref pz);
                sum += pz - local[i].Z;
            }

            // Only a mean residual above 0.02 in magnitude is added to DZ. For example, residuals
            // summing to 0.12 over 4 points give 0.03, so DZ grows by 0.03. A mean of 0.01 leaves
            // DZ unchanged.
            if (Math.Abs(sum / count) > 0.02)
            {
                sevenPar.DZ += sum / count;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetSevenPar_Bursa(int nNum, ZHDPT[] pXYZSArray, ZHDPT[] pXYZDArray, ref QUADATIASevenPar fPar)
        {
            if (nNum < 3)
            {
                return false;
            }

            // The design matrix is row-major, with three rows of seven columns per point, so point
            // i starts at i*21. For 4 points it is 12 by 7 (84 values), and work holds 12*12 = 144
            // values.
            double[] matrix = new double[nNum * 3 * 7];
            double[] values = new double[nNum * 3];
            double[] work = new double[nNum * 3 * nNum * 3];
            for (int i = 0; i < nNum; i++)
            {
                int row = i * 21;

                // The columns are DX, DY, DZ, WX, WY, WZ and scale. Rotation columns hold the
                // small-angle cross-product terms of the source coordinates, and the scale column
                // holds the source coordinate itself.
                matrix[row] = 1d;
                matrix[row + 1] = 0d;
                matrix[row + 2] = 0d;
                matrix[row + 3] = 0d;
                matrix[row + 4] = -pXYZSArray[i].Z;
                matrix[row + 5] = pXYZSArray[i].Y;
                matrix[row + 6] = pXYZSArray[i].X;

                matrix[row + 7] = 0d;
                matrix[row + 8] = 1d;
                matrix[row + 9] = 0d;
                matrix[row + 10] = pXYZSArray[i].Z;
                matrix[row + 11] = 0d;
                matrix[row + 12] = -pXYZSArray[i].X;
                matrix[row + 13] = pXYZSArray[i].Y;

                matrix[row + 14] = 0d;
                matrix[row + 15] = 0d;
                matrix[row + 16] = 1d;
                matrix[row + 17] = -pXYZSArray[i].Y;
                matrix[row + 18] = pXYZSArray[i].X;
                matrix[row + 19] = 0d;
                matrix[row + 20] = pXYZSArray[i].Z;

                // Each observation is target minus source, so the solved parameters are
                // corrections applied to the source coordinates.
                values[i * 3] = pXYZDArray[i].X - pXYZSArray[i].X;
                values[i * 3 + 1] = pXYZDArray[i].Y - pXYZSArray[i].Y;
                values[i * 3 + 2] = pXYZDArray[i].Z - pXYZSArray[i].Z;
            }

            // A zero return means the solve failed. On success, the first seven entries of values
            // hold the unknowns in column order.
            if (LeastSquareSolve(matrix, nNum * 3, 7, values, work) == 0)
            {
                return false;
            }

            fPar.DX = values[0];
            fPar.DY = values[1];
            fPar.DZ = values[2];
            fPar.WX = values[3];
            fPar.WY = values[4];
            fPar.WZ = values[5];
            // The scale unknown is a fraction, and multiplying by one million gives K in parts per
            // million; for example, 0.0000025 becomes 2.5.
            fPar.K = values[6] * 1000000d;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool GetThreePar(int count, ZHDPT[] source, ZHDPT[] target, ref QUADATIASevenPar par)
        {
            double[] matrix = new double[count * 3 * 3];
            double[] values = new double[count * 3];
            double[] work = new double[count * 3 * count * 3];
            for (int i = 0; i < count; i++)
            {
                // Each point adds three identity rows, so the least-squares shifts are the means
                // of the coordinate differences; for example, X differences of 1 and 3 give DX 2.
                int row = i * 9;

                matrix[row] = 1d;
                matrix[row + 1] = 0d;
                matrix[row + 2] = 0d;

                matrix[row + 3] = 0d;
                matrix[row + 4] = 1d;
                matrix[row + 5] = 0d;

                matrix[row + 6] = 0d;
                matrix[row + 7] = 0d;
                matrix[row + 8] = 1d;

                values[i * 3] = target[i].X - source[i].X;
                values[i * 3 + 1] = target[i].Y - source[i].Y;
                values[i * 3 + 2] = target[i].Z - source[i].Z;
            }

            if (LeastSquareSolve(matrix, count * 3, 3, values, work) == 0)
            {
                return false;
            }

            par.DX = values[0];
            par.DY = values[1];
            par.DZ = values[2];
            // Only shifts are solved here, so rotations and K are written as zero.
            par.WX = 0d;
            par.WY = 0d;
            par.WZ = 0d;
            par.K = 0d;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool GetSixPar(int count, ZHDPT[] source, ZHDPT[] target, ref QUADATIASevenPar par)
        {
            if (count < 3)
            {
                return false;
            }

            double[] matrix = new double[count * 3 * 6];
            double[] values = new double[count * 3];
            double[] work = new double[count * 3 * count * 3];
            for (int i = 0; i < count; i++)
            {
                // Uses the seven-parameter layout without the WZ column, giving six columns and 18
                // values per point.
                int row = i * 18;

                matrix[row] = 1d;
                matrix[row + 1] = 0d;
                matrix[row + 2] = 0d;
                matrix[row + 3] = 0d;
                matrix[row + 4] = -source[i].Z;
                // The last column is scale, so each row ends with its own source coordinate (X,
                // then Y, then Z).
                matrix[row + 5] = source[i].X;

                matrix[row + 6] = 0d;
                matrix[row + 7] = 1d;
                matrix[row + 8] = 0d;
                matrix[row + 9] = source[i].Z;
                matrix[row + 10] = 0d;
                matrix[row + 11] = source[i].Y;

                matrix[row + 12] = 0d;
                matrix[row + 13] = 0d;
                matrix[row + 14] = 1d;
                matrix[row + 15] = -source[i].Y;
                matrix[row + 16] = source[i].X;
                matrix[row + 17] = source[i].Z;

                values[i * 3] = target[i].X - source[i].X;
                values[i * 3 + 1] = target[i].Y - source[i].Y;
                values[i * 3 + 2] = target[i].Z - source[i].Z;
            }

            if (LeastSquareSolve(matrix, count * 3, 6, values, work) == 0)
            {
                return false;
            }

            par.DX = values[0];
            par.DY = values[1];
            par.DZ = values[2];
            par.WX = values[3];
            par.WY = values[4];
            // WZ is not an unknown in this fit and stays zero for the caller to set.
            par.WZ = 0d;
            // Converts the scale fraction to parts per million, as in the seven-parameter solve.
            par.K = values[5] * 1000000d;
            return true;
        }
    }
}
