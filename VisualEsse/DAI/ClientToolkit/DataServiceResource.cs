/*
 * DataServiceResource wraps a DataServiceStub for one data service. Activities and PerformSchema
 * each fetch a resource property on first read and cache it. Perform serialises any
 * XML-serialisable request object, reparses the text as an XmlDocument, sends its root element
 * with a raised stub timeout, and returns the reply element. A failure in Perform is written to
 * the trace when the switch is verbose and then rethrown unchanged.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace DAI.ClientToolkit
{
    public class DataServiceResource
    {
        #region Public interfaces

        public DataServiceResource(DataServiceStub ds)
        {
            // A null stub is rejected at once, so every property and Perform can assume _ds is
            // set.
            if (ds == null)
                throw new ArgumentNullException();

            _ds = ds;
        }
        
        public string[] Activities
        {
            get {
                // A reply with no activities still caches an empty array, so the service is asked
                // only once.
                if (_activities == null)
                {
                    GetResourcePropertyResponse gprr = _ds.GetResourceProperty(
                        new XmlQualifiedName("activityTypes", "http://ogsadai.org.uk/namespaces/2005/10/properties"));

                    // Exactly one property element is expected; any other count throws a plain
                    // Exception.
                    if (gprr.Any.Length != 1)
                        throw new Exception("Assertion failed");

                    XmlNamespaceManager nsm = new XmlNamespaceManager(new NameTable());
                    nsm.AddNamespace("t", "http://ogsadai.org.uk/namespaces/2005/10/types");
                    // Collects the name attribute of every activity element in the types
                    // namespace.
                    XmlNodeList nodes = gprr.Any[0].SelectNodes("//t:activity/@name", nsm);

                    _activities = new string[nodes.Count];
                    for (int i = 0; i < nodes.Count; i++)
                        _activities[i] = nodes[i].Value;
                }
                return  _activities;
            }
        }

        public XmlElement PerformSchema
        {
            get {
                // If the first child is not an element, _schema stays null and the next read asks
                // the service again.
                if (_schema == null)
                {
                    GetResourcePropertyResponse gprr = _ds.GetResourceProperty(
                        new XmlQualifiedName("performDocumentSchema", "http://ogsadai.org.uk/namespaces/2005/10/properties"));

                    if (gprr.Any.Length != 1)
                        throw new Exception("Assertion failed");

                    XmlNamespaceManager nsm = new XmlNamespaceManager(new NameTable());
                    nsm.AddNamespace("t", "http://ogsadai.org.uk/namespaces/2005/10/properties");
                    _schema = gprr.Any[0].FirstChild as XmlElement;
                }
                return _schema;
            }
        }

        public XmlElement Perform(object performDocument)
        {
            try
            {
                // The serializer is built from the runtime type of the argument. A null argument
                // fails here inside the try, so it is traced and rethrown.
                XmlSerializer xsd = new XmlSerializer(performDocument.GetType());
                StringWriter sw = new StringWriter();
                xsd.Serialize(sw, performDocument);
                string text = sw.ToString();
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(text);
                //since time to perform can be very different
                _ds.Timeout = 300000000;
                return _ds.perform(doc.DocumentElement);
            }
            catch (Exception exc)
            {
                Trace.WriteLineIf(trace.TraceVerbose,
                    String.Format("{0} Perform exception:", DateTime.Now));
                Trace.WriteLineIf(trace.TraceVerbose,
                    exc.Message + "\n\nStackTrace: " + exc.StackTrace);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        #endregion

        #region Data

        private DataServiceStub _ds;
        private XmlElement _schema;
        private string[] _activities = null;
		/// <summary>
		/// A single static switch is shared by all instances. It is configured under the name
		/// TraceEssePerform.
		/// </summary>
		public static TraceSwitch trace = new TraceSwitch("TraceEssePerform", "Esse Performing Trace");
        #endregion
    }
}
