/*
 * Holds the namespace strings for properties, types and faults used when talking to a grid
 * data-access service.
 */
namespace DAI.ClientToolkit
{
    public class Namespaces
    {
        public const string Properties = "http://ogsadai.org.uk/namespaces/2005/10/properties";
        public const string Types = "http://ogsadai.org.uk/namespaces/2005/10/types";
        public const string Faults = "http://ogsadai.org.uk/namespaces/2005/10/service/faults";
    }
}
