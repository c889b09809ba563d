using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace VisualEsse.Plugins
{
    /// <summary>
    /// Represents a TraceListener that collects debugging messages from WorldWind.
    /// </summary>
    public class WorldWindListener : TraceListener
    {
        // Static Collection of Messages/

        private static List<string> messages;
        private static readonly int maxMessages;
        private static readonly int recentMessages;
        private static int index;

        /// <summary>
        /// Static Constructor.
        /// </summary>
        static WorldWindListener()
        {
            maxMessages = 20;
            recentMessages = 6;
            index = 0;
            messages = new List<string>( maxMessages );
        }

        /// <summary>
        /// Implements TraceListener.Write.
        /// </summary>
        /// <param name="message"></param>
        public override void Write( string message )
        {
            AddMessage( message );
        }

        /// <summary>
        /// Implements TraceListener.WriteLine
        /// </summary>
        /// <param name="message"></param>
        public override void WriteLine( string message )
        {
            AddMessage( message );
        }

        /// <summary>
        /// Add the specified message to the message collection.
        /// </summary>
        /// <param name="message"></param>
        private static void AddMessage( string message )
        {
            if ( message.Length > 70 )
                message = message.Substring( 0, 70 ) + "...";
            if ( messages.Count == maxMessages )
                messages.RemoveAt( 0 );
            index++;
            messages.Add( String.Format( "{0,3:D}: {1}", index, message ) );
        }


        #region Public Properties

        /// <summary>
        /// Gets the most recent message
        /// </summary>
        public static string Message
        {
            get
            {
                return messages[messages.Count - 1];
            }
        }

        /// <summary>
        /// Gets an array of the most recently logged messages
        /// </summary>
        public static string[] Messages
        {
            get
            {
                int count = Math.Min( messages.Count, recentMessages );
                string[] result = new string[count];

                int source = messages.Count - 1;
                for ( int i = 0; i < count; i++ )
                {
                    result[i] = messages[source];
                    source--;
                }
                return result;
            }
        }

        #endregion
    }
}
