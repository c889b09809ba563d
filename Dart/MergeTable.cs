using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using Dart.Parsing;

namespace Dart
{
    /// <summary>
    /// Contents and logic related to the merge optimization approach
    /// </summary>
    public class MergeTable
    {
        private Dictionary<String, List<OptimizationEntry>> table;

        public MergeTable()
        {
            table = new Dictionary<string, List<OptimizationEntry>>();
        }

        public int OptimizationsCount
        {
            get { return table.Count; }
        }

        /// <summary>
        /// Adds every exported class inside an assembly that has [OptimizationContainer] attribute,
        /// skipping the methods that are not proper optimization operations (have no [OptimizationForPair])
        /// </summary>
        /// <param name="assembly">An assembly to scan</param>
        /// <returns>Number of added operation pairs</returns>
        public int AddOptimizationPairs(Assembly assembly)
        {
            Type[] types = assembly.GetExportedTypes();
            int initialCount = this.table.Keys.Count ;
            foreach (Type type in types)
            {
                if (type.IsClass)
                {
                    try
                    {
                        this.AddOptimizationPairs(type);
                    }
                    catch (Exception)
                    {
                        // skip all things that are not true OptimizationContainers
                    }
                }
            }
            return (this.table.Keys.Count - initialCount); 
        }

        /// <summary>
        /// Adds all methods from a valid opitmization container to the merge table
        /// </summary>
        /// <param name="container">A type candidate (must be a class)</param>
        /// <returns>Number of operation pairs newly added to the table</returns>
        public int AddOptimizationPairs(Type container)
        {
            if (!container.IsClass)
                throw new ApplicationException("Type must be a class to be added to merge table");
            if (container.GetCustomAttributes(typeof(OptimizationContainerAttribute), false).Length == 0)
                throw new ApplicationException("Class must have an OptimizationContainer attribute to be added to merge table");

            MethodInfo[] methods = container.GetMethods();
            int initialCount = this.table.Keys.Count;
            foreach (MethodInfo method in methods)
            {
                try
                {
                    this.AddOptimizationPair(method);
                }
                catch (Exception e)
                {
                    // just skip the methods that do not match the requirements
                }
            }
            return (this.table.Keys.Count - initialCount); 
        }

        /// <summary>
        /// Adds a method to the table if it is a viable optimization operation (has [OptimizationForPair] attribute),
        /// throws otherwise
        /// </summary>
        /// <param name="optimizationMethod"></param>
        public void AddOptimizationPair(MethodInfo optimizationMethod)
        {
            Object[] attributes = optimizationMethod.GetCustomAttributes(typeof(OptimizationForPairAttribute), true);
            if(attributes.Length == 0 )
                throw new ApplicationException("Method isn't a merge optimization operation!");
            foreach (OptimizationForPairAttribute opFor in attributes)
            {
                OptimizationEntry entry = new OptimizationEntry(opFor, optimizationMethod);
                List<OptimizationEntry> entriesList;
                String opKey = MakeKey(opFor.OuterOperationName, opFor.InnerOperationName);
                // create list of entries for the particular pair if there is not one
                if (!this.table.TryGetValue(opKey, out entriesList))
                {
                    entriesList = new List<OptimizationEntry>();
                    this.table.Add(opKey, entriesList);
                }
                entriesList.Add(entry);
            }
        }

        /// <summary>
        /// Returns an opitmization for a pair of operations
        /// </summary>
        /// <param name="opA">An outer operation</param>
        /// <param name="opB">An inner operation</param>
        /// <returns>Optimized version of the opA operation</returns>
        public MethodInfo GetOptimizationForPair(MethodInfo opA, MethodInfo opB)
        {
            List<OptimizationEntry> entries = this.table[this.MakeKey(opA.Name, opB.Name)];
            MethodInfo optimizationMethod;
            foreach (OptimizationEntry entry in entries)
            {
                try
                {
                    optimizationMethod = entry.GetOptimization(opA, opB);
                    return optimizationMethod;
                }
                catch (Exception ex)
                {
                    // skip any optimizations on error and try to find one on next turn
                }
            }
            // if nothing returned finending an optimization method let's give up
            throw new Exception("Optimization is not found for proposed operations");
        }

        private String MakeKey(String opA, String opB)
        {
            return opA.ToLower() + "/" + opB.ToLower();
        }

        private struct OptimizationEntry
        {
            private OptimizationForPairAttribute op;
            private MethodInfo optimized;

            public OptimizationEntry(OptimizationForPairAttribute op, MethodInfo optimized)
            {
                this.op = op;
                this.optimized = optimized;
            }

