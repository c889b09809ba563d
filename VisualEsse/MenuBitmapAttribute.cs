/*
 * Tags a class with an image path and reads that path back from an object's runtime type,
 * including attributes inherited from base classes. Returns null when no such attribute is
 * present, and returns the first match found.
 */
using System;

namespace VisualEsse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MenuBitmapAttribute : Attribute
    {
        private string path;

        public MenuBitmapAttribute(string path)
        {
            this.path = path;
        }

        public string Path
        {
            get { return path; }
        }

        public static string GetMenuBitmapPath(Object obj)
        {
            object[] attributes =
                obj.GetType().GetCustomAttributes((true));
            foreach (object attrib in attributes)
            {
                if (attrib is MenuBitmapAttribute)
                    return ((MenuBitmapAttribute)attrib).Path;
            }
            return null;
        }
    }
}
