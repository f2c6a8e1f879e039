// Stand-in for the LSQR least-squares library that AuxFunctions.cs calls (LSqrSparseMatrix,
// LSqrDll.DoLSqr); that library is not served here. It solves min ||A x - b|| by handing on to
// MathNet.Numerics (QR decomposition of the dense matrix).
using MathNet.Numerics.LinearAlgebra;

internal class LSqrSparseMatrix
{
    internal Matrix<double> Matrix { get; private set; }

    public static LSqrSparseMatrix FromDenseMatrix(double[,] a)
    {
        return new LSqrSparseMatrix { Matrix = Matrix<double>.Build.DenseOfArray(a) };
    }

    public static LSqrSparseMatrix TransposeFromDenseMatrix(double[,] a)
    {
        return new LSqrSparseMatrix { Matrix = Matrix<double>.Build.DenseOfArray(a).Transpose() };
    }
}

internal static class LSqrDll
{
    /// <summary>Least-squares solution x[nCols] of A x = b; AT and the iteration limit are not needed by a direct solve.</summary>
    public static double[] DoLSqr(int nCols, LSqrSparseMatrix A, LSqrSparseMatrix AT, double[] b, int maxIterations)
    {
        return A.Matrix.QR().Solve(Vector<double>.Build.DenseOfArray(b)).ToArray();
    }
}
