/*
 * Companions of DataServiceStub: the responses of the resource property calls and the event
 * handlers and arguments of its asynchronous calls.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace DAI.ClientToolkit
{
	/// <summary>
	/// XmlAnyElement gathers every child element of the reply into Any. DataServiceResource expects
	/// exactly one element here.
	/// </summary>
	public class GetResourcePropertyResponse
	{
		[XmlAnyElement]
		public XmlElement[] Any;
	}

	/// <summary>
	/// Same shape for a request for several properties: Any receives each returned child element.
	/// </summary>
	public class GetMultipleResourcePropertiesResponse
	{
		[XmlAnyElement]
		public XmlElement[] Any;
	}

	/// <summary>
	/// Completion handlers for the stub's asynchronous calls. The five calls that carry no result
	/// (terminate, putFully, putBlock, getBlock, getNBlocks) use plain AsyncCompletedEventArgs.
	/// </summary>
	public delegate void listResourcesCompletedEventHandler(object sender, listResourcesCompletedEventArgs e);
	public delegate void getVersionCompletedEventHandler(object sender, getVersionCompletedEventArgs e);
	public delegate void performCompletedEventHandler(object sender, performCompletedEventArgs e);
	public delegate void terminateCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
	public delegate void putFullyCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
	public delegate void putBlockCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
	public delegate void getFullyCompletedEventHandler(object sender, getFullyCompletedEventArgs e);
	public delegate void getBlockCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
	public delegate void getNBlocksCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
	public delegate void GetResourcePropertyCompletedEventHandler(object sender, GetResourcePropertyCompletedEventArgs e);
	public delegate void GetMultipleResourcePropertiesCompletedEventHandler(object sender, GetMultipleResourcePropertiesCompletedEventArgs e);

	/// <summary>
	/// In each of the six argument classes in this file, the results array is accepted but not
	/// stored. A handler can read only Error, Cancelled and UserState from the base class.
	/// </summary>
	public class listResourcesCompletedEventArgs : AsyncCompletedEventArgs
	{
		public listResourcesCompletedEventArgs(object[] results, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState) { }
	}

	public class getVersionCompletedEventArgs : AsyncCompletedEventArgs
	{
		public getVersionCompletedEventArgs(object[] results, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState) { }
	}

	/// <summary>
	/// Raised when an asynchronous perform finishes. The reply element is not carried on these
	/// arguments.
	/// </summary>
	public class performCompletedEventArgs : AsyncCompletedEventArgs
	{
		public performCompletedEventArgs(object[] results, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState) { }
	}

	public class getFullyCompletedEventArgs : AsyncCompletedEventArgs
	{
		public getFullyCompletedEventArgs(object[] results, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState) { }
	}

	/// <summary>
	/// Raised when an asynchronous property read finishes. As in the other classes, the response
	/// itself is not kept.
	/// </summary>
	public class GetResourcePropertyCompletedEventArgs : AsyncCompletedEventArgs
	{
		public GetResourcePropertyCompletedEventArgs(object[] results, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState) { }
	}

	public class GetMultipleResourcePropertiesCompletedEventArgs : AsyncCompletedEventArgs
	{
		public GetMultipleResourcePropertiesCompletedEventArgs(object[] results, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState) { }
	}
}
