/*
 * Wraps a double[width,height] grid as a scalar 2D array with direct access to its storage. It
 * also adds static helpers that find the value range and do bilinear interpolation over any
 * IScalarArray2d. Width is the first dimension and Height the second, indexed as [i,j].
 */
using System;
using System.Diagnostics;

namespace VisualEsse.DataEngine.Types
{
    public class ScalarArray2d :
        IDirectAccessScalarArray2d
    {
        #region Public interfaces

        public ScalarArray2d( int width, int height )
        {   data = new double[width,height];
        }

        /// <summary>
        /// Keeps the given array by reference, so writes through the indexer change the caller's
        /// array.
        /// </summary>
        public ScalarArray2d( double[,] data )
        {   this.data = data;
        }

        /// <summary>
        /// Fills a new array element by element through the source's indexer, so this instance gets
        /// separate storage.
        /// </summary>
        public ScalarArray2d( IScalarArray2d array2d )
        {   data = new double[array2d.Width,array2d.Height];
            for ( int i = 0; i < array2d.Width; ++i )
            {   for ( int j = 0; j < array2d.Height; ++j )
                {   data[i,j] = array2d[i,j];
                }
            }
        }

        /// <summary>
        /// Shares the source's Data array instead of copying it; an argument whose static type is
        /// IDirectAccessScalarArray2d picks this overload over the copying one.
        /// </summary>
        public ScalarArray2d( IDirectAccessScalarArray2d array2d )
        {   data = array2d.Data;
        }

        public static void GetMaxMin( IScalarArray2d data,
            out double max, out double min )
        {   min = Double.MaxValue;
            max = Double.MinValue;
            for ( int i = 0; i < data.Width; ++i )
            {   for ( int j = 0; j < data.Height; ++j )
                {   if ( data[i,j] < min ) min = data[i,j];
                    if ( data[i,j] > max ) max = data[i,j];
                }
            }
        }

        public static double Interpolate( IScalarArray2d data,
            double alpha, double beta, int i, int j )
        {   Debug.Assert(
                i >= 0 && i < data.Width-1 &&
                j >= 0 && j < data.Height-1 );
            // Blends the cell's four corners bilinearly, with alpha weighting i+1 and beta
            // weighting j+1; for example, alpha=0.25 and beta=0 give
            // 0.75*data[i,j]+0.25*data[i+1,j].
            return
                data[i  ,j  ]*(1.0-alpha)*(1.0-beta)+
                data[i+1,j  ]    *alpha  *(1.0-beta)+
                data[i  ,j+1]*(1.0-alpha)*    beta  +
                data[i+1,j+1]    *alpha  *    beta  ;
        }

        #endregion

        #region Public properties

        public int Width
        {   get { return data.GetLength(0); }
        }

        public int Height
        {   get { return data.GetLength(1); }
        }

        public double this[int i, int j]
        {   get { return data[i,j]; } set { data[i,j] = value; }
        }

        public double[,] Data
        {   get { return data; }
        }
        #endregion

        #region Data

        private double[,]    data;

        #endregion
    }
}
