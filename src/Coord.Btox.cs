/*
 * Converts geodetic latitude and longitude into plane coordinates, and also provides a Householder
 * QR decomposition helper. Btox decrypts the projection parameters when the static IsEncrypted
 * flag is 1 and encrypts them again before each of its two returns. In between it brings the
 * longitude near the central meridian and sends the point to the routine for the chosen model. It
 * then applies the scale factor, the false northing and easting, and the axis signs.
 */
using System;
namespace QUADATIA.CoordLib
{
    public partial class Coord
    {
        /// <summary>
        /// Factors the row-major m-by-n matrix mat in place so that mat ends as the
        /// upper-triangular R and orth (m-by-m, row-major) as the Q with mat = QR; returns 0 when m
        /// &lt; n or a column is negligible, otherwise 1.
        /// </summary>
        private static int QRDecompose(double[] mat, int m, int n, double[] orth)
        {
            int i, j, k, l, p, nn, jj;
            double u, alpha, w, t;

            if (m < n)
                return 0;

            for (i = 0; i <= m - 1; i++)
            {
                for (j = 0; j <= m - 1; j++)
                {
                    l = i * m + j;
                    orth[l] = 0.0;
                    if (i == j)
                        orth[l] = 1.0;
                }
            }

            // A square matrix needs no reflection for its last column, since nothing lies below
            // that diagonal entry.
            nn = n;
            if (m == n)
                nn = m - 1;

            for (k = 0; k <= nn - 1; k++)
            {
                u = 0.0;
                l = k * n + k;
                // Scaling by the column's largest magnitude keeps the squared sum from
                // overflowing.
                for (i = k; i <= m - 1; i++)
                {
                    w = Math.Abs(mat[i * n + k]);
                    if (w > u)
                        u = w;
                }

                alpha = 0.0;
                for (i = k; i <= m - 1; i++)
                {
                    t = mat[i * n + k] / u;
                    alpha += t * t;
                }

                // Alpha gets the opposite sign to the diagonal entry so that mat[l] - alpha adds
                // magnitudes instead of cancelling; e.g. column (3,4) gives u = 4, norm 1.25 * 4 =
                // 5, alpha = -5.
                if (mat[l] > 0.0)
                    u = -u;
                alpha = u * Math.Sqrt(alpha);
                if (Math.Abs(alpha) + 1.0 == 1.0)
                    return 0;

                // This u is the norm of (a - alpha*e_k), since |a|^2 - 2*alpha*a_kk + alpha^2 =
                // 2*alpha*(alpha - a_kk); dividing by it makes the Householder vector stored in
                // column k a unit vector. For (3,4) it is sqrt(80).
                u = Math.Sqrt(2.0 * alpha * (alpha - mat[l]));
                if (u + 1.0 == 1.0)
                    continue;

                mat[l] = (mat[l] - alpha) / u;
                for (i = k + 1; i <= m - 1; i++)
                {
                    p = i * n + k;
                    mat[p] = mat[p] / u;
                }

                // Applies the reflection I - 2vv^T to rows k..m-1 of orth, so orth accumulates the
                // product of reflections, which is Q transposed.
                for (j = 0; j <= m - 1; j++)
                {
                    t = 0.0;
                    for (jj = k; jj <= m - 1; jj++)
                        t += mat[jj * n + k] * orth[jj * m + j];
                    for (i = k; i <= m - 1; i++)
                    {
                        p = i * m + j;
                        orth[p] = orth[p] - 2.0 * t * mat[i * n + k];
                    }
                }

                // The reflection must also reach the columns right of k before column k's vector
                // is overwritten at the next step.
                for (j = k + 1; j <= n - 1; j++)
                {
                    t = 0.0;
                    for (jj = k; jj <= m - 1; jj++)
                        t += mat[jj * n + k] * mat[jj * n + j];
                    for (i = k; i <= m - 1; i++)
                    {
                        p = i * n + j;
                        mat[p] = mat[p] - 2.0 * t * mat[i * n + k];
                    }
                }

                mat[l] = alpha;
                for (i = k + 1; i <= m - 1; i++)
                    mat[i * n + k] = 0.0;
            }

            // Transposing turns the accumulated Q transposed into Q.
            for (i = 0; i <= m - 2; i++)
            {
                for (j = i + 1; j <= m - 1; j++)
                {
                    p = i * m + j;
                    l = j * m + i;
                    t = orth[p];
                    orth[p] = orth[l];
                    orth[l] = t;
                }
            }
            return 1;
        }

