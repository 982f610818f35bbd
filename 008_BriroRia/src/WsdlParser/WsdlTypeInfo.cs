using System.Xml;
using System.Xml.Schema;

namespace BriroRia.WsdlParser
{
    /// <summary>
    /// A schema type registered for creation: its qualified name and its simple or complex
    /// definition.
    /// </summary>
    internal sealed class WsdlTypeInfo
    {
        public WsdlTypeInfo(XmlQualifiedName typeName, XmlSchemaType typeDefinition)
        {
            this.TypeName = typeName;
            this.TypeDefinition = typeDefinition;
        }

        public XmlQualifiedName TypeName { get; }

        public XmlSchemaType TypeDefinition { get; }
    }
}
