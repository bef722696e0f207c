/*
 * Fits a surface to the differences Z − H of a set of points and returns its parameters.
 * GetHFixPar is the entry point: for the Pane model with two points it first adds a third point,
 * then hands the array to one of four fit routines. It rejects any result holding NaN parameters.
 * CurveFit moves the points so the last one is the origin, then repeats a least-squares quadratic
 * fit with unit weights. It reports rms, sigma and the covariance matrix D.
 */
using System;
using System.Collections.Generic;
namespace QUADATIA.CoordLib
{
    /// <summary>
	/// 坐标类
	/// </summary>
	public partial class Coord
	{
		#region 方法      
		/// <summary>
		/// 曲面拟合（平移至末点后迭代平差）
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static ZHDHFixPar CurveFit(QUADATIACalusH[] pXYZArray, ref double rms, ref double sigma, ref Algorithm.Matrix D)
		{
			pXYZArray = (QUADATIACalusH[])pXYZArray.Clone();	//在副本上平移，不改动调用者的点
			int n = pXYZArray.Length;
			double[] x = new double[6];
			// The last point becomes the origin; x0 and y0 are returned in the parameters so the
			// same shift can be applied when evaluating.
			double x0 = pXYZArray[n - 1].X;
			double y0 = pXYZArray[n - 1].Y;
			for (int i = 0; i < n; i++)
			{
				pXYZArray[i].X = pXYZArray[i].X - x0;
				pXYZArray[i].Y = pXYZArray[i].Y - y0;
			}
			Algorithm.Matrix dx = new Algorithm.Matrix(n, 1);
			Algorithm.Matrix q = new Algorithm.Matrix(0, 0);
			double m0 = 0;
			double s0 = 0;
			List<Algorithm.Matrix> weights = new List<Algorithm.Matrix>();
			// Every weight is 1, so m0 and s0 sum the same squares and differ only in their
			// divisors.
			for (int i = 0; i < n; i++)
			{
				Algorithm.Matrix p = new Algorithm.Matrix(1, 1);
				p.SetElement(0, 0, 1);
				weights.Add(p);
			}
			long count = 0;
			do
			{
				Algorithm.Matrix nbb = new Algorithm.Matrix(6, 6);
				Algorithm.Matrix w = new Algorithm.Matrix(6, 1);
				Algorithm.Matrix u = new Algorithm.Matrix(6, 1);
				Algorithm.Matrix b = new Algorithm.Matrix(1, 6);
				Algorithm.Matrix l = new Algorithm.Matrix(1, 1);
				m0 = 0;
				s0 = 0;
				for (int i = 0; i < n; i++)
				{
					double px = pXYZArray[i].X;
					double py = pXYZArray[i].Y;
					// Design row is [1, x, y, x², y², xy]; a shifted point (2, 3) gives [1, 2, 3,
					// 4, 9, 6]. The misclosure l is Z − H minus the current fit, so dx is a
					// correction to x.
					b.SetElement(0, 0, 1);
					b.SetElement(0, 1, px);
					b.SetElement(0, 2, py);
					b.SetElement(0, 3, px * px);
					b.SetElement(0, 4, py * py);
					b.SetElement(0, 5, px * py);
					double fit = 0;
					for (int k = 0; k < 6; k++)
						fit += b.GetElement(0, k) * x[k];
					l.SetElement(0, 0, pXYZArray[i].Z - pXYZArray[i].H - fit);
					m0 += l.Transpose().Multiply(l).GetElement(0, 0);
					s0 += l.Transpose().Multiply(weights[i]).Multiply(l).GetElement(0, 0);
					nbb = nbb.Add(b.Transpose().Multiply(weights[i]).Multiply(b));
					w = w.Add(b.Transpose().Multiply(weights[i]).Multiply(l));
					u = u.Add(b.Transpose().Multiply(l));
				}
				Algorithm.Matrix normal = new Algorithm.Matrix(nbb);
				Algorithm.Matrix ap = new Algorithm.Matrix();
				Algorithm.Matrix mu = new Algorithm.Matrix();
				Algorithm.Matrix mv = new Algorithm.Matrix();
				// If the generalized inverse fails, q keeps the value from the previous pass,
				// which starts as 0×0.
				if (normal.GInvertUV(ap, mu, mv, mv.Eps))
					q = ap;
				dx = q.Multiply(w);
				// s0 becomes lᵀPl − wᵀdx over the redundancy n − 6; with 10 points it divides by
				// 4, and with exactly 6 it is set to 0.
				s0 -= w.Transpose().Multiply(dx).GetElement(0, 0);
				if (n - 6 != 0)
					s0 = Math.Sqrt(s0 / (n - 6));
				else
					s0 = 0;
				m0 -= u.Transpose().Multiply(dx).GetElement(0, 0);
				m0 = Math.Sqrt(m0 / n);
				// D scales the cofactor matrix q by sigma squared.
				D = q.Multiply(s0 * s0);
				for (int k = 0; k < 6; k++)
					x[k] = x[k] + dx.GetElement(k, 0);
				count++;
			}
			// Stops after 10 passes, or once the constant term's correction is at most 0.005 and
			// every other correction is at most 1e-7.
			while (count < 10 &&
				(Math.Abs(dx.GetElement(0, 0)) > 0.005 ||
				Math.Abs(dx.GetElement(1, 0)) > 1e-07 ||
				Math.Abs(dx.GetElement(2, 0)) > 1e-07 ||
				Math.Abs(dx.GetElement(3, 0)) > 1e-07 ||
				Math.Abs(dx.GetElement(4, 0)) > 1e-07 ||
				Math.Abs(dx.GetElement(5, 0)) > 1e-07));
			rms = m0;
			sigma = s0;
			ZHDHFixPar par = new ZHDHFixPar();
			par.A = x[0];
			par.B = x[1];
			par.C = x[2];
			par.D = x[3];
			par.E = x[4];
			par.F = x[5];
			par.X0 = x0;
			par.Y0 = y0;
			return par;
		}