            public MethodInfo GetOptimization(MethodInfo operationA, MethodInfo operationB)
            {
                ParameterInfo[] optimizedParams = this.optimized.GetParameters();
                ParameterInfo[] aParams = operationA.GetParameters();
                ParameterInfo[] bParams = operationB.GetParameters();

                // Check that the paramer list sizes match
                int newBcount = optimizedParams.Length - this.op.OuterArgumentsCount + 1;
                if (newBcount != bParams.Length || this.op.OuterArgumentsCount != aParams.Length)
                    throw new Exception("This optimization is not suitable for proposed operations");
                // check that the parameter that we pass to the inner oepration is the corret type
                if (aParams[this.op.IndexOfInnerOperation].ParameterType != operationB.ReturnType)
                    throw new Exception("This optimization is not suitable for proposed operations");

                // Let's prepare new signature for the optimized function
                Type[] newParams = new Type[optimizedParams.Length];
                int i = 0;
                for (; i < this.op.IndexOfInnerOperation; i++)
                {
                    newParams[i] = aParams[i].ParameterType;
                }
                int j;
                for (j = 0; j < newBcount; j++)
                {
                    newParams[i] = bParams[j].ParameterType;
                    i++;
                }
                // add the rest of the parameters
                int k = this.op.IndexOfInnerOperation + 1;
                while (i < optimizedParams.Length)
                {
                    newParams[i] = aParams[k].ParameterType;
                    i++;
                    k++;
                }

                MethodInfo result;

                // if the method takes generic arguments let's try to resolve these using our parameter list and operations' generics
                if (this.optimized.IsGenericMethod)
                {
                    // let's try to match the types of the parameters that we've got with the parameters from the optimized method
                    TypeMatcher tm = new TypeMatcher(optimized.GetGenericArguments());
                    if (!tm.Match(optimizedParams, newParams))
                        throw new Exception("This optimization is not suitable for proposed operations");

                    // hopefully this will work!
                    result = this.optimized.MakeGenericMethod(tm.ActualTypes);

                    // and since we will possibly get another list of parameters from mere mortals we will need to look them up again ...
                    optimizedParams = result.GetParameters();
                }
                else
                {
                    result = this.optimized;
                }

                // check that the return type of the optimized method matches
                if (result.ReturnType != operationA.ReturnType)
                    throw new Exception("Optimization's return type differs from the original operation's return type");
                // finally do a check for equality (the generic types should be resolved by this time)
                for (int pi = 0; pi < optimizedParams.Length; pi++)
                {
                    if (optimizedParams[pi].ParameterType != newParams[pi])
                        throw new Exception("Parameters do not match");
                }

                return result;
            }
        }
    }

    /// <summary>
    /// All optimization containers must have these attribute, in opposite case the code won't be recognized as such
    /// in runtime.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class,
                    AllowMultiple = false, // one is enough
                    Inherited = true)]   // might inherit to avoid subclassing violations in .NET
    public class OptimizationContainerAttribute : Attribute
    {
        public OptimizationContainerAttribute()
            : base()
        {
        }
    }

    /// <summary>
    /// [OptimizationForPair] attribute marks methods as some of the many optimization 
    /// procedures used in operation merging. Additional information about arguments and
    /// operations involved is provided to match the methods with the right pairs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, // can be attached only to methods - the operations
                                   AllowMultiple = true)] // each one adds the method for its pair
    public class OptimizationForPairAttribute : Attribute
    {
        // the number of arguments that outer operation takes
        private int argCountA;
        // where is the inner operation placed within the argument stack
        private int argBPos;

        private string opA;
        private string opB;

        /// <summary>
        /// Creates a new OperationPairs attribute according to the pair of operation names specified.
        /// If more than one overload has the same name the user must specify concrete overload to bind the optimization method
        /// to.
        /// </summary>
        /// <param name="operationA">Outer operation name</param>
        /// <param name="operationB">Inner operation name</param>
        /// <param name="argCountA">Count of arguments that outer operation takes</param>
        /// <param name="argBPosition">Where is the inner operation placed when invoked within the parameter list</param>
        public OptimizationForPairAttribute(String operationA, String operationB, int argCountA, int argBPosition)
            : base()
        {
            opA = operationA;
            opB = operationB;
            this.argBPos = argBPosition;
            this.argCountA = argCountA;
        }

        public int OuterArgumentsCount
        {
            get { return this.argCountA; }
            set { this.argCountA = value; }
        }

        public int IndexOfInnerOperation
        {
            get { return this.argBPos; }
            set { this.argBPos = value; }
        }

        public string OuterOperationName
        {
            get { return this.opA; }
            set { this.opA = value; }
        }

        public string InnerOperationName
        {
            get { return this.opB; }
            set { this.opB = value; }
        }
    }
}
