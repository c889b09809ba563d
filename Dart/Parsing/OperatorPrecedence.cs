/*
 * Maps operator text to a precedence level from 0 to 3, where a higher level binds tighter; && and
 * || share the lowest, comparisons are 1, + and - are 2, and * and / are 3.
 */
namespace Dart.Parsing 
{
    using System.Collections.Generic;
    
    public class OperatorPrecedence 
    {
        private static Dictionary<string, int> pt;

        static OperatorPrecedence()
        {
            pt = new Dictionary<string, int>();
            pt.Add("&&", 0);
            pt.Add("||", 0);

            pt.Add("==", 1);
            pt.Add("!=", 1);
            pt.Add(">=", 1);
            pt.Add("<=", 1);
            pt.Add("<", 1);
            pt.Add(">", 1);

            pt.Add("+", 2);
            pt.Add("-", 2);

            pt.Add("*", 3);
            pt.Add("/", 3);
        }

        public static int Get(string op) 
        {
 	        // Unknown operators throw KeyNotFoundException.
 	        return pt[op];
        }
    }
}