		/// <summary>
		/// 求取高程拟合参数
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static bool GetHFixPar(QUADATIACalusH[] pXYZArray, HFixEnum Model, ref ZHDHFixPar par, ref Algorithm.Matrix D, ref double rms, ref double sigma)
		{
			try
			{
				// With only two points, a third is built at the first point's distance from the
				// second, in the direction of the line's azimuth plus π/2. Its Z and H are the
				// means of the two points.
				if (Model == HFixEnum.Pane && pXYZArray.Length == 2)
				{
					QUADATIACalusH pXYZ0 = pXYZArray[0];
					QUADATIACalusH pXYZ1 = pXYZArray[pXYZArray.Length - 1];
					double dx = pXYZ1.X - pXYZ0.X;
					double dy = pXYZ1.Y - pXYZ0.Y;
					// Angle from the x axis, placed in its quadrant by the signs of dx and dy. For
					// example dx = 3, dy = 0 gives 0, so the third point lies at (X0, Y0 + 3).
					double azimuth = Math.Atan(Math.Abs(dy) / Math.Abs(dx));
					if (dx >= 0 && dy >= 0)
					{
					}
					else if (dx >= 0 && dy <= 0)
					{
						azimuth = 2 * Math.PI - azimuth;
					}
					else if (dx <= 0 && dy >= 0)
					{
						azimuth = Math.PI - azimuth;
					}
					else if (dx <= 0 && dy <= 0)
					{
						azimuth = azimuth + Math.PI;
					}
					if (azimuth >= Math.PI * 2)
						azimuth = azimuth - Math.PI * 2;
					if (azimuth < 0)
						azimuth = azimuth + Math.PI * 2;
					double distance = Math.Sqrt(dy * dy + dx * dx);
					double perpendicular = azimuth - Math.PI / 2 + Math.PI;
					if (perpendicular >= Math.PI * 2)
						perpendicular = perpendicular - Math.PI * 2;
					if (perpendicular < 0)
						perpendicular = perpendicular + Math.PI * 2;
					QUADATIACalusH pXYZ2 = new QUADATIACalusH();
					pXYZ2.Z = (pXYZ0.Z + pXYZ1.Z) / 2;
					pXYZ2.H = (pXYZ0.H + pXYZ1.H) / 2;
					pXYZ2.X = pXYZ0.X + distance * Math.Cos(perpendicular);
					pXYZ2.Y = pXYZ0.Y + distance * Math.Sin(perpendicular);
					pXYZArray = new QUADATIACalusH[3] { pXYZ0, pXYZ1, pXYZ2 };
				}
				// A model value not listed here leaves par as the caller passed it in.
				switch (Model)
				{
					case HFixEnum.Constant:
						par = ConstantFit(pXYZArray, ref rms, ref sigma, ref D);
						break;
					case HFixEnum.Pane:
						par = GenerateSplineFittingPar(pXYZArray, ref rms, ref sigma, ref D);
						break;
					case HFixEnum.Curve:
						par = CurveFit(pXYZArray, ref rms, ref sigma, ref D);
						break;
					case HFixEnum.OneStep:
						par = GetHFixParPolyCurve(pXYZArray, ref rms, ref sigma, ref D);
						break;
				}
				// A NaN parameter resets par to a new instance and reports failure.
				if (double.IsNaN(par.A) ||
					double.IsNaN(par.B) ||
					double.IsNaN(par.C) ||
					double.IsNaN(par.D) ||
					double.IsNaN(par.E) ||
					double.IsNaN(par.F))
				{
					par = new ZHDHFixPar();
					return false;
				}
				return true;
			}
			catch (Exception e)
			{
				// Any exception during fitting is reported as false.
				return false;
			}
		}
		#endregion 方法
	}
}
