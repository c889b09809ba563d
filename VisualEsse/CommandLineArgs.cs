using System;
using System.Collections.Generic;

namespace VisualEsse
{
    /// <summary>
    /// The host's command line by option: "-name value" puts value under "name"; other
    /// arguments go under the key "" in order.
    /// </summary>
    public class CommandLineArgs
    {
        private readonly Dictionary<string, List<string>> args = new Dictionary<string, List<string>>();

        public CommandLineArgs(string[] commandLine)
        {
            for (int i = 0; i < commandLine.Length; i++)
            {
                string a = commandLine[i];
                string key = "";
                if (a.Length > 1 && a[0] == '-' && i + 1 < commandLine.Length)
                {
                    key = a.Substring(1);
                    a = commandLine[++i];
                }
                if (!args.ContainsKey(key))
                    args[key] = new List<string>();
                args[key].Add(a);
            }
        }

        public bool ContainsArg(string name)
        {
            return args.ContainsKey(name);
        }

        public List<string> this[string name]
        {
            get { return args[name]; }
        }
    }
}
