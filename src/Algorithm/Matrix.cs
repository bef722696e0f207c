/*
 * Row-major dense real matrix with element-wise and product arithmetic, a pseudo-inverse built
 * from a one-sided Jacobi singular value decomposition, and a least-squares solver that applies
 * that pseudo-inverse. Element (i, j) lives at elements[i * numColumns + j], and every operation,
 * including the transpose and the rotations, indexes by that rule. Add, Multiply and Transpose
 * return new matrices and leave their operands unchanged. SetElement, Symmetric and CopyFrom
 * change the instance in place. GInvertUV hands its results to caller-supplied matrices through
 * CopyFrom, which replaces their shape as well as their contents.
 */
using System;

namespace Algorithm
{
    /// <summary>
    /// 矩阵类（按行存放的实矩阵）
    /// </summary>
    public class Matrix
    {
        private int numRows;
        private int numColumns;
        private double[] elements;
        /// <summary>
        /// Reported only by Eps; GInvertUV compares against its own eps argument.
        /// </summary>
        private double eps = 1e-15;

        /// <summary>
        /// 构造1×1矩阵
        /// </summary>
        public Matrix() : this(1, 1)
        {
        }

        /// <summary>
        /// 构造指定行列数的零矩阵
        /// </summary>
        public Matrix(int nRows, int nCols)
        {
            numRows = nRows;
            numColumns = nCols;
            elements = new double[nRows * nCols];
        }

        /// <summary>
        /// 以按行存放的数组构造矩阵
        /// </summary>
        public Matrix(int nRows, int nCols, double[] value) : this(nRows, nCols)
        {
            // Copies nRows * nCols values: a shorter array makes Array.Copy throw, and extra
            // trailing values are ignored.
            Array.Copy(value, elements, nRows * nCols);
        }

        /// <summary>
        /// 以二维数组构造矩阵
        /// </summary>
        public Matrix(double[,] value) : this(value.GetLength(0), value.GetLength(1))
        {
            for (int i = 0; i < numRows; i++)
                for (int j = 0; j < numColumns; j++)
                    elements[i * numColumns + j] = value[i, j];
        }

        /// <summary>
        /// 拷贝构造
        /// </summary>
        public Matrix(Matrix other) : this(other.numRows, other.numColumns, other.elements)
        {
        }

        /// <summary>
        /// 奇异值分解的精度
        /// </summary>
        public double Eps
        {
            get { return eps; }
        }

        /// <summary>
        /// 元素索引
        /// </summary>
        public double this[int row, int col]
        {
            get { return elements[row * numColumns + col]; }
        }

        /// <summary>
        /// 设置元素值
        /// </summary>
        public void SetElement(int nRow, int nCol, double value)
        {
            elements[nRow * numColumns + nCol] = value;
        }

        /// <summary>
        /// 获取元素值
        /// </summary>
        public double GetElement(int nRow, int nCol)
        {
            return elements[nRow * numColumns + nCol];
        }

        /// <summary>
        /// 按行存放的元素数组
        /// </summary>
        public double[] ToArray()
        {
            // Returns a copy, so writes to the array do not reach the matrix.
            return (double[])elements.Clone();
        }

        /// <summary>
        /// 转置矩阵
        /// </summary>
        public Matrix Transpose()
        {
            Matrix r = new Matrix(numColumns, numRows);
            // Element (i, j) becomes (j, i) of r, whose rows hold numRows entries; a 2×3 input
            // gives a 3×2 result.
            for (int i = 0; i < numRows; i++)
                for (int j = 0; j < numColumns; j++)
                    r.elements[j * numRows + i] = elements[i * numColumns + j];
            return r;
        }

        /// <summary>
        /// 矩阵加法
        /// </summary>
        public Matrix Add(Matrix other)
        {
            Matrix r = new Matrix(this);
            // Walks both flat arrays by index, so other must have the same shape; only its element
            // count is relied on here.
            for (int i = 0; i < elements.Length; i++)
                r.elements[i] += other.elements[i];
            return r;
        }

