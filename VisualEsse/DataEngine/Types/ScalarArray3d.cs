/*
 * Wraps a double[width,height,depth] grid as a three-dimensional scalar array; each size is read
 * from the array's own dimensions, and Data exposes the storage itself.
 */
namespace VisualEsse.DataEngine.Types
{
    public class ScalarArray3d :
        IDirectAccessScalarArray3d
    {
        #region Public interfaces

        public ScalarArray3d( int width, int height, int depth )
        {   data = new double[width,height,depth];
        }

        /// <summary>
        /// Keeps the passed array by reference, so the caller and this instance share its elements.
        /// </summary>
        public ScalarArray3d( double[,,] data )
        {   this.data = data;
        }

        #endregion

        #region Public properties

        public int Width
        {   get { return data.GetLength(0); }
        }

        public int Height
        {   get { return data.GetLength(1); }
        }

        public int Depth
        {   get { return data.GetLength(2); }
        }

        public double this[int i, int j, int k]
        {   get { return data[i,j,k]; } set { data[i,j,k] = value; }
        }

        public double[,,] Data
        {   get { return data; }
        }

        #endregion

        #region Data

        private double[,,]    data;

        #endregion
    }
}
