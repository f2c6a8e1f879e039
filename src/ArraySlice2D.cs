/*
 * Lets one row of a two-dimensional array be read and written through a one-dimensional indexer.
 * Slice builds the view, which holds a reference to the array itself, so writes land in it.
 */
namespace SolmeMex
{
    static class ArraySliceExt
    {
        public static ArraySlice2D<T> Slice<T>(this T[,] arr, int firstDimension)
        {
            return new ArraySlice2D<T>(arr, firstDimension);
        }
    }

    class ArraySlice2D<T>
    {
        readonly T[,] arr;
        readonly int firstDimension;

        public int Length { get => length; }

        readonly int length;

        public ArraySlice2D(T[,] arr, int firstDimension)
        {
            this.arr = arr;
            this.firstDimension = firstDimension;
            // Size of the second dimension, which is the row length.
            this.length = arr.GetUpperBound(1) + 1;
        }

        public T this[int index]
        {
            get { return arr[firstDimension, index]; }
            set { arr[firstDimension, index] = value; }
        }
    }
}
