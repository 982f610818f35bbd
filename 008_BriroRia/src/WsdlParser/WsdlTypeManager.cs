/*
 * Converts the XML Schema types found in a WSDL description into structs, arrays and enums of a
 * RodlLibrary, and records how each WSDL type name maps to a RODL type name. Callers first pass
 * top-level schema types and elements to RegisterWsdlDataType, which sorts them into simple,
 * complex and alias dictionaries keyed by the qualified name that FormatWsdlTypeName builds.
 * CreateRodlDataTypes then builds enums and aliases from the simple types and structs and arrays
 * from the complex ones, and at the end settles type references that were not yet known when first
 * met. Each created entity passes through RegisterRodlType, which gives it a unique RODL name and
 * adds the mapping that ResolveRodlType looks up after following aliases. AdjustRodlFieldNames and
 * RemoveUnusedRodlTypes then tidy the finished library, the latter dropping arrays, structs and
 * enums that service operation parameters do not reach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BriroRia.WsdlParser
{
    using BranoMex.SDK.Rodl;

    /// <summary>
    /// Summary description for WsdlTypeManager.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal sealed class WsdlTypeManager
    {
        #region Class Overridings

        /// <summary>
        /// Stores the target library and the description's prefix declarations, then fills
        /// fWsdlRegisteredTypes with the built-in mapping tables, so primitive names resolve before
        /// any schema type is read.
        /// </summary>
        public WsdlTypeManager(RodlLibrary destinationLibrary, string stringTypeMapping, XmlSerializerNamespaces wsdlNamespaces)
        {
            this.fRodlLibrary = destinationLibrary;
            this.fWsdlNamespaces = wsdlNamespaces;

            // Both tables pass through the text-parsing overload, which swaps the string-mapping
            // placeholder for stringTypeMapping. A key that appears in both tables under the same
            // formatted name would make Dictionary.Add throw.
            this.RegisterPrimitiveWsdlTypes(WsdlConstants.Mapping_PrimitiveTypes, WsdlConstants.Namespace_PrimitiveTypes, stringTypeMapping);
            this.RegisterPrimitiveWsdlTypes(WsdlConstants.Mapping_SerializationTypes, WsdlConstants.Namespace_Serialization, stringTypeMapping);
        }

        #endregion

        #region Class Fields

        /// <summary>
        /// Top-level complex types and elements with an inline complex type, keyed by formatted
        /// qualified name. RegisterWsdlDataType fills it and CreateRodlDataTypes reads it.
        /// </summary>
        internal IDictionary<string, WsdlTypeInfo>  fWsdlComplexTypes = new Dictionary<string, WsdlTypeInfo>(128);
        /// <summary>
        /// Top-level simple types and elements with an inline simple type, keyed like
        /// fWsdlComplexTypes and turned into enums or aliases by CreateRodlSimpleType.
        /// </summary>
        internal IDictionary<string, WsdlTypeInfo>  fWsdlSimpleTypes = new Dictionary<string, WsdlTypeInfo>(128);
        /// <summary>
        /// Maps a formatted WSDL name to the formatted name it stands for. Element declarations
        /// with a named type and simple types without enumeration facets are stored here, and
        /// ResolveWsdlTypeAlias follows the chain.
        /// </summary>
        internal IDictionary<string, string>        fWsdlTypeAliases = new Dictionary<string, string>(128);
        /// <summary>
        /// Formatted WSDL name to RODL type name. It holds the primitive tables plus every entity
        /// registered by RegisterRodlType; ResolveRodlType reads it.
        /// </summary>
        internal IDictionary<string, string>        fWsdlRegisteredTypes = new Dictionary<string, string>(128);
        /// <summary>
        /// RODL name to formatted WSDL name. RegisterRodlType checks it to keep RODL names unique.
        /// </summary>
        internal IDictionary<string, string>        fRodlRegisteredTypes = new Dictionary<string, string>(128);
        /// <summary>
        /// References to names not yet registered when met. Each is settled in
        /// ResolveUnkonownRodlTypes once all types exist.
        /// </summary>
        internal IList<WsdlUnknownTypeReference>    fWsdlUnresolvedTypes = new List<WsdlUnknownTypeReference>(128);
        /// <summary>
        /// Formatted key built from an element's type and name for arrays with a bound of at least
        /// 1000000, mapped to the array's type definition name. It lets a later element of the same
        /// shape find the array instead of creating another one.
        /// </summary>
        internal IDictionary<string, string>        fWsdlRegisteredArrayTypes = new Dictionary<string, string>(128);
        internal RodlLibrary    fRodlLibrary;
        /// <summary>
        /// Prefix declarations of the whole description. ResolveWsdlArrayItemType uses them as the
        /// last place to look up a prefix.
        /// </summary>
        internal XmlSerializerNamespaces fWsdlNamespaces;

        #endregion

        #region Class Methods

        /// <summary>
        /// Parses mapping text of the form "wsdlName=rodlName", one pair per CRLF-separated row,
        /// into a dictionary.
        /// </summary>
        internal static IDictionary<String, String>ExtractPrimitiveWsdlTypeMappings(string resourceTypeMappings, string stringTypeMapping)
        {
            IDictionary<string, string> result = new Dictionary<string, string>();
            resourceTypeMappings = resourceTypeMappings.Replace("$$STRING_TYPE_MAPPING$$", stringTypeMapping);
            // Only "\r\n" separates rows, so text with bare LF line ends stays one row. Empty rows
            // are dropped.
            string[] rows = resourceTypeMappings.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string rowData in rows)
            {
                string row = rowData.Trim();
                // A row with no '=' (-1) or with '=' as its first character (0) has no name and is
                // skipped.
                int index = row.IndexOf('=');
                if (index <= 0)
                    continue;
                string wsdlTypeName = row.Substring(0, index);
                // The split is at the first '=', so the value keeps any later '='. Only the whole
                // row is trimmed, so "int = x" gives the key "int " and the value " x".
                string rodlTypeName = row.Substring(index + 1, row.Length - index - 1);
                // When a name repeats, the first row wins and later rows are ignored.
                if (!result.ContainsKey(wsdlTypeName))
                    result.Add(wsdlTypeName, rodlTypeName);
            }
            return result;
        }

        /// <summary>
        /// Adds each pair under its name qualified by wsdlNamespace. Dictionary.Add throws if that
        /// qualified name is already registered, so each table may be registered only once per
        /// namespace.
        /// </summary>
        internal void RegisterPrimitiveWsdlTypes(IDictionary<string, string> typeMappings, String wsdlNamespace)
        {
            if (typeMappings != null)
                foreach (KeyValuePair<String, String> pair in typeMappings)
                    fWsdlRegisteredTypes.Add(FormatWsdlTypeName(pair.Key, wsdlNamespace), pair.Value);
        }

        /// <summary>
        /// Parses the text table with ExtractPrimitiveWsdlTypeMappings and registers the result
        /// under wsdlNamespace.
        /// </summary>
        internal void RegisterPrimitiveWsdlTypes(string resourceTypeMappings, string wsdlNamespace, string stringTypeMapping)
        {
            IDictionary<string, string> typeMapping = ExtractPrimitiveWsdlTypeMappings(resourceTypeMappings, stringTypeMapping);
            this.RegisterPrimitiveWsdlTypes(typeMapping, wsdlNamespace);
        }

        internal string ResolveWsdlTypeAlias(string wsdlTypeName, ISet<string> visitedNames = null)
        {
            // This follows an alias chain to its end, for example A -> B -> xs:int. The check
            // against self stops an alias that points to itself, and a name met before stops a
            // longer loop such as A -> B -> A.
            visitedNames = visitedNames ?? new HashSet<string>();
            // The name is added to visitedNames only once the other checks pass, so only followed
            // names are recorded. The result is the last name in the chain, or the given name when
            // it has no alias.
            if (this.fWsdlTypeAliases.ContainsKey(wsdlTypeName) && this.fWsdlTypeAliases[wsdlTypeName] != wsdlTypeName && visitedNames.Add(wsdlTypeName))
                return this.ResolveWsdlTypeAlias(this.fWsdlTypeAliases[wsdlTypeName], visitedNames);
            return wsdlTypeName;
        }

        /// <summary>
        /// Qualified names of the SOAP encoding Array type and its arrayType attribute.
        /// CreateRodlComplexType compares a complex-content restriction's base with them to spot
        /// SOAP-encoded arrays.
        /// </summary>
        internal static readonly XmlQualifiedName WsdlArrayType = new XmlQualifiedName("Array", "http://schemas.xmlsoap.org/soap/encoding/");
        internal static readonly XmlQualifiedName WsdlArrayTypeRefName = new XmlQualifiedName("arrayType", "http://schemas.xmlsoap.org/soap/encoding/");

        /// <summary>
        /// Names the entity and records it in both directions. Callers invoke it before filling an
        /// entity, so nested types created while filling it see the name as taken and get a suffix.
        /// </summary>
        internal void RegisterRodlType(string wsdlTypeName, String wsdlNamespace, RodlEntity rodlEntity)
        {
            // Dots are replaced because the RODL name is used as an identifier. For example "a.b"
            // becomes "a_b".
            rodlEntity.Name = wsdlTypeName.Replace('.', '_');
            string rodlName = rodlEntity.Name;
            int index = 1;
            // The suffix always goes on the base name. If "Item" is taken the name becomes
            // "Item_1", and if that is taken too "Item_2", never "Item_1_1".
            while (this.fRodlRegisteredTypes.ContainsKey(rodlName))
            {
                rodlName = String.Format("{0}_{1}"    , rodlEntity.Name, index);
                index++;
            }
            rodlEntity.Name = rodlName;
            // Structs get no SoapName here. Their fields carry their own SoapName from
            // CreateRodlComplexSequenceType.
            if (!(rodlEntity is RodlStruct))
                rodlEntity.CustomAttributes["SoapName"] = wsdlTypeName;
            rodlEntity.CustomAttributes["ImportedFromNamespace"] = wsdlNamespace;
            String wsdlFullName = FormatWsdlTypeName(wsdlTypeName, wsdlNamespace);
            // Add cannot fail here, because the loop above made rodlName unused.
            this.fRodlRegisteredTypes.Add(rodlName, wsdlFullName);
            // When two entities come from the same WSDL name, such as a choice and its nested
            // sequence struct, lookups keep returning the first one.
            if (!this.fWsdlRegisteredTypes.ContainsKey(wsdlFullName))
                this.fWsdlRegisteredTypes.Add(wsdlFullName, rodlName);
        }

        /// <summary>
        /// Builds and adds an array whose element type is wsdlElementTypeDefinition. The array is
        /// registered first, so its own name is reserved before any element type is created.
        /// </summary>
        internal RodlEntity CreateRodlArrayType(XmlQualifiedName wsdlTypeName, XmlSchemaElement element, XmlQualifiedName wsdlTypeDefinition, XmlQualifiedName wsdlElementTypeDefinition, string elementName, decimal lowerBound, decimal upperBound, bool isNillable, bool isAnonymous)
        {
            RodlArray rodlArray = new RodlArray();
            // The array's name and namespace come from wsdlTypeName, while wsdlTypeDefinition is
            // used only as the value stored for unbounded arrays below.
            this.RegisterRodlType(wsdlTypeName.Name, wsdlTypeName.Namespace, rodlArray);

            string rodlElementName = wsdlElementTypeDefinition.Name;
            string rodlElementNameNamespace = wsdlElementTypeDefinition.Namespace;
            // With no element type name, for example an element with an inline type, the element's
            // name is used in the XML Schema namespace.
            if (String.IsNullOrEmpty(rodlElementName))
            {
                rodlElementName = elementName;
                rodlElementNameNamespace = "http://www.w3.org/2001/xmlschema";
            }
            string rodlElementType;
            // An inline complex element type becomes its own struct named after the array and
            // element, e.g. "Orders_Order". Any other type is looked up, and an unknown one is
            // queued against the array for later resolution.
            if (element?.SchemaType is XmlSchemaComplexType)
                rodlElementType = this.CreateRodlComplexType(new XmlQualifiedName($"{wsdlTypeName.Name}_{rodlElementName}", rodlElementNameNamespace), element.SchemaType as XmlSchemaComplexType).Name;
            else
                rodlElementType = this.ResolveRodlType(rodlElementName, rodlElementNameNamespace, rodlArray);

            rodlArray.ElementType = rodlElementType;

            // MinOccurs and MaxOccurs are decimals and are written invariantly, e.g. 0 gives "0"
            // and 5 gives "5".
            rodlArray.CustomAttributes["minOccurs"] = lowerBound.ToString(CultureInfo.InvariantCulture);
            // System.Xml.Schema reports maxOccurs="unbounded" as Decimal.MaxValue, so it falls in
            // the range written as "-1". A caller passing -1 also gets "-1" from ToString.
            rodlArray.CustomAttributes["maxOccurs"] = upperBound < 1000000 ? upperBound.ToString(CultureInfo.InvariantCulture) : "-1";
            if (!String.IsNullOrEmpty(elementName))
                rodlArray.CustomAttributes["ElementName"] = elementName;
            if (isNillable)
                NillableTypeWrapper.MarkRodlEntityNillable(rodlArray);
            if (isAnonymous)
                AnonymousArrayTypeWrapper.MarkRodlEntityAnonymous(rodlArray);
            fRodlLibrary.Arrays.Add(rodlArray);

            // Only arrays with a bound of at least 1000000 are entered into
            // fWsdlRegisteredArrayTypes.
            if (upperBound >= 1000000)
            {
                string wsdlArrayTypeName = rodlElementName + "_";
                if (!String.IsNullOrEmpty(elementName))
                    wsdlArrayTypeName += elementName + "_";
                // For element type Item and element name item in namespace urn:x this gives
                // "urn:x:Item_item_Array". That is the same key ResolveRodlType builds for a named
                // element of a named type.
                wsdlArrayTypeName = FormatWsdlTypeName(wsdlArrayTypeName + "Array", rodlElementNameNamespace);
                if (!String.IsNullOrEmpty(wsdlArrayTypeName) && !fWsdlRegisteredArrayTypes.ContainsKey(wsdlArrayTypeName))
                    this.fWsdlRegisteredArrayTypes.Add(wsdlArrayTypeName, FormatWsdlTypeName(wsdlTypeDefinition.Name, wsdlTypeDefinition.Namespace));
            }

            return rodlArray;
        }

        /// <summary>
        /// Turns each element of a sequence or all group into a struct field, in schema order.
        /// Items that are not elements are skipped.
        /// </summary>
        internal RodlEntity CreateRodlComplexSequenceType(XmlQualifiedName wsdlTypeName, XmlSchemaGroupBase wsdlSequenceDefinition)
        {
            RodlStruct rodlStruct = new RodlStruct();
            this.RegisterRodlType(wsdlTypeName.Name, wsdlTypeName.Namespace, rodlStruct);
            if (wsdlSequenceDefinition.Items != null)
                foreach (XmlSchemaObject schemaObject in wsdlSequenceDefinition.Items)
                {
                    XmlSchemaElement element = schemaObject as XmlSchemaElement;
                    if (element != null)
                    {
                        RodlField field = new RodlField();
                        // Referenced elements have no Name, so the referenced element's local name
                        // is used.
                        field.Name = string.IsNullOrEmpty(element.Name) ? element.RefName.Name : element.Name;
                        field.DataType = this.ResolveRodlType(wsdlTypeName, wsdlSequenceDefinition, element, field);
                        field.CustomAttributes["SoapName"] = field.Name;
                        // The exact-case check stops a field from sharing its type's name: a field
                        // "Address" of type "Address" becomes "_Address", while SoapName keeps
                        // "Address".
                        if (field.Name == field.DataType)
                            field.Name = "_" + field.Name;
                        // Nillable wins over optional. An element that is both is only marked
                        // nillable.
                        if (NillableTypeWrapper.IsElementNillable(element))
                            NillableTypeWrapper.MarkRodlEntityNillable(field);
                        else if (OptionalTypeWrapper.IsElementOptional(element))
                            OptionalTypeWrapper.MarkRodlEntityOptional(field);
                        rodlStruct.Items.Add(field);
                    }
                }
            // The struct is added after its fields are resolved, so nested structs created during
            // resolution come before it in the library's Structs.
            this.fRodlLibrary.Structs.Add(rodlStruct);
            return rodlStruct;
        }

        /// <summary>
        /// Models a choice as a struct in which every alternative is an optional field (minOccurs
        /// 0, maxOccurs 1). An alternative whose type is a registered struct has that struct's
        /// fields copied in instead.
        /// </summary>
        internal RodlEntity CreateRodlComplexChoiceType(XmlQualifiedName wsdlTypeName, XmlSchemaChoice wsdlTypeDefinition)
        {
            RodlStruct rodlStruct = new RodlStruct();
            this.RegisterRodlType(wsdlTypeName.Name, wsdlTypeName.Namespace, rodlStruct);
            int itemNumber = 0;
            if (wsdlTypeDefinition.Items != null)
                foreach (XmlSchemaObject schemaObject in wsdlTypeDefinition.Items)
                {
                    itemNumber++;
                    RodlField field = new RodlField();
                    // Default field names number the alternatives from 1, e.g. "Shape_1",
                    // "Shape_2". An element alternative replaces this with its own name.
                    field.Name = wsdlTypeName.Name + "_" + itemNumber.ToString(CultureInfo.InvariantCulture);
                    
                    string fieldType = null;
                    if (schemaObject is XmlSchemaSequence)
                    {
                        XmlSchemaSequence seq = (XmlSchemaSequence)schemaObject;
                        // A one-item sequence is handled as that single element and cast directly
                        // to XmlSchemaElement. Longer sequences become a nested struct registered
                        // under the choice's own WSDL name, so it gets a suffixed RODL name such
                        // as "Shape_1".
                        if (seq.Items.Count == 1)
                        {
                            XmlSchemaElement element = (XmlSchemaElement)seq.Items[0];
                            if (element.MaxOccurs > 1)
                                fieldType = CreateRodlArrayType(wsdlTypeName,
                                                                element,
                                                                wsdlTypeName,
                                                                (!string.IsNullOrEmpty(element.SchemaTypeName.Name))
                                                                ? element.SchemaTypeName
                                                                : element.RefName,
                                                                element.Name,
                                                                element.MinOccurs,
                                                                element.MaxOccurs,
                                                                element.IsNillable,
                                                                false).Name;
                            else if (String.IsNullOrEmpty(element.SchemaTypeName.Name))
                                fieldType = this.ResolveRodlType(element.RefName.Name, element.RefName.Namespace, field);
                            else
                                fieldType = this.ResolveRodlType(element.SchemaTypeName.Name, element.SchemaTypeName.Namespace, field);
                        }
                        else
                            fieldType = this.CreateRodlComplexSequenceType(wsdlTypeName, seq).Name;
                    }
                    // An all group is also built as a nested sequence struct and is then flattened
                    // below like any other struct type.
                    if (schemaObject is XmlSchemaAll)
                        fieldType = this.CreateRodlComplexSequenceType(wsdlTypeName, (XmlSchemaAll)schemaObject).Name;
                    if (schemaObject is XmlSchemaElement)
                    {
                        XmlSchemaElement element = (XmlSchemaElement)schemaObject;
                        if (!string.IsNullOrEmpty(element.Name))
                            field.Name = element.Name;
                        // A repeated element alternative reuses an array found under the element's
                        // qualified name. Otherwise it creates an anonymous array named after the
                        // element plus "Array".
                        if (element.MaxOccurs > 1)
                        {
                            string wsdlElementName = FormatWsdlTypeName(element.QualifiedName.Name, element.QualifiedName.Namespace);
                            if (this.fWsdlRegisteredArrayTypes.ContainsKey(wsdlElementName))
                                fieldType = this.ResolveRodlType(wsdlElementName, null);
                            else
                            {
                                XmlQualifiedName rodlTypeName = (string.IsNullOrEmpty(element.RefName.Name))
                                                                ? element.SchemaTypeName
                                                                : element.RefName;
                                fieldType = (CreateRodlArrayType(new XmlQualifiedName(element.QualifiedName.Name + "Array", element.QualifiedName.Namespace), element, element.QualifiedName, rodlTypeName, element.Name, element.MinOccurs, element.MaxOccurs, element.IsNillable, true) as RodlEntity).Name;
                            }
                            if (element.IsNillable)
                                NillableTypeWrapper.MarkRodlEntityNillable(field);
                        }
                        else if (String.IsNullOrEmpty(element.SchemaTypeName.Name))
                            fieldType = this.ResolveRodlType(element.RefName.Name, element.RefName.Namespace, field);
                        else
                            fieldType = this.ResolveRodlType(element.SchemaTypeName.Name, element.SchemaTypeName.Namespace, field);
                    }
                    // Any alternative resolving to an existing struct is flattened, including a
                    // named complex type referenced by an element. The nested struct stays in the
                    // library until RemoveUnusedRodlTypes drops it when nothing else uses it.
                    RodlStruct subStruct = this.GetRegisteredRodlStructType(fieldType);
                    if (subStruct != null)
                    {
                        if (subStruct != null)
                            foreach (RodlField subField in subStruct)
                            {
                                RodlField copyField = new RodlField();
                                copyField.Name = subField.Name;
                                copyField.DataType = subField.DataType;
                                if (subField.CustomAttributes != null)
                                    foreach (DictionaryEntry entry in subField.CustomAttributes)
                                        copyField.CustomAttributes.Add(entry.Key as string, entry.Value as string);
                                // Every copied field is forced optional and single, whatever its
                                // bounds were in the nested struct, because only one alternative
                                // of a choice is present.
                                copyField.CustomAttributes["minOccurs"] = "0";
                                copyField.CustomAttributes["maxOccurs"] = "1";
                                rodlStruct.Items.Add(copyField);
                            }
                    }
                    else
                    {
                        // Non-struct alternatives are added as a single optional field carrying
                        // the resolved type.
                        field.DataType = fieldType;
                        field.CustomAttributes["minOccurs"] = "0";
                        field.CustomAttributes["maxOccurs"] = "1";
                        rodlStruct.Items.Add(field);
                    }
                }
            this.fRodlLibrary.Structs.Add(rodlStruct);
            return rodlStruct;
        }

        /// <summary>
        /// Selects how a complex type is built, in this order. Attribute-only or simple-content
        /// types become a synthetic sequence. A single repeated referenced element becomes an
        /// array. Sequence or all groups become a struct, and a choice becomes a choice struct. A
        /// SOAP-encoded array restriction becomes an array, and a complex-content extension becomes
        /// a derived struct. Anything else becomes an empty struct. It returns null only for a null
        /// definition.
        /// </summary>
        internal RodlEntity CreateRodlComplexType(XmlQualifiedName wsdlTypeName, XmlSchemaComplexType wsdlTypeDefinition)
        {
            // Used as the upper bound for SOAP-encoded arrays without a particle, which
            // CreateRodlArrayType writes out as maxOccurs "-1".
            int unboundedCost = -1;
            if (wsdlTypeDefinition == null)
                return null;
            // Types made only of attributes, and simple-content extensions and restrictions, are
            // rebuilt as a synthetic sequence. Every attribute becomes a string element. The
            // simple content itself becomes an element named "Value".
            if (wsdlTypeDefinition.Attributes?.Count > 0 && wsdlTypeDefinition.Particle == null ||
                wsdlTypeDefinition.ContentModel is XmlSchemaSimpleContent)
            {
                // SimpleContent Extension - treat as sequence
                XmlSchemaSimpleContentExtension wsdlSimpleContentExtension = null;
                XmlQualifiedName wsdlSimpleContentBaseTypeName = null;
                XmlSchemaComplexContentExtension wsdlComplexContentExtension = null;
                XmlSchemaSequence seq = new XmlSchemaSequence();
                XmlSchemaObjectCollection attrs = null;
                List<string> visibleAttributesNames = new List<string>();
                // A simple-content type gets a first element "Value" holding the base type. Its
                // attributes come from the extension or restriction, whichever is present.
                if (wsdlTypeDefinition.ContentModel is XmlSchemaSimpleContent)
                {
                    wsdlSimpleContentExtension = wsdlTypeDefinition.ContentModel.Content as XmlSchemaSimpleContentExtension;
                    XmlSchemaSimpleContentRestriction wsdlSimpleContentRestriction = wsdlTypeDefinition.ContentModel.Content as XmlSchemaSimpleContentRestriction;
                    wsdlSimpleContentBaseTypeName = wsdlSimpleContentExtension?.BaseTypeName ?? wsdlSimpleContentRestriction.BaseTypeName;
                    attrs = wsdlSimpleContentExtension?.Attributes ?? wsdlSimpleContentRestriction.Attributes;
                    XmlSchemaElement valElem;
                    valElem = new XmlSchemaElement();
                    valElem.Name = "Value";
                    valElem.SchemaTypeName = wsdlSimpleContentBaseTypeName;
                    seq.Items.Add(valElem);
                }
                else if (wsdlTypeDefinition.ContentModel is XmlSchemaComplexContent)
                {
                    wsdlComplexContentExtension = wsdlTypeDefinition.ContentModel.Content as XmlSchemaComplexContentExtension;
                    attrs = wsdlComplexContentExtension.Attributes;
                }
                else
                    attrs = wsdlTypeDefinition.Attributes;
                // Attributes are declared as strings whatever their schema type, keeping their
                // name and reference.
                XmlQualifiedName stringType = new XmlQualifiedName("string", "http://www.w3.org/2001/xmlschema");
                if (attrs != null)
                    foreach (XmlSchemaObject attr in attrs)
                    {
                        XmlSchemaAttribute attribute = attr as XmlSchemaAttribute;
                        if (attribute != null)
                        {
                            XmlSchemaElement attrElem;
                            attrElem = new XmlSchemaElement();
                            attrElem.Name = attribute.Name;
                            attrElem.RefName = attribute.RefName;
                            attrElem.SchemaTypeName = stringType;
                            seq.Items.Add(attrElem);
                            visibleAttributesNames.Add(attrElem.Name);
                        }
                    }
                // The synthetic sequence goes through the normal sequence path, so the attribute
                // elements become ordinary fields with SoapName set.
                RodlComplexEntity seqRodl = (this.CreateRodlComplexSequenceType(wsdlTypeName, seq) as RodlComplexEntity);
                if (wsdlSimpleContentBaseTypeName != null)
                {
                    seqRodl.CustomAttributes.Add("IsSimpleTypeExtension", "1");
                    seqRodl.CustomAttributes.Add("SimpleType", wsdlSimpleContentBaseTypeName.Name);
                }
                // An unknown base type is queued, so the ancestor is settled after all types
                // exist.
                if (wsdlComplexContentExtension != null)
                    (seqRodl as RodlEntityWithAncestor).AncestorName = this.ResolveRodlType(wsdlComplexContentExtension.BaseTypeName.Name, wsdlComplexContentExtension.BaseTypeName.Namespace, seqRodl);
                // Records the attribute-derived field names comma-separated, e.g. "id,lang", so
                // they can be told apart from elements.
                string attributesNames = string.Join(",", visibleAttributesNames.ToArray());
                seqRodl.CustomAttributes.Add("AttributesNames", attributesNames);
                return seqRodl;
            }
            else if (wsdlTypeDefinition.Particle is XmlSchemaSequence &&
                     ((XmlSchemaSequence)wsdlTypeDefinition.Particle).Items.Count == 1)
            {
                // A sequence holding exactly one element is checked for the array shape before the
                // general sequence case.
                XmlSchemaSequence seq = (XmlSchemaSequence)wsdlTypeDefinition.Particle;
                XmlSchemaElement element = seq.Items[0] as XmlSchemaElement;
                // Only a repeated element without a name, i.e. a reference, makes the whole type
                // an array. A named repeated element becomes a one-field struct whose field is an
                // array.
                if (element != null && element.MaxOccurs > 1 && string.IsNullOrEmpty(element.Name))
                    return this.CreateRodlArrayType(
                                            wsdlTypeName,
                                            element, 
                                            wsdlTypeDefinition.QualifiedName,
                                            (!string.IsNullOrEmpty(element.SchemaTypeName.Name)) ? element.SchemaTypeName : element.RefName,
                                            element.Name,
                                            element.MinOccurs,
                                            element.MaxOccurs, 
                                            element.IsNillable,
                                            false);
                return this.CreateRodlComplexSequenceType(wsdlTypeName, (XmlSchemaSequence)wsdlTypeDefinition.Particle);
            }
            else if (wsdlTypeDefinition.Particle is XmlSchemaAll || wsdlTypeDefinition.Particle is XmlSchemaSequence)
                return this.CreateRodlComplexSequenceType(wsdlTypeName, (XmlSchemaGroupBase)wsdlTypeDefinition.Particle);
            else if (wsdlTypeDefinition.Particle is XmlSchemaChoice)
                return this.CreateRodlComplexChoiceType(wsdlTypeName, (XmlSchemaChoice)wsdlTypeDefinition.Particle);

            // Complex content is reached only when the type has no direct particle, since every
            // particle kind handled above has already returned.
            XmlSchemaComplexContent wsdlComplexContent = wsdlTypeDefinition.ContentModel as XmlSchemaComplexContent;
            if (wsdlComplexContent != null)
            {
                XmlSchemaComplexContentRestriction wsdlRestriction = wsdlComplexContent.Content as XmlSchemaComplexContentRestriction;
                // SOAP-encoded arrays restrict the encoding Array type and declare the item type
                // in a foreign arrayType attribute, which System.Xml.Schema leaves in
                // UnhandledAttributes.
                if (wsdlRestriction != null && (wsdlRestriction.BaseTypeName == WsdlArrayType || wsdlRestriction.BaseTypeName == WsdlArrayTypeRefName))
                {
                    if (wsdlRestriction.Attributes != null)
                        foreach (XmlSchemaAttribute attribute in wsdlRestriction.Attributes)
                        {
                            // The first arrayType attribute found decides the array. Its value,
                            // e.g. "tns:Item[]", is resolved against the attribute's scope to an
                            // item type.
                            if (attribute.UnhandledAttributes != null)
                                foreach (XmlAttribute attr in attribute.UnhandledAttributes)
                                    if (attr.LocalName == "arrayType")
                                        return CreateRodlArrayType(wsdlTypeName, null, wsdlTypeDefinition.QualifiedName, ResolveWsdlArrayItemType(attr.Value, attribute), string.Empty, wsdlTypeDefinition.Particle?.MinOccurs ?? 0, wsdlTypeDefinition.Particle?.MaxOccurs ?? unboundedCost, false, false);
                        }
                }

                // An extension with a sequence or all group becomes a struct whose ancestor is the
                // base type, with only the extension's own elements as fields.
                XmlSchemaComplexContentExtension wsdlExtension = wsdlComplexContent.Content as XmlSchemaComplexContentExtension;
                if (wsdlExtension != null && (wsdlExtension.Particle is XmlSchemaAll ||
                                              wsdlExtension.Particle is XmlSchemaSequence))
                {
                    XmlSchemaGroupBase wsdlGroup = (XmlSchemaGroupBase)wsdlExtension.Particle;
                    RodlEntityWithAncestor ancestortedEntity = this.CreateRodlComplexSequenceType(wsdlTypeName, wsdlGroup) as RodlEntityWithAncestor;
                    // An unknown base type is queued with the new struct, so the ancestor is
                    // settled after all types exist.
                    ancestortedEntity.AncestorName = this.ResolveRodlType(wsdlExtension.BaseTypeName.Name, wsdlExtension.BaseTypeName.Namespace, ancestortedEntity);
                    return ancestortedEntity;
                }
            }
            // Every other shape still yields a registered, empty struct, so references to the name
            // resolve.
            return this.CreateRodlComplexSequenceType(wsdlTypeName, new XmlSchemaSequence());
        }

        /// <summary>
        /// Builds an enum with one value per non-empty enumeration facet, in schema order. Other
        /// facets are skipped.
        /// </summary>
        internal RodlEntity CreateRodlEnumerationType(XmlQualifiedName wsdlTypeName, XmlSchemaSimpleTypeRestriction enumerationElements)
        {
            RodlEnum rodlEnum = new RodlEnum();
            this.RegisterRodlType(wsdlTypeName.Name, wsdlTypeName.Namespace, rodlEnum);
            if (enumerationElements.Facets != null)
                foreach (XmlSchemaObject elementObject in enumerationElements.Facets)
                {
                    XmlSchemaEnumerationFacet element = elementObject as XmlSchemaEnumerationFacet;
                    if (element == null)
                        continue;
                    string value = element.Value;
                    if (string.IsNullOrEmpty(value))
                        continue;

                    RodlEnumValue rodlValue = new RodlEnumValue();

                    // Values that start with a digit get an "enum" prefix to form a usable name:
                    // "1" becomes "enum1", while "red" stays "red".
                    if (char.IsDigit(value[0]))
                        rodlValue.Name = "enum" + value;
                    else
                        rodlValue.Name = value;
                    // SoapName is set only when the name differs from the original value, as in
                    // the prefixed case.
                    if (value != rodlValue.Name)
                        rodlValue.CustomAttributes["SoapName"] = value;
                    rodlEnum.Items.Add(rodlValue);
                }
            fRodlLibrary.Enums.Add(rodlEnum);
            return rodlEnum;
        }

        /// <summary>
        /// Turns a simple type into an enum when its first facet is an enumeration, and otherwise
        /// into an alias of its base type.
        /// </summary>
        internal void CreateRodlSimpleType(XmlQualifiedName wsdlTypeName, XmlSchemaSimpleType wsdlTypeDefinition)
        {
            if (wsdlTypeDefinition == null)
                return;

            XmlSchemaSimpleTypeRestriction wsdlRestriction = null;
            if (wsdlTypeDefinition.Content is XmlSchemaSimpleTypeRestriction)
                wsdlRestriction = (wsdlTypeDefinition.Content as XmlSchemaSimpleTypeRestriction);

            // A list is handled as its inline item type. A list with a named item type has a null
            // ItemType, so nothing is registered for it.
            if (wsdlTypeDefinition.Content is XmlSchemaSimpleTypeList)
                wsdlRestriction = (wsdlTypeDefinition.Content as XmlSchemaSimpleTypeList).ItemType?.Content as XmlSchemaSimpleTypeRestriction;

            if (wsdlRestriction == null)
                return;

            // Only the first facet is checked. A restriction whose first facet is a pattern or
            // length becomes an alias even if enumerations follow.
            if (wsdlRestriction.Facets.Count > 0 && wsdlRestriction.Facets[0] is XmlSchemaEnumerationFacet)
                this.CreateRodlEnumerationType(wsdlTypeName, wsdlRestriction);
            else
            {
                // For example, a simple type "Zip" in urn:x restricting xs:string maps "urn:x:Zip"
                // to the formatted string type. An existing alias, such as one from an element
                // declaration, is kept.
                string wsdlTypeNameKey = FormatWsdlTypeName(wsdlTypeName.Name, wsdlTypeName.Namespace);
                if (!this.fWsdlTypeAliases.ContainsKey(wsdlTypeNameKey))
                    this.fWsdlTypeAliases.Add(wsdlTypeNameKey, FormatWsdlTypeName(wsdlRestriction.BaseTypeName.Name, wsdlRestriction.BaseTypeName.Namespace));
            }
        }

        /// <summary>
        /// Settles every queued reference once all types are registered.
        /// </summary>
        internal void ResolveUnkonownRodlTypes()
        {
            if (this.fWsdlUnresolvedTypes != null)
                foreach (WsdlUnknownTypeReference unknownTypeReference in this.fWsdlUnresolvedTypes)
                {
                    if (unknownTypeReference == null)
                        continue;
                    // Passing null as the entity means no new reference is appended while the list
                    // is being enumerated, which List enumeration would reject. A name that is
                    // still unknown resolves to "unknown".
                    unknownTypeReference.ResolveReference(this.ResolveRodlType(unknownTypeReference.WsdlTypeName, null));
                }
        }

        /// <summary>
        /// Turns an arrayType value into the qualified name of its item type, looking up the prefix
        /// from the given schema object outwards.
        /// </summary>
        internal XmlQualifiedName ResolveWsdlArrayItemType(string wsdlTypeDefinition, XmlSchemaObject scope)
        {
            // The last colon splits the prefix from the local name, and "[" ends the local name.
            // For example, "tns:Item[]" gives Item in the namespace that "tns" is declared for:
            // on the attribute or an enclosing schema object, else on the description. Text
            // before the colon that is no declared prefix is kept as the namespace.
            int ns = wsdlTypeDefinition.LastIndexOf(':');
            // A value without a colon (ns = -1) has an empty namespace, so "Item[]" gives Item
            // with no namespace. A leading colon (ns = 0) is also taken as having no prefix.
            string namespaceString = (ns > 0) ? wsdlTypeDefinition.Substring(0, ns) : string.Empty;
            XmlQualifiedName declaration = null;
            for (; ns > 0 && declaration == null && scope != null; scope = scope.Parent)
                declaration = Array.Find(scope.Namespaces.ToArray(), prefix => prefix.Name == namespaceString);
            if (ns > 0 && declaration == null && this.fWsdlNamespaces != null)
                declaration = Array.Find(this.fWsdlNamespaces.ToArray(), prefix => prefix.Name == namespaceString);
            if (declaration != null)
                namespaceString = declaration.Namespace;
            // The search starts after the colon. A value with no '[' after the name yields the
            // fixed "unknown" name in the XML Schema namespace.
            int openBracket = wsdlTypeDefinition.IndexOf('[', ns + 1);
            if (openBracket> ns)
                return new XmlQualifiedName(wsdlTypeDefinition.Substring(ns + 1, openBracket - ns - 1), namespaceString);
            return new XmlQualifiedName("unknown", "http://www.w3.org/2001/xmlschema");
        }

        /// <summary>
        /// Collects into dependencyTree every type name reachable from typeName: array element
        /// types, struct field types, ancestors and derived structs. The name is added before
        /// recursing, so cycles and repeats stop at once.
        /// </summary>
        internal void BuildDependencyTree(IDictionary<string, bool> dependencyTree, string typeName)
        {
            if (dependencyTree.ContainsKey(typeName))
                return;
            // The name is added even for primitives and unknown names, which only matters for the
            // lookups in ClearRodlEntityCollection.
            dependencyTree.Add(typeName, true);
            if (fRodlLibrary.Arrays != null)
                foreach (RodlArray rodlArray in fRodlLibrary.Arrays)
                {
                    if (rodlArray.Name != typeName)
                        continue;
                    this.BuildDependencyTree(dependencyTree, rodlArray.ElementType);
                    return;
                }
            // For a struct, its derived structs are also walked, so a struct derived from a used
            // struct is kept even if nothing names it directly.
            if (this.fRodlLibrary.Structs != null)
                foreach (RodlStruct rodlStruct in this.fRodlLibrary.Structs)
                {
                    if (rodlStruct.Name != typeName)
                        continue;
                    if (rodlStruct != null)
                        foreach (RodlField rodlStructField in rodlStruct)
                            this.BuildDependencyTree(dependencyTree, rodlStructField.DataType);
                    if (!String.IsNullOrEmpty(rodlStruct.AncestorName))
                        this.BuildDependencyTree(dependencyTree, rodlStruct.AncestorName);
                    // The whole struct list is scanned for descendants each time a struct is
                    // reached, so the cost grows with the number of structs per struct visited.
                    EntityCollection structs = this.fRodlLibrary.Structs;
                    if (structs != null)
                        foreach (RodlStruct subStruct in structs)
                            if (subStruct.AncestorName == typeName)
                                this.BuildDependencyTree(dependencyTree, subStruct.Name);
                    return;
                }
            // Reached only when typeName is neither an array nor a struct. All exception field
            // types are then walked, whatever the name is.
            if (this.fRodlLibrary.Exceptions != null)
                foreach (RodlException rodlException in this.fRodlLibrary.Exceptions)
                {
                    if (rodlException != null)
                        foreach (RodlField rodlExceptionField in rodlException)
                            this.BuildDependencyTree(dependencyTree, rodlExceptionField.DataType);
                }
        }

        /// <summary>
        /// Removes from entityCollection every entity whose exact name is not in dependencyTree.
        /// Names are gathered first and removed afterwards, so the collection is not changed while
        /// it is being enumerated.
        /// </summary>
        internal static void ClearRodlEntityCollection(IDictionary<string, bool> dependencyTree, EntityCollection entityCollection)
        {
            IList<String> entitiesForRemoval = new List<String>(128);
            if (entityCollection != null)
                foreach (RodlEntity rodlEntity in entityCollection)
                {
                    if (!dependencyTree.ContainsKey(rodlEntity.Name))
                        entitiesForRemoval.Add(rodlEntity.Name);
                }
            if (entitiesForRemoval != null)
                foreach (String entityName in entitiesForRemoval)
                    entityCollection.RemoveEntity(entityCollection.FindEntity(entityName));
        }

        /// <summary>
        /// Prefixes "_" when a field's name equals its type name ignoring case, e.g. "address" of
        /// type "Address" becomes "_address". This differs from the exact-case check done while
        /// building sequences.
        /// </summary>
        internal static void AdjustTypedEntityName(RodlTypedEntity entity)
        {
            if (String.Equals(entity.Name, entity.DataType, StringComparison.OrdinalIgnoreCase))
                entity.Name = "_" + entity.Name;
        }
        #endregion

        #region Helper Methods for ServiceBuilder

        /// <summary>
        /// Builds the dictionary key for a qualified name as "namespace:name", or the bare name
        /// when the namespace is empty. For example ("Order", "urn:shop") gives "urn:shop:Order".
        /// </summary>
        public static string FormatWsdlTypeName(string wsdlTypeName, string wsdlTypeNamespace)
        {
            if (string.IsNullOrEmpty(wsdlTypeNamespace))
                return wsdlTypeName;
            // The two namespaces compared here are matched ignoring case and then upper-cased, so
            // their keys agree whatever casing the schema used.
            if (string.Equals(wsdlTypeNamespace, "http://www.w3.org/2001/xmlschema", StringComparison.OrdinalIgnoreCase)
                || string.Equals(wsdlTypeNamespace, "http://schemas.microsoft.com/2003/10/Serialization/", StringComparison.OrdinalIgnoreCase))
                wsdlTypeNamespace = wsdlTypeNamespace.ToUpperInvariant();
            return string.Format("{0}:{1}", wsdlTypeNamespace, wsdlTypeName);
        }

        /// <summary>
        /// Files one top-level schema object for later creation. Named types go into the simple or
        /// complex dictionary, an element with a named type becomes an alias, and an element with
        /// an inline type is filed under the element's name.
        /// </summary>
        public void RegisterWsdlDataType(XmlSchemaObject wsdlTypeDefinition, string targetNamespace)
        {
            XmlSchemaType xmlSchemaType = wsdlTypeDefinition as XmlSchemaType;
            if (xmlSchemaType != null)
            {
                XmlQualifiedName qualifiedTypeName = xmlSchemaType.QualifiedName;
                // A type or element without a namespace takes targetNamespace, so keys from one
                // schema share its namespace.
                if (string.IsNullOrEmpty(qualifiedTypeName.Namespace))
                    qualifiedTypeName = new XmlQualifiedName(xmlSchemaType.Name, targetNamespace);
                XmlSchemaSimpleType simpleType = wsdlTypeDefinition as XmlSchemaSimpleType;
                if (simpleType != null)
                    this.fWsdlSimpleTypes.Add(FormatWsdlTypeName(qualifiedTypeName.Name, qualifiedTypeName.Namespace), new WsdlTypeInfo(qualifiedTypeName, simpleType));
                else
                {
                    XmlSchemaComplexType complexType = wsdlTypeDefinition as XmlSchemaComplexType;
                    if (complexType != null)
                        this.fWsdlComplexTypes.Add(FormatWsdlTypeName(qualifiedTypeName.Name, qualifiedTypeName.Namespace), new WsdlTypeInfo(qualifiedTypeName, complexType));
                }
                return;
            }
            XmlSchemaElement element = wsdlTypeDefinition as XmlSchemaElement;
            if (element != null)
            {
                XmlQualifiedName qualifiedTypeName = element.QualifiedName;
                if (string.IsNullOrEmpty(qualifiedTypeName.Namespace))
                    qualifiedTypeName = new XmlQualifiedName(element.Name, targetNamespace);
                // Dictionary.Add throws when a simple type, complex type or alias with the same
                // qualified name was already filed.
                if (element.SchemaType == null)
                    this.fWsdlTypeAliases.Add(FormatWsdlTypeName(qualifiedTypeName.Name, qualifiedTypeName.Namespace), FormatWsdlTypeName(element.SchemaTypeName.Name, element.SchemaTypeName.Namespace));
                else
                {
                    XmlSchemaSimpleType simpleType = element.SchemaType as XmlSchemaSimpleType;
                    if (simpleType != null)
                        this.fWsdlSimpleTypes.Add(FormatWsdlTypeName(qualifiedTypeName.Name, qualifiedTypeName.Namespace), new WsdlTypeInfo(qualifiedTypeName, simpleType));
                    else
                    {
                        XmlSchemaComplexType complexType = element.SchemaType as XmlSchemaComplexType;
                        if (complexType != null)
                            this.fWsdlComplexTypes.Add(FormatWsdlTypeName(qualifiedTypeName.Name, qualifiedTypeName.Namespace), new WsdlTypeInfo(qualifiedTypeName, complexType));
                    }
                }
            }
        }

        /// <summary>
        /// Must run after every RegisterWsdlDataType call, because it only reads the dictionaries
        /// those calls filled.
        /// </summary>
        public void CreateRodlDataTypes()
        {
            // Simple types come first, so their enums and aliases exist before complex types
            // resolve field types against them.
            if (this.fWsdlSimpleTypes != null)
                foreach (WsdlTypeInfo wsdlType in fWsdlSimpleTypes.Values)
                    this.CreateRodlSimpleType(wsdlType.TypeName, wsdlType.TypeDefinition as XmlSchemaSimpleType);
            if (this.fWsdlComplexTypes != null)
                foreach (WsdlTypeInfo wsdlType in fWsdlComplexTypes.Values)
                    this.CreateRodlComplexType(wsdlType.TypeName, wsdlType.TypeDefinition as XmlSchemaComplexType);
            // Runs last, when every struct, array and enum has been registered.
            this.ResolveUnkonownRodlTypes();
        }

        /// <summary>
        /// Returns the RODL type name for an element inside the type named wsdlTypeName. Inline
        /// types are created under the name "{Parent}_{element}" in the parent's namespace, and
        /// repeated elements are wrapped in arrays.
        /// </summary>
        public string ResolveRodlType(XmlQualifiedName wsdlTypeName, XmlSchemaGroupBase wsdlSequenceDefinition, XmlSchemaElement element, RodlEntity rodlEntity)
        {
            if (element.SchemaType != null)
            {
                // For example, an element "item" with an inline type inside "Order" in urn:x gives
                // the type "Order_item" in urn:x.
                XmlQualifiedName virtualType = new XmlQualifiedName(string.Format("{0}_{1}", wsdlTypeName.Name, element.QualifiedName.Name), wsdlTypeName.Namespace);
                string elementTypeName = "";
                XmlSchemaComplexType wsdlComplexType = element.SchemaType as XmlSchemaComplexType;
                if (wsdlComplexType != null)
                    elementTypeName = this.CreateRodlComplexType(virtualType, wsdlComplexType).Name;
                XmlSchemaSimpleType wsdlSimpleType = element.SchemaType as XmlSchemaSimpleType;
                if (wsdlSimpleType != null)
                {
                    // An inline simple restriction resolves to its base type, so an inline
                    // enumeration is typed as its base rather than as an enum. An inline list or
                    // union yields an empty type name.
                    XmlSchemaSimpleTypeRestriction wsdlRestriction = wsdlSimpleType.Content as XmlSchemaSimpleTypeRestriction;
                    if (wsdlRestriction != null)
                        return this.ResolveRodlType(wsdlRestriction.BaseTypeName.Name, wsdlRestriction.BaseTypeName.Namespace, rodlEntity);
                    elementTypeName = "";
                }
                if (String.IsNullOrEmpty(elementTypeName))
                    return string.Empty;
                // A repeated inline complex element becomes an array named after the inline type
                // plus "Array", e.g. "Order_itemArray".
                if (element.MaxOccurs > 1)
                    elementTypeName = this.CreateRodlArrayType(new XmlQualifiedName(virtualType.Name + "Array", virtualType.Namespace), element, element.SchemaTypeName, virtualType, virtualType.Name, element.MinOccurs, element.MaxOccurs, element.IsNillable, true).Name;
                return elementTypeName;
            }
            // Single elements use their named type, or the referenced element's name when they
            // have no type name. Unknown names are queued against rodlEntity.
            if (element.MaxOccurs <= 1)
            {
                if (String.IsNullOrEmpty(element.SchemaTypeName.Name))
                    return this.ResolveRodlType(element.RefName.Name, element.RefName.Namespace, rodlEntity);
                return this.ResolveRodlType(element.SchemaTypeName.Name, element.SchemaTypeName.Namespace, rodlEntity);
            }

            // A repeated element of type Item named item gives "Item_item_Array". When
            // fWsdlRegisteredArrayTypes already holds that key the existing array is reused;
            // otherwise a new array is created under that name.
            string elementNamePart = string.IsNullOrEmpty(element.Name) ? "" : "_" + element.Name + "_";
            string wsdlArrayName = element.SchemaTypeName.Name + elementNamePart + "Array";
            string wsdlFullArrayName = FormatWsdlTypeName(wsdlArrayName, element.SchemaTypeName.Namespace);
            if (this.fWsdlRegisteredArrayTypes.ContainsKey(wsdlFullArrayName))
                return this.ResolveRodlType(wsdlFullArrayName, rodlEntity);
            else
                return CreateRodlArrayType(new XmlQualifiedName(wsdlArrayName, element.SchemaTypeName?.Namespace), element, element.SchemaTypeName, (!string.IsNullOrEmpty(element.RefName.Name) ? element.RefName : element.SchemaTypeName), element.Name, element.MinOccurs, element.MaxOccurs, element.IsNillable, true).Name;
        }

        /// <summary>
        /// Formats the qualified name into a dictionary key and resolves it.
        /// </summary>
        public string ResolveRodlType(string wsdlTypeName, string wsdlTypeNamespace, RodlEntity rodlEntity)
        {
            return this.ResolveRodlType(FormatWsdlTypeName(wsdlTypeName, wsdlTypeNamespace), rodlEntity);
        }

        /// <summary>
        /// Resolves a formatted WSDL name to a RODL type name, following aliases first. A Binary
        /// mapping also records the encoding on the entity.
        /// </summary>
        public string ResolveRodlType(string wsdlTypeName, RodlEntity rodlEntity)
        {
            // The alias is followed for the lookup, but the Encoding attribute below is taken from
            // the name as given.
            string realTypeName = this.ResolveWsdlTypeAlias(wsdlTypeName);
            if (this.fWsdlRegisteredTypes.ContainsKey(realTypeName))
            {
                string rodlTypeName = this.fWsdlRegisteredTypes[realTypeName];
                // The lower-cased XML Schema namespace prefix is removed, so an XML Schema
                // base64Binary name gives an Encoding of "base64binary".
                if (rodlTypeName == "Binary" && rodlEntity != null)
                    rodlEntity.CustomAttributes["Encoding"] = wsdlTypeName.ToLowerInvariant().Replace("http://www.w3.org/2001/xmlschema:", string.Empty);
                return rodlTypeName;
            }
            // An unknown name with an entity is queued and the reference's placeholder name is
            // returned. ResolveUnkonownRodlTypes settles it once all types exist.
            if (rodlEntity != null)
            {
                WsdlUnknownTypeReference typeReference = new WsdlUnknownTypeReference(wsdlTypeName, String.Empty, rodlEntity);
                this.fWsdlUnresolvedTypes.Add(typeReference);
                return typeReference.RodlTypeName;
            }
            // With no entity to update later, an unknown name becomes "unknown" at once.
            return "unknown";
        }

        /// <summary>
        /// Runs the name check in AdjustTypedEntityName over every field of every struct and
        /// exception in the library.
        /// </summary>
        public void AdjustRodlFieldNames()
        {
            if (this.fRodlLibrary.Structs != null)
                foreach (RodlStruct rodlStruct in this.fRodlLibrary.Structs)
                {
                    EntityCollection structItems = rodlStruct.Items;
                    if (structItems != null)
                        foreach (RodlField structField in structItems)
                            AdjustTypedEntityName(structField);
                }
            if (this.fRodlLibrary.Exceptions != null)
                foreach (RodlException rodlException in this.fRodlLibrary.Exceptions)
                {
                    EntityCollection emEntities = rodlException.Items;
                    if (emEntities != null)
                        foreach (RodlField emField in emEntities)
                            AdjustTypedEntityName(emField);
                }
        }

        /// <summary>
        /// The roots are the parameter types of each operation on each service's default interface.
        /// Arrays, structs and enums not reached from them are removed, while exceptions and
        /// services stay.
        /// </summary>
        public void RemoveUnusedRodlTypes()
        {
            IDictionary<string, bool> dependencyTree = new Dictionary<string, bool>(128);
            // A service without a default interface adds no roots.
            if (this.fRodlLibrary.Services != null)
                foreach (RodlService rodlService in this.fRodlLibrary.Services)
                {
                    RodlInterface rodlInterface = rodlService.DefaultInterface;
                    if (rodlInterface != null)
                        foreach (RodlOperation rodlOperation in rodlInterface)
                        {
                            EntityCollection parameters = rodlOperation.Items;
                            if (parameters != null)
                                foreach (RodlParameter parameter in parameters)
                                    this.BuildDependencyTree(dependencyTree, parameter.DataType);
                        }
                }
            // All roots are collected before any removal, so a type used by several operations is
            // kept.
            ClearRodlEntityCollection(dependencyTree, this.fRodlLibrary.Arrays);
            ClearRodlEntityCollection(dependencyTree, this.fRodlLibrary.Structs);
            ClearRodlEntityCollection(dependencyTree, this.fRodlLibrary.Enums);
        }

        /// <summary>
        /// Linear search by exact name that returns the first matching struct, or null when none
        /// matches, including for a null name.
        /// </summary>
        public RodlStruct GetRegisteredRodlStructType(string typeName)
        {
            if (fRodlLibrary.Structs != null)
                foreach (RodlStruct rodlStruct in this.fRodlLibrary.Structs)
                    if (rodlStruct.Name == typeName)
                        return rodlStruct;
            return null;
        }

        #endregion
    }
}
