/*
 * Holds a grid of Vector2d values as a two-dimensional vector array, with Width and Height taken
 * from the first and second dimensions and Data exposing the storage directly.
 */
namespace VisualEsse.DataEngine.Types
{
    public class Vector2dArray2d :
        IDirectAccessVector2dArray2d
    {
        #region Public interfaces

        public Vector2dArray2d( int width, int height )
        {   data = new Vector2d[width,height];
        }

        public Vector2dArray2d( Vector2d[,] data )
        {   this.data = data;
        }

        /// <summary>
        /// Fills a new array of the same size from the source's indexer.
        /// </summary>
        public Vector2dArray2d( IVector2dArray2d array2d )
        {   data = new Vector2d[array2d.Width,array2d.Height];
            for ( int i = 0; i < array2d.Width; ++i )
            {   for ( int j = 0; j < array2d.Height; ++j )
                {   data[i,j] = array2d[i,j];
                }
            }
        }

        /// <summary>
        /// Reuses the source's Data array, so both objects see the same elements; this overload is
        /// chosen when the argument's static type is IDirectAccessVector2dArray2d.
        /// </summary>
        public Vector2dArray2d( IDirectAccessVector2dArray2d array2d )
        {   data = array2d.Data;
        }

        #endregion

        #region Public properties

        public int Width
        {   get { return data.GetLength(0); }
        }

        public int Height
        {   get { return data.GetLength(1); }
        }

        public Vector2d[,] Data
        {   get { return data; }
        }

        public Vector2d this[int i, int j]
        {   get { return data[i,j]; } set { data[i,j] = value; }
        }

        #endregion

        #region Data

        private Vector2d[,]    data;

        #endregion
    }
}
