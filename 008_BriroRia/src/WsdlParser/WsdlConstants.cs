/*
 * Holds the attribute keys, name suffixes, namespace strings and type-mapping tables that the WSDL
 * parser shares, all as compile-time constants. AnonymousArrayTypeWrapper reads and writes several
 * of these keys on RodlEntity CustomAttributes dictionaries, so each key's text must match between
 * writer and reader. Changing a value changes what is stored in, and looked up from, those
 * dictionaries.
 */
#region Using directives

using System;
using System.Text;

#endregion

namespace BriroRia.WsdlParser
{
    /// <summary>
    /// The class has no access modifier, so it is internal and visible only inside its own
    /// assembly. Its const values are compiled directly into every place that uses them.
    /// </summary>
    static class WsdlConstants
    {
        public const string Element_Name_Prefix = "_";
        public const string Parameter_Name_Prefix = "_";

        public const string Library_DefaultName = "NewLibrary";

        public const int Type_Array_InfinityBoundary = 1000000;
        public const string Type_Array_Suffix = "Array";
        /// <summary>
        /// AnonymousArrayTypeWrapper appends this suffix when it copies an array that is also used
        /// inside a struct, another array or an input parameter. For example, "ItemArray" becomes
        /// "ItemArray_Anonymous". The copy is added only if no array with that name exists yet.
        /// </summary>
        public const string Type_Suffix_Anonymous = "_Anonymous";
        public const string Type_Suffix_Optional = "_Optional";

        public const string Type_Array = "Array";
        public const string Type_ArrayRef = "arrayType";
        public const string Type_Binary = "Binary";
        public const string Type_Unknown = "unknown";

        /// <summary>
        /// Each Attribute_* constant is a key into a CustomAttributes dictionary, not the value
        /// stored under that key.
        /// </summary>
        public const string Attribute_ElementName = "ElementName";
        public const string Attribute_ElementNamespace = "ElementNamespace";
        public const string Attribute_ExtensionAttributes = "AttributesNames";
        /// <summary>
        /// The value stored under this key is split on commas into SOAP part names. Input
        /// parameters whose part name is in that set are skipped when the body parameter is chosen.
        /// </summary>
        public const string Attribute_HeaderParams = "HeaderParams";
        public const string Attribute_LibraryNamespace = "TargetNamespace";
        public const string Attribute_LibraryWsdlUri = "Wsdl";

        public const string Attribute_Operation_Action = "Action";
        public const string Attribute_Operation_ActionIsEmpty = "SoapActionIsEmpty";
        public const string Attribute_Operation_Children_InputNamespace = "InputChildrenNamespace";
        public const string Attribute_Operation_Children_OutputNamespace = "OutputChildrenNamespace";
        public const string Attribute_Operation_Message_InputNamespace = "SoapInputMessageNamespace";
        public const string Attribute_Operation_Message_OutputNamespace = "SoapOutputMessageNamespace";
        public const string Attribute_Operation_Name_InputOverride = "SOAPInputNameOverride";
        public const string Attribute_Operation_Name_OutputOverride = "SOAPOutputNameOverride";
        public const string Attribute_Operation_RPC_InputNamespace = "InputNamespace";
        public const string Attribute_Operation_RPC_OutputNamespace = "OutputNamespace";
        /// <summary>
        /// AnonymousArrayTypeWrapper treats an operation as document/literal only when Style is
        /// exactly "document" and Use is exactly "literal". Any other pair excludes the operation
        /// from the body-parameter scan.
        /// </summary>
        public const string Attribute_Operation_Style = "Style";
        /// <summary>
        /// This key has the same text as Attribute_Service_Type. The two stay apart only because
        /// operations and services keep their own attribute dictionaries.
        /// </summary>
        public const string Attribute_Operation_Type = "Type";
        public const string Attribute_Operation_Use = "Use";

        public const string Attribute_Service_Location = "Location";
        public const string Attribute_Service_Type = "Type";
        public const string Attribute_Service_Version = "Version";

		public const string Attribute_Type_Array_MinOccurs = "minOccurs";
		public const string Attribute_Type_Array_MaxOccurs = "maxOccurs";
		
