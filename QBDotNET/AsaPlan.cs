/*
 * Maps an XML query plan for XmlSerializer. The asaPlan root carries a version attribute, the
 * original query text and repeated query elements. Each query holds a tree of operator elements
 * that nest through AsaOperator.
 */
using System;
using System.Xml.Serialization;
namespace QBDotNET {

    /// <summary>
    /// The root element is matched and written with an empty namespace, so a document whose asaPlan
    /// element sits in a namespace will not bind to this class.
    /// </summary>
    [XmlRootAttribute(Namespace="", IsNullable=false, ElementName="asaPlan")]
    [XmlTypeAttribute(AnonymousType=true)]
    [Serializable()]
    public class AsaPlan {
        /// <summary>
        /// XmlElement without a wrapper means each query element sitting directly under the root
        /// becomes one array entry.
        /// </summary>
        [XmlElement(ElementName="query", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AsaQuery[] asaQuery { get; set; }

        [XmlAttributeAttribute(AttributeName="ASAversion", DataType="string")]
        public string AsaVersion { get; set; }

        [XmlElementAttribute(ElementName="originalquery", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="string")]
        public string OriginalQuery { get; set; }
    }

    [XmlTypeAttribute(AnonymousType=true)]
    [Serializable()]
    public class AsaQuery {
        /// <summary>
        /// The root operator(s) of this query's plan tree.
        /// </summary>
        [XmlElement(ElementName="operator", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AsaOperator[] asaOperator { get; set; }
    }

    [XmlTypeAttribute(AnonymousType=true)]
    [Serializable()]
    public class AsaOperator {
        /// <summary>
        /// Child operators reuse the operator element name, so the plan tree recurses to any depth
        /// through this property.
        /// </summary>
        [XmlElement(ElementName="operator", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AsaOperator[] asaOperator { get; set; }
        
        [XmlAttributeAttribute(AttributeName="name", DataType="string")]
        public string Name { get; set; }

        [XmlAttributeAttribute(AttributeName="ptype", DataType="string")]
        public string Type { get; set; }
        
        [XmlElementAttribute(ElementName="tooltip", DataType="string")]
        public string ToolTip { get; set; }

        [XmlElementAttribute(ElementName="details", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="string")]
        public string Details { get; set; }

        [XmlElementAttribute(ElementName="advanceddetails", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="string")]
        public string AdvancedDetails { get; set; }
    }
}
