/*
 * Provides array length operations under two names, getlength and length, and each returns the
 * array's own Length or GetLength(dimension) unchanged.
 */
namespace Dart.Opt
{
    /// <summary>
    /// Array lengths: getlength (the typed builder's name) and length (the language's name)
    /// </summary>
    [OperationContainer]
    public static class GenericGetLength
    {
        [OperationName("getlength")]
        public static int GetLength<T>(T[] array)
        {
            return array.Length;
        }

        [OperationName("getlength")]
        public static int GetLength<T>(T[,] array, int dimension)
        {
            // dimension 0 counts rows and 1 counts columns; any other value throws
            // IndexOutOfRangeException.
            return array.GetLength(dimension);
        }

        [OperationName("length")]
        public static int length<T>(T[] array)
        {
            return array.Length;
        }

        [OperationName("length")]
        public static int length<T>(T[] array, int dimension)
        {
            // A one-dimensional array accepts only dimension 0 here.
            return array.GetLength(dimension);
        }

        [OperationName("length")]
        public static int length<T>(T[,] array, int dimension)
        {
            return array.GetLength(dimension);
        }

        [OperationName("length")]
        public static int length<T>(T[,,] array, int dimension)
        {
            return array.GetLength(dimension);
        }
    }
}
