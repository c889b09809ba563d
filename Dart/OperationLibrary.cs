using System;
using System.Collections.Generic;
using System.Reflection;
using Dart.Parsing;

namespace Dart
{
    /// <summary>
    /// The operations of the language: public static methods marked with [OperationName]
    /// in classes marked with [OperationContainer]. Names are case-insensitive.
    /// </summary>
    public class OperationLibrary
    {
        private Dictionary<string, List<MethodInfo>> methods =
            new Dictionary<string, List<MethodInfo>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Adds the operations of every exported operation container of an assembly
        /// </summary>
        /// <param name="assembly">An assembly to scan</param>
        public void AddMethods(Assembly assembly)
        {
            foreach (Type type in assembly.GetExportedTypes())
            {
                if (!type.IsClass || type.GetCustomAttributes(typeof(OperationContainerAttribute), false).Length == 0)
                    continue;
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    foreach (OperationNameAttribute attr in method.GetCustomAttributes(typeof(OperationNameAttribute), false))
                    {
                        List<MethodInfo> list;
                        if (!methods.TryGetValue(attr.Name, out list))
                        {
                            list = new List<MethodInfo>();
                            methods.Add(attr.Name, list);
                        }
                        list.Add(method);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the operation that takes arguments of the given types; generic operations are closed
        /// </summary>
        public MethodInfo GetMethod(string name, Type[] argTypes)
        {
            return GetMethod(name, null, argTypes);
        }

        /// <summary>
        /// Returns the operation that takes arguments of the given types. When several match,
        /// the one whose result (or result's element) is of the element type is preferred.
        /// </summary>
        /// <param name="name">Operation name</param>
        /// <param name="elementType">Expected element type of the result, or null</param>
        /// <param name="argTypes">Argument types</param>
        public MethodInfo GetMethod(string name, Type elementType, Type[] argTypes)
        {
            List<MethodInfo> list;
            MethodInfo found = null;
            if (methods.TryGetValue(name, out list))
            {
                foreach (MethodInfo method in list)
                {
                    MethodInfo closed = Close(method, argTypes);
                    if (closed != null && (found == null ||
                        elementType != null && !HasElementType(found, elementType) && HasElementType(closed, elementType)))
                        found = closed;
                }
            }
            if (found == null)
                throw new ArgumentException(String.Format("Operation {0} taking ({1}) not found",
                    name, String.Join<Type>(", ", argTypes)));
            return found;
        }

        private static MethodInfo Close(MethodInfo method, Type[] argTypes)
        {
            ParameterInfo[] parameters = method.GetParameters();
            if (!method.IsGenericMethodDefinition)
            {
                if (parameters.Length != argTypes.Length)
                    return null;
                for (int i = 0; i < parameters.Length; i++)
                    if (parameters[i].ParameterType != argTypes[i])
                        return null;
                return method;
            }
            TypeMatcher tm = new TypeMatcher(method.GetGenericArguments());
            if (!tm.Match(parameters, argTypes) || Array.IndexOf(tm.ActualTypes, null) >= 0)
                return null;
            return method.MakeGenericMethod(tm.ActualTypes);
        }

        private static bool HasElementType(MethodInfo method, Type elementType)
        {
            Type type = method.ReturnType;
            return (type.IsArray ? type.GetElementType() : type) == elementType;
        }
    }
}
