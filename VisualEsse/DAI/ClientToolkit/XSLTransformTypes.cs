using System.Xml.Serialization;

namespace DAI.ClientToolkit
{
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class XSLTransformTypeInputXSLT : ActivityInputType {
    
    private System.Xml.XmlElement anyField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAnyElementAttribute()]
    public System.Xml.XmlElement Any {
        get {
            return this.anyField;
        }
        set {
            this.anyField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class XSLTransformTypeInputXML : ActivityInputType {
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class XSLTransformTypeOutput : ActivityOutputType {
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class flow {
    
    private object[] itemsField;
    
    private string nameField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("activity", typeof(ActivityType))]
    [System.Xml.Serialization.XmlElementAttribute("blockAggregator", typeof(BlockAggregatorType))]
    [System.Xml.Serialization.XmlElementAttribute("dataStore", typeof(DataStoreType))]
    [System.Xml.Serialization.XmlElementAttribute("deliverFromGDT", typeof(DeliverFromGDTType))]
    [System.Xml.Serialization.XmlElementAttribute("deliverFromURL", typeof(DeliverFromURLType))]
    [System.Xml.Serialization.XmlElementAttribute("deliverToGDT", typeof(DeliverToGDTType))]
    [System.Xml.Serialization.XmlElementAttribute("deliverToSMTP", typeof(DeliverToSMTPType))]
    [System.Xml.Serialization.XmlElementAttribute("deliverToStream", typeof(DeliverToStreamType))]
    [System.Xml.Serialization.XmlElementAttribute("deliverToURL", typeof(DeliverToURLType))]
    [System.Xml.Serialization.XmlElementAttribute("demoExternalInput", typeof(DemoExternalInputType))]
    [System.Xml.Serialization.XmlElementAttribute("flow", typeof(flow))]
    [System.Xml.Serialization.XmlElementAttribute("fuzzy", typeof(FuzzyActivityType))]
    [System.Xml.Serialization.XmlElementAttribute("getMetaData", typeof(GetMetaDataActivityType))]
    [System.Xml.Serialization.XmlElementAttribute("getNetCDFData", typeof(GetNetCDFDataActivityType))]
    [System.Xml.Serialization.XmlElementAttribute("getXmlData", typeof(GetXmlDataActivityType))]
    [System.Xml.Serialization.XmlElementAttribute("gzipCompression", typeof(GZIPCompressionType))]
    [System.Xml.Serialization.XmlElementAttribute("inputStream", typeof(InputStreamType))]
    [System.Xml.Serialization.XmlElementAttribute("notification", typeof(NotificationType))]
    [System.Xml.Serialization.XmlElementAttribute("outputStream", typeof(OutputStreamType))]
    [System.Xml.Serialization.XmlElementAttribute("sequence", typeof(sequence))]
    [System.Xml.Serialization.XmlElementAttribute("stringTokenizer", typeof(StringTokenizerType))]
    [System.Xml.Serialization.XmlElementAttribute("xslTransform", typeof(XSLTransformType))]
    [System.Xml.Serialization.XmlElementAttribute("zipArchive", typeof(ZIPArchiveType))]
    public object[] Items {
        get {
            return this.itemsField;
        }
        set {
            this.itemsField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="ID")]
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class sequence {
    
    private object[] itemsField;
    
    private string nameField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("activity", typeof(ActivityType))]
    [System.Xml.Serialization.XmlElementAttribute("blockAggregator", typeof(BlockAggregatorType))]
    [System.Xml.Serialization.XmlElementAttribute("dataStore", typeof(DataStoreType))]
    [System.Xml.Serialization.XmlElementAttribute("deliverFromGDT", typeof(DeliverFromGDTType))]
    [System.Xml.Serialization.XmlElementAttribute("deliverFromURL", typeof(DeliverFromURLType))]
    [System.Xml.Serialization.XmlElementAttribute("deliverToGDT", typeof(DeliverToGDTType))]
    [System.Xml.Serialization.XmlElementAttribute("deliverToSMTP", typeof(DeliverToSMTPType))]
    [System.Xml.Serialization.XmlElementAttribute("deliverToStream", typeof(DeliverToStreamType))]
    [System.Xml.Serialization.XmlElementAttribute("deliverToURL", typeof(DeliverToURLType))]
    [System.Xml.Serialization.XmlElementAttribute("demoExternalInput", typeof(DemoExternalInputType))]
    [System.Xml.Serialization.XmlElementAttribute("flow", typeof(flow))]
    [System.Xml.Serialization.XmlElementAttribute("fuzzy", typeof(FuzzyActivityType))]
    [System.Xml.Serialization.XmlElementAttribute("getMetaData", typeof(GetMetaDataActivityType))]
    [System.Xml.Serialization.XmlElementAttribute("getNetCDFData", typeof(GetNetCDFDataActivityType))]
    [System.Xml.Serialization.XmlElementAttribute("getXmlData", typeof(GetXmlDataActivityType))]
    [System.Xml.Serialization.XmlElementAttribute("gzipCompression", typeof(GZIPCompressionType))]
    [System.Xml.Serialization.XmlElementAttribute("inputStream", typeof(InputStreamType))]
    [System.Xml.Serialization.XmlElementAttribute("notification", typeof(NotificationType))]
    [System.Xml.Serialization.XmlElementAttribute("outputStream", typeof(OutputStreamType))]
    [System.Xml.Serialization.XmlElementAttribute("sequence", typeof(sequence))]
    [System.Xml.Serialization.XmlElementAttribute("stringTokenizer", typeof(StringTokenizerType))]
    [System.Xml.Serialization.XmlElementAttribute("xslTransform", typeof(XSLTransformType))]
    [System.Xml.Serialization.XmlElementAttribute("zipArchive", typeof(ZIPArchiveType))]
    public object[] Items {
        get {
            return this.itemsField;
        }
        set {
            this.itemsField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="ID")]
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
}
}