        /// <summary>
        /// 矩阵乘法
        /// </summary>
        public Matrix Multiply(Matrix other)
        {
            Matrix r = new Matrix(numRows, other.numColumns);
            for (int i = 0; i < numRows; i++)
                for (int j = 0; j < other.numColumns; j++)
                {
                    double s = 0;
                    // k runs over this matrix's columns, so other.numRows must equal numColumns; a
                    // 2×3 times a 3×4 gives a 2×4.
                    for (int k = 0; k < numColumns; k++)
                        s += elements[i * numColumns + k] * other.elements[k * other.numColumns + j];
                    r.elements[i * other.numColumns + j] = s;
                }
            return r;
        }

        /// <summary>
        /// 矩阵数乘
        /// </summary>
        public Matrix Multiply(double value)
        {
            Matrix r = new Matrix(this);
            for (int i = 0; i < elements.Length; i++)
                r.elements[i] *= value;
            return r;
        }

        public static Matrix operator +(Matrix m1, Matrix m2)
        {
            return m1.Add(m2);
        }

        public static Matrix operator *(Matrix m1, Matrix m2)
        {
            return m1.Multiply(m2);
        }

        public static Matrix operator *(Matrix m1, double value)
        {
            return m1.Multiply(value);
        }

        /// <summary>
        /// 对称化：对称元素取平均
        /// </summary>
        public void Symmetric()
        {
            // j is bounded by both the column and the row count, so a non-square matrix has only
            // its leading square block averaged. For a 2×3 matrix only (0,1) and (1,0) are
            // averaged.
            for (int i = 0; i < numRows; i++)
                for (int j = i + 1; j < numColumns && j < numRows; j++)
                {
                    double v = (elements[i * numColumns + j] + elements[j * numColumns + i]) / 2;
                    elements[i * numColumns + j] = v;
                    elements[j * numColumns + i] = v;
                }
        }

        /// <summary>
        /// 奇异值分解求广义逆：A = U·diag(s)·V'，广义逆存于mtxAP，U、V分别存于mtxU、mtxV；
        /// eps为分解的精度，为零的奇异值不计入广义逆
        /// </summary>
        public bool GInvertUV(Matrix mtxAP, Matrix mtxU, Matrix mtxV, double eps)
        {
            int m = numRows, n = numColumns;

            //单边Jacobi旋转正交化各列
            Matrix w = new Matrix(this);
            Matrix v = new Matrix(n, n);
            for (int i = 0; i < n; i++)
                v.elements[i * n + i] = 1;
            bool rotated = true;
            // At most 100 sweeps over all column pairs; the loop ends after the first sweep in
            // which no pair needed rotating.
            for (int sweep = 0; sweep < 100 && rotated; sweep++)
            {
                rotated = false;
                for (int p = 0; p < n - 1; p++)
                    for (int q = p + 1; q < n; q++)
                    {
                        double alpha = 0, beta = 0, gamma = 0;
                        for (int i = 0; i < m; i++)
                        {
                            double wp = w.elements[i * n + p], wq = w.elements[i * n + q];
                            alpha += wp * wp;
                            beta += wq * wq;
                            gamma += wp * wq;
                        }
                        // A pair counts as orthogonal when its dot product is within eps times the
                        // product of the column lengths. A zero-length column always passes,
                        // because both sides are then 0.
                        if (Math.Abs(gamma) <= eps * Math.Sqrt(alpha * beta))
                            continue;
                        rotated = true;
                        double zeta = (beta - alpha) / (2 * gamma);
                        // t is the smaller-magnitude root of t² + 2ζt − 1 = 0, the tangent of the
                        // angle that zeroes gamma. ζ = 0 is mapped to sign +1 because Math.Sign(0)
                        // is 0. Example: alpha = beta = 1 and gamma = 0.5 give ζ = 0, t = 1 and c
                        // = s = 1/√2, a 45° rotation.
                        double t = Math.Sign(zeta == 0 ? 1 : zeta) / (Math.Abs(zeta) + Math.Sqrt(1 + zeta * zeta));
                        double c = 1 / Math.Sqrt(1 + t * t), s = c * t;
                        Rotate(w, m, n, p, q, c, s);
                        Rotate(v, n, n, p, q, c, s);
                    }
            }

            double[] sv = new double[n];
            Matrix u = new Matrix(m, n);
            for (int j = 0; j < n; j++)
            {
                double norm = 0;
                for (int i = 0; i < m; i++)
                    norm += w.elements[i * n + j] * w.elements[i * n + j];
                // The column norms of the rotated w are the singular values, kept in column order
                // and not sorted. Dividing each column by its norm gives U, and a zero-norm column
                // stays zero in u.
                sv[j] = Math.Sqrt(norm);
                for (int i = 0; i < m && sv[j] > 0; i++)
                    u.elements[i * n + j] = w.elements[i * n + j] / sv[j];
            }
            Matrix ap = new Matrix(n, m);
            for (int j = 0; j < n; j++)
            {
                if (sv[j] == 0)
                    continue;
                // Builds A⁺ = V·diag(1/s)·Uᵀ as one rank-one term per column, giving an n×m
                // result; only a column whose norm is exactly 0 is left out.
                for (int i = 0; i < n; i++)
                    for (int k = 0; k < m; k++)
                        ap.elements[i * m + k] += v.elements[i * n + j] * u.elements[k * n + j] / sv[j];
            }
            mtxAP.CopyFrom(ap);
            mtxU.CopyFrom(u);
            mtxV.CopyFrom(v);
            return true;
        }

