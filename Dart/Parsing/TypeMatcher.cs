/*
 * Decides whether parameter types accept given argument types, binding each listed generic
 * parameter to the concrete type it meets. Match walks the types pairwise and recurses into
 * generic type arguments and array element types. genValues keeps the first binding for each
 * generic parameter, and later occurrences must equal it. Bindings persist across calls and are
 * not undone when a match fails; ActualTypes exposes them, with null for unbound entries.
 */
using System;
using System.Reflection;

namespace Dart.Parsing
{
    public class TypeMatcher
    {

        public TypeMatcher(System.Type[] genericArguments)
        {
            genArgs = genericArguments;
            genValues = new Type[genArgs.Length];
        }


        public Type[] ActualTypes
        {
            get { return genValues; }
        }

        
        public bool Match(ParameterInfo[] parameters, System.Type[] argTypes)
        {
            Type[] parTypes = new Type[parameters.Length];

            for (int i = 0; i < parameters.Length; i++)
            {
                parTypes[i] = parameters[i].ParameterType;
            }

            return Match(parTypes, argTypes);
        }

        
        public bool Match(System.Type[] parTypes, System.Type[] argTypes)
        {
            if (parTypes.Length != argTypes.Length)
            {
                return false;
            }

            for (int i = 0; i < parTypes.Length; i++)
            {
                if (!Match(parTypes[i], argTypes[i]))
                {
                    return false;
                }
            }
            
            return true;
        }

        
        public bool Match(Type parType, Type argType)
        {
            
            if (parType == argType)
            {
                return true;
            }
            // Generic types are paired by Name, which includes the arity. Expression<Func<T,T,T>>
            // against Expression<Func<int,int,int>> recurses twice, binds T to int at the first
            // position, then checks the other two positions against that binding.
            if (parType.Name == argType.Name && parType.ContainsGenericParameters)
            {
                return Match(parType.GetGenericArguments(), argType.GetGenericArguments());
            }

            if (parType.IsArray && argType.IsArray)
            {
                // Arrays match here only at equal rank, so T[] does not match int[,] through this
                // branch; with equal rank, the element types decide.
                if (parType.GetArrayRank() == argType.GetArrayRank())
                {
                    return Match(parType.GetElementType(), argType.GetElementType());
                }
            }

            int lookup = LookupGenericType(parType);
            if (lookup != -1)
            {
                // The first sighting binds the parameter. If T met int earlier, a later T against
                // double returns false.
                if (genValues[lookup] == null)
                {
                    genValues[lookup] = argType;
                    return true;
                }
                else
                {
                    return (genValues[lookup] == argType);
                }
            }
            
            return false;
        }

        
        private int LookupGenericType(Type type)
        {
            for (int i = 0; i < genArgs.Length; i++)
            {
                if (genArgs[i] == type)
                    return i;
            }
            return -1;
        }

        
        private Type[] genArgs;
        private Type[] genValues;
    }
}