        public static void Btox(ProjectionEnum nModel, double ea, double ef, QUADATIAProjPars par, double dB, double dL, ref double H, ref double dx, ref double dy, bool bNorth, bool bEast)
        {
            int turns;
            if (IsEncrypted == 1)
                par.Decrypt(par.EncryptionPWD);

            // Removes whole turns of 2*pi, with truncation toward zero, so dL ends inside (-2*pi,
            // 2*pi); e.g. 7.0 rad becomes about 0.717.
            if (dL > 0)
            {
                turns = (int)(dL / (2 * Math.PI));
                dL -= turns * 2 * Math.PI;
            }
            else
            {
                turns = (int)(dL / -(2 * Math.PI));
                dL += turns * 2 * Math.PI;
            }

            // Shifts by one turn toward the central meridian; with Lo = 0, dL = 5 rad becomes
            // about -1.283.
            if (Math.Abs(dL - par.Lo) > Math.PI)
            {
                if (dL > 0)
                    dL -= 2 * Math.PI;
                else
                    dL += 2 * Math.PI;
            }

            // This model ignores ea, ef and par, and skips scaling, offsets and sign flips; it
            // encrypts again before its early return.
            if (nModel == ProjectionEnum.Hungarian)
            {
                dx = 0.0;
                dy = 0.0;
                FromGRS67toGaussstoEOVplane(dB, dL, ref dx, ref dy);
                if (IsEncrypted == 1)
                    par.Encrypt(par.EncryptionPWD);
                return;
            }

            // A model with no case leaves dx and dy as passed in, and they still go through the
            // scaling and offsets below.
            switch (nModel)
            {
            case ProjectionEnum.UTM:
                UTM_Btox(ea, ef, par.PH, par.Bc, dB, dL, par.Lo, ref dx, ref dy);
                break;
            case ProjectionEnum.Mecator_Oblique:
                Mecator_Oblique_Btox(ea, ef, par.Bo, par.Lo, par.Ko, par.B1, par.B2, dB, dL, ref dx, ref dy);
                break;
            case ProjectionEnum.Oblique_Stereo:
            case ProjectionEnum.Double_Stereographic:
                Stereo_Oblique_Btox(ea, ef, par.Bo, par.Lo, par.Ko, dB, dL, ref dx, ref dy);
                break;
            case ProjectionEnum.Mecator_Hotine_Oblique:
                Mecator_HotineOblique_Btox(ea, ef, par.Bo, par.Lo, par.Ko, par.B1, par.B2, dB, dL, ref dx, ref dy);
                break;
            case ProjectionEnum.TM_South:
                UTM_South_Btox(ea, ef, par.PH, par.Bc, dB, dL, par.Lo, ref dx, ref dy);
                break;
            case ProjectionEnum.Guas3:
                // Zone number from the central meridian in degrees divided by 3, written to
                // par.Add before projecting; Lo = 117 degrees gives 39.
                par.Add = (int)Math.Round(par.Lo * 180 / Math.PI / 3);
                Gauss_Btox(ea, ef, par.PH, par.Bc, dB, dL, ref H, par.Lo, ref dx, ref dy);
                break;
            case ProjectionEnum.Web_Mecator:
                Web_Mecator_Btox(0.0, par.Lo, par.NF, par.EF, ea, dB, dL, ref dx, ref dy);
                break;
            case ProjectionEnum.Guass6:
                // Integer division after rounding: Lo = 117 degrees gives 120 / 6 = 20.
                par.Add = (int)Math.Round(par.Lo * 180 / Math.PI + 3) / 6;
                Gauss_Btox(ea, ef, par.PH, par.Bc, dB, dL, ref H, par.Lo, ref dx, ref dy);
                break;
            case ProjectionEnum.CassiniSoldner:
                CassiniSoldner cassini = new CassiniSoldner(par.Bo, par.Lo, ef, ea);
                cassini.TransformValue(dB, dL, ref dx, ref dy);
                break;
            case ProjectionEnum.Mecator:
                Mercator_Btox(ea, ef, par.PH, par.Bc, dB, dL, par.Bo, par.Lo, ref dx, ref dy);
                break;
            case ProjectionEnum.Lambert_1CCP:
                Lambert_CC1SP_Btox(ea, ef, par.Bo, par.Lo, par.Ko, dB, dL, ref dx, ref dy);
                break;
            case ProjectionEnum.Guass_Userdefine:
                Gauss_Btox(ea, ef, par.PH, par.Bc, dB, dL, ref H, par.Lo, ref dx, ref dy);
                break;
            case ProjectionEnum.Lambert_2CCP:
                Lambert_CC2SP_Btox(ea, ef, par.Bo, par.Lo, par.B1, par.B2, dB, dL, ref dx, ref dy);
                break;
            }

            // Mecator_Oblique, Mecator_Hotine_Oblique and Lambert_1CCP already pass Ko into their
            // routines.
            if (nModel != ProjectionEnum.Mecator_Oblique
                && nModel != ProjectionEnum.Mecator_Hotine_Oblique
                && nModel != ProjectionEnum.Lambert_1CCP
                && nModel != ProjectionEnum.Web_Mecator)
            {
                dx = dx * par.Ko;
                dy = dy * par.Ko;
            }

            // NF goes to dx and EF to dy, so dx is northing and dy easting; Web_Mecator passes
            // both offsets into its own routine instead.
            if (nModel != ProjectionEnum.Web_Mecator)
            {
                dx = dx + par.NF;
                dy = dy + par.EF;
            }

            // The flips come after the offsets, so the offsets are negated too: dx = 1000 with NF
            // = 500 becomes -1500 when bNorth is false.
            if (!bNorth)
                dx = -dx;
            if (!bEast)
                dy = -dy;

            if (IsEncrypted == 1)
                par.Encrypt(par.EncryptionPWD);
        }
    }
}