        /// <summary>
        /// Plane rotation of columns p and q of a rows×cols row-major matrix: new p = c·p − s·q,
        /// new q = s·p + c·q.
        /// </summary>
        private static void Rotate(Matrix a, int rows, int cols, int p, int q, double c, double s)
        {
            for (int i = 0; i < rows; i++)
            {
                double ap = a.elements[i * cols + p], aq = a.elements[i * cols + q];
                a.elements[i * cols + p] = c * ap - s * aq;
                a.elements[i * cols + q] = s * ap + c * aq;
            }
        }

        /// <summary>
        /// Takes other's shape and a copy of its array, so the two matrices do not share storage
        /// afterwards.
        /// </summary>
        internal void CopyFrom(Matrix other)
        {
            numRows = other.numRows;
            numColumns = other.numColumns;
            elements = (double[])other.elements.Clone();
        }
    }

    /// <summary>
    /// 线性方程组类
    /// </summary>
    public class LEquations
    {
        private Matrix mtxLECoef;
        private Matrix mtxLEConst;

        /// <summary>
        /// 以系数矩阵和常数矩阵构造方程组
        /// </summary>
        public LEquations(Matrix mtxCoef, Matrix mtxConst)
        {
            // Keeps the references, not copies; later changes to either matrix affect the next
            // solve.
            mtxLECoef = mtxCoef;
            mtxLEConst = mtxConst;
        }

        /// <summary>
        /// 广义逆法求最小二乘解，解存于mtxResult
        /// </summary>
        public bool GetRootsetGinv(Matrix mtxResult, Matrix mtxAP, Matrix mtxU, Matrix mtxV, double eps)
        {
            // Fills mtxAP, mtxU and mtxV as side results, then computes the solution A⁺·b. For an
            // m×n coefficient matrix and m×k constants that is n×k, and mtxResult takes that
            // shape.
            if (!mtxLECoef.GInvertUV(mtxAP, mtxU, mtxV, eps))
                return false;
            mtxResult.CopyFrom(mtxAP * mtxLEConst);
            return true;
        }
    }
}
