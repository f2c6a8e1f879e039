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
        var y = Vector<double>.Build.DenseOfArray(b);
        if (A.Matrix.RowCount >= nCols)
            return A.Matrix.QR().Solve(y).ToArray();
        // QR needs at least as many rows as columns; fewer rows get the minimum-norm solution, as
        // LSQR gives (0 for a zero matrix).
        var svd = A.Matrix.Svd();
        var x = Vector<double>.Build.Dense(nCols);
        for (int i = 0; i < svd.S.Count; i++)
            if (svd.S[i] > 1e-12 * svd.S[0])
                x += svd.VT.Row(i) * (svd.U.Column(i) * y / svd.S[i]);
        return x.ToArray();
    }
}