		/// <summary>
		/// When matching header names, this attribute's value is used if present, and the
		/// parameter's own Name is used otherwise.
		/// </summary>
		public const string Attribute_SOAP_Name = "SoapName";
        public const string Attribute_SOAP_Namespace = "ImportedFromNamespace";
		public const string Attribute_Type_SimpleName = "SimpleType";
		public const string Attribute_Type_Encoding = "Encoding";
        /// <summary>
        /// Readers test only whether this key is present. Writers store "1" under it.
        /// </summary>
        public const string Attribute_Type_IsAnonymous = "Anonymous";
        public const string Attribute_Type_IsNillable = "Nillable";
        public const string Attribute_Type_IsOptional = "Optional";
        public const string Attribute_Type_IsSimpleTypeExtension = "IsSimpleTypeExtension";

        public const string OperatorStyle_Encoding = "http://schemas.xmlsoap.org/soap/encoding/";
        public const string Namespace_DefaultLibrary = "";
        public const string Namespace_ArrayType = "http://schemas.xmlsoap.org/soap/encoding/";
        public const string Namespace_ArrayTypeRefName = "http://schemas.xmlsoap.org/soap/encoding/";
        public const string Namespace_Encoding = "http://schemas.xmlsoap.org/soap/encoding/";
        public const string Namespace_Serialization = "http://schemas.microsoft.com/2003/10/Serialization/";
		public const string Namespace_PrimitiveTypes = "http://www.w3.org/2001/xmlschema";

        public const string Wrapper_FieldName = "Value";
        public const string Mapping_String = "UTF8String";

        /// <summary>
        /// Each line has the form "schemaName=TargetType", and lines are separated by CRLF. Empty
        /// lines act only as group breaks, and the last entry has no trailing CRLF. For example,
        /// "float" and "double" both map to Double, and "int" maps to Integer. The
        /// $$STRING_TYPE_MAPPING$$ token stands in the target position for string-like names.
        /// </summary>
        public const string Mapping_PrimitiveTypes = 
                    "string=$$STRING_TYPE_MAPPING$$\r\n" +
                    "normalizedString=$$STRING_TYPE_MAPPING$$\r\n" +
                    "boolean=Boolean\r\n" +
                    "float=Double\r\n" +
                    "double=Double\r\n" +
                    "decimal=Decimal\r\n" +
                    "dateTime=DateTime\r\n" +
                    "time=DateTime\r\n" +
                    "date=DateTime\r\n" +
                    "duration=DateTime\r\n" +
                    "\r\n" +
                    "integer=Integer\r\n" +
                    "int=Integer\r\n" +
                    "positiveInteger=Integer\r\n" +
                    "\r\n" +
                    "long=Int64\r\n" +
                    "unsignedLong=Int64\r\n" +
                    "\r\n" +
                    "short=Integer\r\n" +
                    "nonPositiveInteger=Integer\r\n" +
                    "unsignedInt=Integer\r\n" +
                    "nonNegativeInteger=Integer\r\n" +
                    "positiveIntegerOrAll=$$STRING_TYPE_MAPPING$$\r\n" +
                    "unsignedShort=Integer\r\n" +
                    "\r\n" +
                    "unsignedByte=Integer\r\n" +
                    "byte=Integer\r\n" +
                    "\r\n" +
                    "anyType=Variant\r\n" +
                    "anySimpleType=Variant\r\n" +
                    "any=Variant\r\n" +
                    "anyUrl=$$STRING_TYPE_MAPPING$$\r\n" +
                    "anyURI=$$STRING_TYPE_MAPPING$$\r\n" +
                    "QName=$$STRING_TYPE_MAPPING$$\r\n" +
                    "normalizedString=$$STRING_TYPE_MAPPING$$\r\n" +
                    "token=$$STRING_TYPE_MAPPING$$\r\n" +
                    "NCName=$$STRING_TYPE_MAPPING$$\r\n" +
                    "\r\n" +
                    "base64=Binary\r\n" +
                    "base64Binary=Binary\r\n" +            
                    "hexBinary=Binary\r\n" +
                    "Binary=Binary\r\n" +
                    "guid=$$STRING_TYPE_MAPPING$$\r\n" +
                    "key=$$STRING_TYPE_MAPPING$$\r\n" +
                    "ID=$$STRING_TYPE_MAPPING$$\r\n" +
					"type=$$STRING_TYPE_MAPPING$$\r\n" +
					"schema=Xml";
        
        /// <summary>
        /// This table uses the same "name=Type" line format, but it holds a single entry.
        /// </summary>
        public const string Mapping_SerializationTypes = 
                    "guid=Guid";
        
    }
}
