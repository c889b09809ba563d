/*
 * Holds four strings for one vertical coordinate, set only by the constructor and exposed
 * read-only, so a copy never changes after creation; string conversion yields the display label.
 */
namespace VisualEsse.DataEngine
{
    public struct VerticalCoordDescription
    {
        string display;
        string localKey;
        string metadata;
        string name;

        /// <summary>
        /// Stores the arguments as given, with no checks, so null values are kept.
        /// </summary>
        public VerticalCoordDescription(string display, string localKey, string metadata, string name)
        {
            this.display = display;
            this.localKey = localKey;
            this.metadata = metadata;
            this.name = name;
        }

        public string DisplayString
        {
            get
            {
                return display;
            }
        }

        public string LocalKey
        {
            get
            {
                return localKey;
            }
        }

        public string Metadata
        {
            get
            {
                return metadata;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Returns the display label, which may be null.
        /// </summary>
        public override string ToString()
        {
            return DisplayString;
        }

        /// <summary>
        /// Builds a new instance on each call with all four fields empty;
        /// default(VerticalCoordDescription) differs, since its fields are null.
        /// </summary>
        public static VerticalCoordDescription Empty
        {
            get
            {
                return new VerticalCoordDescription("", "", "", "");
            }
        }
    }
}
