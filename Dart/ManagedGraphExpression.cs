/*
 * Turns an object graph into a tree of ManagedGraphExpression nodes, whose constant leaves render
 * themselves as text through ToString. Doubles, floats, ints, strings, enums, arrays and LINQ
 * expressions become leaves. Any other object must carry OperationName on its class or a base
 * class. Such an object becomes an OperationExpression whose children come from its
 * OperationArgument members and an optional OperationArgumentList member. BuildTree and
 * GetOperationArguments call each other, so conversion recurses through member values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
namespace Dart
{
    public class ManagedGraphExpression
    {

        /// <summary>
        /// Dispatches on the runtime type in a fixed order. Any type not listed, including other
        /// numerics such as long, is handed to BuildTreeForObject and throws there unless its class
        /// is attributed.
        /// </summary>
        public static ManagedGraphExpression BuildTree(Object obj)
        {

            if (obj is double)
            {

                return new RealConstantExpression((double)obj);
            }
            else if (obj is float)
            {

                // A float is widened to double, so 0.1f renders with the widened value's digits
                // rather than as 0.1.
                return new RealConstantExpression((float)obj);
            }
            else if (obj is int)
            {

                return new IntegerConstantExpression((int)obj);
            }
            else if (obj is string)
            {

                return new StringConstantExpression((string)obj);
            }
            else if (obj is Array)
            {

                return new ArrayConstantExpression((Array)obj);
            }
            else if (obj is System.Linq.Expressions.Expression)
            {
                System.Linq.Expressions.Expression expr = (System.Linq.Expressions.Expression)obj;
                return new LambdaConstantExpression(expr);
            }
            else if (obj is Enum)
            {

                // An enum is written as its member name in quotes, not as its number.
                return new StringConstantExpression(obj.ToString());
            }
            else
            {

                return BuildTreeForObject(obj);
            }
        }

        /// <summary>
        /// All arguments are converted recursively before this node is created. An object with no
        /// OperationName anywhere in its class chain throws.
        /// </summary>
        public static ManagedGraphExpression BuildTreeForObject(Object obj)
        {
            string operationName = GetOperationName(obj);

            if (operationName == null)
                throw new ArgumentException("Cannot include object of type " + obj.GetType().Name + " to expression tree");

            List<ManagedGraphExpression> args = GetOperationArguments(obj);

            return new OperationExpression(operationName, args.ToArray());
        }

        /// <summary>
        /// OperationNameAttribute is declared with Inherited false, so the loop walks base classes
        /// itself. The most derived class carrying the attribute wins, and System.Object is never
        /// checked.
        /// </summary>
        public static string GetOperationName(object obj)
        {
            for (Type type = obj.GetType(); type != typeof(object); type = type.BaseType)
            {
                object[] attributes = type.GetCustomAttributes(true);
                foreach (object attr in attributes)
                {
                    if (attr is OperationNameAttribute)
                    {
                        return ((OperationNameAttribute)attr).Name;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the class chain with DeclaredOnly and NonPublic so that private members of base
        /// classes are seen too. Indexed members fill fixed slots, and the list member's items are
        /// appended after them. For example, indices 0 and 1 plus a two-item list give four
        /// arguments in that order. Indices 0 and 2 alone throw "Argument 2 is not initialized".
        /// </summary>
        public static List<ManagedGraphExpression> GetOperationArguments(Object obj)
        {
            List<ManagedGraphExpression> list = new List<ManagedGraphExpression>();
            Type type = obj.GetType();
            MemberInfo argList = null;

            while (type != typeof(Object))
            {
                MemberInfo[] members = type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);

                foreach (MemberInfo m in members)
                {
                    foreach (object attr in m.GetCustomAttributes(false))
                    {
                        if (attr is OperationArgumentAttribute)
                        {
                            int index = ((OperationArgumentAttribute)attr).Index;
                            ManagedGraphExpression gexpr = BuildTree(GetMemberValue(obj, m));
                            // Pads the list with nulls so a high index can be stored before lower
                            // ones are seen.
                            while (index >= list.Count)
                                list.Add(null);
                            // A repeated index overwrites the earlier slot. Base classes are
                            // scanned after derived ones, so a base member replaces a derived
                            // member with the same index.
                            list[index] = gexpr;
                        }
                        if (attr is OperationArgumentListAttribute)
                        {
                            // Only one member in the whole class chain may carry the list
                            // attribute.
                            if (argList != null)
                                throw new ApplicationException("OperationArgumentList attribute can be applied only once!");
                            argList = m;
                        }
                    }
                }
                type = type.BaseType;
            }
            {
                if (argList != null)
                {
                    System.Collections.IList il = GetMemberValue(obj, argList) as System.Collections.IList;
                    if (il == null)
                        throw new ApplicationException("A property with OperationArgumentListAttribute must be an implementation of IList");
                    foreach (Object o in il)
                    {
                        ManagedGraphExpression gexpr = BuildTree(o);
                        list.Add(gexpr);
                    }
                }
                // The gap check runs after list items are appended, so those items never fill a
                // missing indexed slot. The message counts arguments from 1.
                for (int i = 0; i < list.Count; i++)
                {

                    if (list[i] == null)
                    {

                        throw new Exception("Argument " + (i + 1) + " is not initialized");
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// GetGetMethod without arguments returns only a public getter, so a property with a
        /// non-public getter throws here even though GetOperationArguments found it.
        /// </summary>
        public static object GetMemberValue(object obj, MemberInfo member)
        {
            if (member is FieldInfo)
            {

                return ((FieldInfo)member).GetValue(obj);
            }
            else if (member is PropertyInfo)
            {
                MethodInfo getMethod = ((PropertyInfo)member).GetGetMethod();

                if (getMethod == null)
                    throw new ArgumentException("Property " + member.Name + " marked with OperandIndex attribute has no get accessor");
                return getMethod.Invoke(obj, new Object[0]);
            }
            throw new ArgumentException("Member " + member.Name + " is not a field or a property");
        }
    }

    public class RealConstantExpression : ManagedGraphExpression
    {
        private double v;

        public RealConstantExpression(double v)
        {
            this.v = v;
        }

        public override string ToString()
        {
            // Invariant culture keeps the decimal separator a dot whatever the thread culture, so
            // 2.5 renders as 2.5.
            return v.ToString(System.Globalization.CultureInfo.InvariantCulture);

        }
    }

    public class IntegerConstantExpression : ManagedGraphExpression
    {
        private int v;

        public IntegerConstantExpression(int v)
        {
            this.v = v;
        }

        public override string ToString()
        {
            return v.ToString();
        }
    }

    public class LambdaConstantExpression : ManagedGraphExpression
    {
        private System.Linq.Expressions.Expression expr;

        public LambdaConstantExpression(System.Linq.Expressions.Expression expr)
        {
            this.expr = expr;
        }

        public override string ToString()
        {
            return expr.ToString();
        }
    }

    public class ArrayConstantExpression : ManagedGraphExpression
    {
        private Array a;

        public ArrayConstantExpression(Array a)
        {
            this.a = a;
        }

        /// <summary>
        /// Every rank becomes one brace group, so a 2 by 3 array holding 1 to 6 renders as
        /// {{1,2,3},{4,5,6}}.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            int[] index = new int[a.Rank];
            index.Initialize();
            BuildRank(sb, 0, index);

            return sb.ToString();
        }

        /// <summary>
        /// Recurses one rank at a time and writes each position into the shared index array before
        /// descending. Only the last rank reads elements, appending each with its own ToString, so
        /// string elements carry no quotes. A zero-length rank yields {}.
        /// </summary>
        void BuildRank(StringBuilder sb, int rank, int[] index)
        {
            sb.Append('{');
            if (rank < index.Length - 1)
            {
                for (int i = 0; i < a.GetLength(rank); i++)
                {
                    if (i > 0)
                        sb.Append(',');
                    index[rank] = i;
                    BuildRank(sb, rank + 1, index);
                }
            }
            else
            {
                for (int i = 0; i < a.GetLength(rank); i++)
                {
                    if (i > 0)
                        sb.Append(',');
                    index[rank] = i;
                    sb.Append(a.GetValue(index));
                }
            }
            sb.Append('}');
        }
    }

    public class StringConstantExpression : ManagedGraphExpression
    {
        private string v;

        public StringConstantExpression(string v)
        {
            this.v = v;
        }

        public override string ToString()
        {
            // The value is placed between double quotes exactly as it is, with no characters
            // altered.
            return "\"" + v + "\"";

        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class OperationContainerAttribute : System.Attribute
    {
    }

    /// <summary>
    /// On a class it names the operation for BuildTreeForObject. On methods, as in the arithmetic
    /// helpers, several overloads can share one name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class OperationNameAttribute : System.Attribute
    {
        string name;

        public OperationNameAttribute(String name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }
    }

    /// <summary>
    /// Index is the zero-based position of the member's value among the operation's arguments.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class OperationArgumentAttribute : System.Attribute
    {
        private int index;

        public OperationArgumentAttribute(int index)
        {
            this.index = index;
        }

        public int Index
        {
            get { return index; }
        }
    }

    /// <summary>
    /// Marks the single member whose IList items become the trailing arguments.
    /// </summary>
    public class OperationArgumentListAttribute : System.Attribute
    {

    }
}
