/*
 * Tracks which lambda parameters an expression node depends on, plus a freely settable hash value.
 * Both AddIfNotExist overloads use binary search to skip names already present and insert new ones
 * at their sorted position, so IsIndependent and DependsOnParameters see a name-ordered list with
 * no repeated names.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Collections.ObjectModel;

namespace Dart
{
    public class ExpressionNodeExtension
    {

        private int hash;
        
        public int Hash
        {
            get { return hash; }
            set { hash = value; }
        }

        
        public bool IsIndependent
        {
            get
            {
                return parameters.Count == 0;
            }
        }


        public ReadOnlyCollection<ParameterExpression> DependsOnParameters
        {
            get { return parameters.AsReadOnly(); }
        }

        
        private class ParameterComparer : IComparer<ParameterExpression>
        {
            public static readonly ParameterComparer Comparer = new ParameterComparer();

            public int Compare (ParameterExpression x, ParameterExpression y)
            {
                // Ordering is by Name, so two distinct ParameterExpression objects with equal
                // names count as one entry.
                return String.Compare(x.Name, y.Name);
            }
        }

        
        public void AddIfNotExist(ReadOnlyCollection<ParameterExpression> np)
        {
            foreach (ParameterExpression p in np)
            {
                int index = parameters.BinarySearch(p, ParameterComparer.Comparer);
                if (index < 0)
                {
                    // When the name is absent, BinarySearch returns the bitwise complement of the
                    // insertion point. For [a, c] and a new b it returns -2, and ~(-2) = 1 puts b
                    // between them.
                    parameters.Insert(~index, p);
                }
            }
            
        }
        
        public void AddIfNotExist(ParameterExpression p)
        {
            int index = parameters.BinarySearch(p, ParameterComparer.Comparer);
            if (index < 0)
            {
                parameters.Insert(~index, p);
            }
        }
        
        

        private List<ParameterExpression> parameters = new List<ParameterExpression>();
    }
}
