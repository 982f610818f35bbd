/*
 * Converts a WSDL document, read from a URI or from raw text, into a RodlLibrary that describes
 * its SOAP services, operations, parameters, exceptions and data types. ParseWsdl runs a fixed
 * sequence of steps: it loads and possibly merges the WSDL, creates the library and a
 * WsdlTypeManager, collects every schema reachable through imports and includes, then registers
 * and builds the data types. It then captures the message collection and turns each selected port
 * into a RodlService. Operation and fault processing read fields filled by earlier steps
 * (fMessageCollection, fTypeManager, fRodlLibrary), so the steps must keep this order. Optional
 * wrapper passes, removal of unused types and field-name adjustment finish the library before it
 * is named.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using System.Web.Services.Description;
using System.Web.Services;
using System.Web;

using BranoMex.SDK.Rodl;
using BranoMex.SDK;


namespace BriroRia.WsdlParser
{
    /// <summary>
    /// Holds all state for one conversion. The constructors that take a URI or a WSDL string parse
    /// at once. The option-only constructors leave parsing to a later ParseWsdl call.
    /// </summary>
    public sealed class WsdlParser
    {
        /// <summary>
        /// Source location. When set, LoadWsdl reads from it instead of fRawWsdlSource, and it also
        /// serves as the base for resolving relative schema locations and for merging WSDL imports.
        /// </summary>
        private Uri fWsdlUri;
        /// <summary>
        /// WSDL text that LoadWsdl parses only when fWsdlUri is null.
        /// </summary>
        private String fRawWsdlSource;
        /// <summary>
        /// Root description after loading and any merge. Services, messages, namespace declarations
        /// and the target namespace are all read from it.
        /// </summary>
        private ServiceDescription fWsdlRootService;
        /// <summary>
        /// Messages of the root description, set by ProcessMessages. ProcessOperation,
        /// ProcessFaults and GetSOAPOverrideNameForMessage look messages up here by name, so it
        /// must be filled before ProcessServices runs.
        /// </summary>
        private MessageCollection fMessageCollection;
        /// <summary>
        /// Library under construction. It is replaced by each ParseWsdl call and returned by
        /// GetRodlLibrary.
        /// </summary>
        private RodlLibrary fRodlLibrary;
        /// <summary>
        /// Importer whose Schemas hold the root's embedded schemas plus every schema reached
        /// through xs:import. ProcessDataTypes registers the types of all of them.
        /// </summary>
        private ServiceDescriptionImporter fWsdlImportedNamespaces;
        /// <summary>
        /// Type manager bound to the current fRodlLibrary. It resolves WSDL element and type names
        /// to RODL type names and looks up registered structs.
        /// </summary>
        private WsdlTypeManager fTypeManager;

        /// <summary>
        /// When true, ParseWsdl runs the nillable, optional and anonymous-array wrapper passes
        /// after the services are built.
        /// </summary>
        private bool fCreateWrappersForNillableTypes;
        /// <summary>
        /// When true, every port of a service becomes its own RodlService; otherwise only one port
        /// per service is used.
        /// </summary>
        private bool fImportAllBindings;
        /// <summary>
        /// Passed to WsdlTypeManager. The constructor replaces null or empty with "UTF8String", so
        /// this field is never empty.
        /// </summary>
        private string fStringTypeMapping;
        /// <summary>
        /// Explicit library name. When empty, SetRodlLibraryName derives a name from the first
        /// service instead.
        /// </summary>
        private string fLibraryName;
        /// <summary>
        /// Applied to the library only when it is not null or empty; otherwise the library's
        /// Namespace is left unset.
        /// </summary>
        private string fLibraryNamespace;

        // SOAP Helper Functions
        private string get_WsdlUri() {
            // Returns the absolute form of the source URI, or an empty string when the WSDL came
            // from raw text. PrepareRodlLibrary stores this value as the library's Wsdl attribute,
            // and LoadWsdl opens the reader with it.
            if ((fWsdlUri != null)) {
                return fWsdlUri.AbsoluteUri;
            } else {
                return string.Empty;
            }
        }

        /// <summary>
        /// Finds the wrapper element name for a document-style message. The messages are scanned
        /// linearly for the first one whose Name equals messageName. If it has at least one part,
        /// the first part's Element name is returned. Example: message "AddRequest" whose first
        /// part has element tns:Add yields Add in tns's namespace. An unknown name "Foo" in
        /// namespace N yields Foo in N unchanged.
        /// </summary>
        private XmlQualifiedName GetSOAPOverrideNameForMessage(string messageName, string messageNamespace) 
        {
            Message message = null;
            // The collection is null until ProcessMessages runs; in that case no message is found
            // and the fallback name is returned.
            if (fMessageCollection != null) 
            {
                var enMessages = fMessageCollection.GetEnumerator();
                if (enMessages != null)
                {
                    while(enMessages.MoveNext()) {
                       Message msg = (Message)enMessages.Current;
                        if (msg.Name == messageName) {
                            message = msg;
                            break;
                        }
                    }
                }
            }

            // A missing message and a message without parts are handled the same way: the caller's
            // name and namespace are used as they are.
            if ((message == null) || (message.Parts.Count < 1)) {
                return new XmlQualifiedName(messageName, messageNamespace);
            } else {
                return message.Parts[0].Element;
            }
        }

        // Creates RODL service for a specified WSDL service
        private void ProcessServices() {
            // Builds a RodlService for each selected port of each WSDL service and adds it to
            // fRodlLibrary. For every binding operation that matches a port type operation, the
            // RODL operation and its faults are added as well.
            ServiceCollection wsdlServices = fWsdlRootService.Services;

            
            // Binding and port type names are resolved only against a collection that holds the
            // root description.
            ServiceDescriptionCollection wsdls = new ServiceDescriptionCollection();
            wsdls.Add(fWsdlRootService);

            if (wsdlServices != null) {
                var enService = wsdlServices.GetEnumerator();
                if (enService != null)
                {
                    while (enService.MoveNext()) {
                        Service service = (Service)enService.Current;
                        // A service without ports produces no RODL service.
                        if (service.Ports.Count < 1) {
                            continue;
                        }

                        ICollection ports = null;
                        // With importAllBindings every port is used. Otherwise a single port is
                        // chosen: the first port that has a SOAP 1.2 address extension, or the
                        // first port when none does.
                        if ((this.fImportAllBindings)) {
                            ports = service.Ports;
                        } else {
                            // Fallback choice, kept when no port advertises SOAP 1.2.
                            Port bestMatchingPort = service.Ports[0];
                            PortCollection pc = service.Ports;
                            if (pc != null)
                            {
                                var enPort = pc.GetEnumerator();
                                if (enPort != null)
                                {
                                    while (enPort.MoveNext())
                                    {
                                        Port port = (Port)enPort.Current;
                                        // Stops at the first SOAP 1.2 port, so later SOAP 1.2
                                        // ports are ignored in single-binding mode.
                                        if (port.Extensions.Find(typeof(Soap12AddressBinding)) != null)
                                        {
                                            bestMatchingPort = port;
                                            break;
                                        }
                                    }
                                }
                            }
                            // The single choice is wrapped in an array so the loop below handles
                            // both modes the same way.
                            ports = new Port[] {
                        bestMatchingPort
                    };
                        }
                        // Per-service counters used to give each port a distinct RODL service
                        // name.
                        int numberOfSoap11BindingsForService = 0;
                        int numberOfSoap12BindingsForService = 0;
                        // Counted over the selected ports, including ports that the loop below
                        // skips for lacking a SOAP address.
                        bool multipleBindings = (ports.Count > 1);
                        if (ports != null)
                        {
                            var enPort = ports.GetEnumerator();
                            if (enPort != null)
                            {
                                while(enPort.MoveNext())
                                {
                                    Port port = (Port)enPort.Current;
                                    // Decides the SOAP version, which later selects the name
                                    // suffix and the Version attribute.
                                    bool Soap12 = (port.Extensions.Find(typeof(Soap12AddressBinding)) != null);
                                    SoapAddressBinding addressBinding = (SoapAddressBinding)port.Extensions.Find(typeof(SoapAddressBinding));
                                    // Ports without a SOAP address extension, such as HTTP
                                    // bindings, produce no service and do not advance the
                                    // counters.
                                    if (addressBinding == null)
                                    {
                                        continue;
                                    }
                                    String serviceName = service.Name;
                                    // Suffixes are added only when more than one port is selected.
                                    // Example: service "Calc" with two SOAP 1.1 ports and one SOAP
                                    // 1.2 port yields "CalcSoap", "CalcSoap_2" and "CalcSoap12". A
                                    // single selected port keeps the name "Calc".
                                    if ((multipleBindings)) {
                                        if ((Soap12)) {
                                            numberOfSoap12BindingsForService++;
                                            serviceName = serviceName + "Soap12" + (numberOfSoap12BindingsForService <= 1 ? "" : "_" + numberOfSoap12BindingsForService);
                                        } else {
                                            numberOfSoap11BindingsForService++;
                                            serviceName = serviceName + "Soap" + (numberOfSoap11BindingsForService <= 1 ? "" : "_" + numberOfSoap11BindingsForService);
                                        }
                                    }
                                    RodlService rodlService = new RodlService();
                                    rodlService.Name = serviceName;
                                    // Type and Location mark the service as SOAP and record the
                                    // endpoint address taken from the port.
                                    rodlService.CustomAttributes["Type"] = "SOAP";
                                    rodlService.CustomAttributes["Location"] = addressBinding.Location;

                                    // Only SOAP 1.2 services get a Version attribute; its absence
                                    // denotes SOAP 1.1.
                                    if ((Soap12)) {
                                        rodlService.CustomAttributes["Version"] = "1.2";
                                    }

                                    // A single interface named "Default" is attached to the
                                    // service before any operations are processed.
                                    RodlInterface rodlInterface = new RodlInterface();
                                    rodlInterface.Name = "Default";
                                    rodlService.Items.Add(rodlInterface);

                                    // The port's binding and then the binding's port type are
                                    // looked up by qualified name in the root-only collection.
                                    Binding binding = wsdls.GetBinding(port.Binding);
                                    PortType portType = wsdls.GetPortType(binding.Type);

                                    // Each binding operation is paired with every port type
                                    // operation of the same name. Each match produces one RODL
                                    // operation and adds its faults.
                                    OperationBindingCollection ops = binding.Operations;
                                    if (ops != null)
                                    {
                                        var enBinding = ops.GetEnumerator();
                                        if (enBinding != null)
                                        {
                                            while (enBinding.MoveNext())
                                            {
                                                OperationBinding opBinding = (OperationBinding)enBinding.Current;
                                                OperationCollection pops = portType.Operations;
                                                if (pops != null)
                                                {
                                                    var enumOps = pops.GetEnumerator();
                                                    if (enumOps != null)
                                                    {
                                                        while (enumOps.MoveNext())
                                                        {
                                                            Operation pop = (Operation)enumOps.Current;
                                                            if (opBinding.Name == pop.Name)
                                                            {
                                                                // ProcessOperation runs before ProcessFaults for
                                                                // each match.
                                                                ProcessOperation(rodlService, opBinding, pop);
                                                                ProcessFaults(rodlService, opBinding, pop);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }     
                                    }

                                    // The service is added to the library only after all of its
                                    // operations have been built.
                                    fRodlLibrary.Services.Add(rodlService);
                                }
                            }
                        }

                     }
                } 
            }
        }

        // Parses the LibraryWsdlDoc string for Stage 1, creating WsdlService
        private ServiceDescription LoadWsdl() {
            // Reads the root WSDL from the URI when one is set, and from the raw text otherwise,
            // with validation requested.
            XmlTextReader serviceReader;
            if ((fWsdlUri != null)) {
                serviceReader = new XmlTextReader(this.WsdlSourceUri);
            } else {
                serviceReader = new XmlTextReader(new StringReader(fRawWsdlSource));
            }
            // DOCTYPE declarations are skipped instead of processed, so DTD content in the WSDL
            // does not take part in parsing.
            serviceReader.DtdProcessing = DtdProcessing.Ignore;

            ServiceDescription rootWsdl;
            // The reader closes the file or network stream it opened, also when reading fails.
            try {
                rootWsdl = ServiceDescription.Read(serviceReader, true);
            } finally {
                serviceReader.Close();
            }
            // When the root declares wsdl:import elements, it is written back to a memory stream.
            // WsdlMerger.Merge receives that stream with the source URI, and its result is read
            // again to become the new root. Without imports, the parsed root is returned as it is.
            if (rootWsdl.Imports.Count > 0) {
                MemoryStream wsdlXml = new MemoryStream();
                rootWsdl.Write(wsdlXml);
                rootWsdl = ServiceDescription.Read(WsdlMerger.Merge(wsdlXml, fWsdlUri));
            }

            return rootWsdl;
        }

        // Initializes Stage 2 parsing with base RODL
        private RodlLibrary PrepareRodlLibrary() 
        {
            // Creates an empty library. Namespace is copied only when configured. The Wsdl
            // attribute holds the source URI, which is empty for raw text, and TargetNamespace
            // comes from the root description.
            RodlLibrary rodllib = new RodlLibrary();

            if (!string.IsNullOrEmpty(fLibraryNamespace)) {
                rodllib.Namespace = fLibraryNamespace;
            }

            rodllib.CustomAttributes["Wsdl"] = this.WsdlSourceUri;
            rodllib.CustomAttributes["TargetNamespace"] = fWsdlRootService.TargetNamespace;

            return rodllib;
        }

        // Stage 3 - main method defines RODL structure for specified WSDL datatype
        private void ProcessDataTypes() {
            // Hands every top-level item of every collected schema, together with that schema's
            // target namespace, to the type manager for registration. It must run after
            // ProcessImportedNamespaces has filled fWsdlImportedNamespaces and before
            // CreateRodlDataTypes.
            XmlSchemas wsdlSchemas = fWsdlImportedNamespaces.Schemas;
            if (wsdlSchemas != null)
            {
                var enWsdlSchemas = wsdlSchemas.GetEnumerator();
                if (enWsdlSchemas != null)
                {
                    while (enWsdlSchemas.MoveNext())
                    {
                        XmlSchema currentSchema = (XmlSchema)enWsdlSchemas.Current;
                        XmlSchemaObjectCollection wsdlSchemaTypes = currentSchema.Items;
                        if (wsdlSchemaTypes != null)
                        {
                            var enSchemaTypes = wsdlSchemaTypes.GetEnumerator();
                            if (enSchemaTypes != null)
                            {
                                while (enSchemaTypes.MoveNext())
                                {
                                    XmlSchemaObject wsdlType = enSchemaTypes.Current;
                                    // Items copied in from an included schema are registered under
                                    // the including schema's target namespace.
                                    fTypeManager.RegisterWsdlDataType(wsdlType, currentSchema.TargetNamespace);
                                }
                            }
                        }
                    } 
                }
            }
        }

        /// <summary>
        /// Creates the importer and feeds it the root description plus every schema reachable from
        /// the root's embedded xs:schema elements.
        /// </summary>
        private ServiceDescriptionImporter ProcessImportedNamespaces()
        {
            // Holds "targetNamespace@uri" keys for schemas already visited. The capacity of 256 is
            // only an initial size.
            var processedUrisAndTargetNamespaces = new List<string>(256);
            // This tracking setup is done to avoid an infinite loop during the below recursion - TargetNamespace alone is not enough.

            ServiceDescriptionImporter wsdlImporter = new ServiceDescriptionImporter();
            // The root is added before any schemas, so its own schema set is available to the
            // importer.
            wsdlImporter.AddServiceDescription(fWsdlRootService, null, null);
            // Import root service description using the service description importer

            XmlSchemas wsdlRootTypesCollection = fWsdlRootService.Types.Schemas; // These are the declared <sh:Type> schema objects
            // A WSDL without embedded schemas adds nothing beyond the root description.
            if (wsdlRootTypesCollection != null)
            {
                var enSchemas = wsdlRootTypesCollection.GetEnumerator();
                if (enSchemas != null)
                {
                    while(enSchemas.MoveNext()) // through all declared schema objects
                    {
                        XmlSchema xmlSchema = (XmlSchema)enSchemas.Current;
                        // Each embedded schema uses the WSDL's own URI as its base; that URI is
                        // null when the WSDL came from raw text.
                        ProcessImportedNamespacesFromXmlSchema(processedUrisAndTargetNamespaces, wsdlImporter, xmlSchema, fWsdlUri);
                    } 
                }
            }


            return wsdlImporter;
        }

        /// <summary>
        /// Recursively follows a schema's xs:import and xs:include entries, then adds the schema
        /// itself to the importer. The namespaces list carries the visited keys across the whole
        /// recursion.
        /// </summary>
        private void ProcessImportedNamespacesFromXmlSchema(IList<string> namespaces, ServiceDescriptionImporter wsdlImporter, XmlSchema wsdlSchema, Uri wsdlSchemaUri)
        {
            // A visit is recorded only when the schema has a URI. Embedded schemas of a raw-text
            // WSDL are therefore never recorded, but they are processed only once by the caller
            // anyway.
            if (wsdlSchemaUri != null)
            {
                // The key joins target namespace and location. The same file reached twice is
                // processed once, while two embedded schemas of one WSDL share a URI but get
                // distinct keys through their different target namespaces.
                var uriAndTargetNamespace = String.Format("{0}@{1}", wsdlSchema.TargetNamespace, wsdlSchemaUri.ToString());
                if (namespaces.Contains(uriAndTargetNamespace))
                    return;
                else
                    namespaces.Add(uriAndTargetNamespace);
            }

            XmlSchemaObjectCollection wsdlSchemaObjectCollection = wsdlSchema.Includes; // We call the collection of data-elements 'WSDL-Types'
            if (wsdlSchemaObjectCollection != null)
            {
                var enumWsdlTypes = wsdlSchemaObjectCollection.GetEnumerator();
                if (enumWsdlTypes != null)
                {
                    while (enumWsdlTypes.MoveNext())
                    {
                        XmlSchemaObject wsdlSchemaObject = enumWsdlTypes.Current;
                        // We handle <xs:import> Schema Statements
                        if (wsdlSchemaObject is XmlSchemaImport)
                        {
                            XmlSchemaImport wsdlImport = (XmlSchemaImport)wsdlSchemaObject;
                            // Imports of the XML Schema namespace itself, compared
                            // case-insensitively, and imports without a schemaLocation are not
                            // loaded.
                            if (!string.Equals(wsdlImport.Namespace, "http://www.w3.org/2001/xmlschema", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(wsdlImport.SchemaLocation))
                            {
                                // This <xsd:import> statement is for an actual remote namespace.
                                // We load its schema and process all imports (namespaces) and data-elements contained in that schema too.
                                Uri wsdlImportedSchemaUri;
                                // A relative location is resolved against the importing schema's
                                // URI. Without a base, the location must be an absolute URI, or
                                // the Uri constructor throws.
                                if (wsdlSchemaUri != null) {
                                    wsdlImportedSchemaUri = new Uri(wsdlSchemaUri, wsdlImport.SchemaLocation);
                                } else {
                                    wsdlImportedSchemaUri = new Uri(wsdlImport.SchemaLocation);
                                }
                                // Recursion loads the imported schema, follows its own imports and
                                // includes, and adds it before returning here.
                                ProcessImportedNamespacesFromXmlSchema(namespaces, wsdlImporter, LoadXmlSchema(wsdlImportedSchemaUri), wsdlImportedSchemaUri);
                            }
                        } else // We handle <xs:include> Schema Statements
                        {
                            // Includes are not recursed into. The included schema's top-level
                            // Items are copied into the including schema, and its own Includes
                            // collection is never read.
                            if (wsdlSchemaObject is XmlSchemaInclude)
                            {
                                XmlSchemaInclude wsdlInclude = (XmlSchemaInclude)wsdlSchemaObject;
                                // Uses the same base-URI rule as imports.
                                Uri wsdlIncludedSchemaUri = (wsdlSchemaUri != null) ? new Uri(wsdlSchemaUri, wsdlInclude.SchemaLocation) : new Uri(wsdlInclude.SchemaLocation);
                                XmlSchema wsdlIncludedSchema = LoadXmlSchema(wsdlIncludedSchemaUri);
                                var enIncludedTypes = wsdlIncludedSchema.Items.GetEnumerator();
                                if (enIncludedTypes != null)
                                {
                                    while (enIncludedTypes.MoveNext())
                                    {
                                        XmlSchemaObject includedType = enIncludedTypes.Current;
                                        // We are being as selective as possible to try to avoid schemas being included more times than necessary (ie, thousands)
                                        if (!(includedType is XmlSchemaInclude))
                                        {
                                            // Appends to Items while the loop walks Includes, a
                                            // different collection, so the enumeration is not
                                            // disturbed.
                                            wsdlSchema.Items.Add(includedType);
                                        }
                                    } 
                                }

                            }
                        }
                    }
                }

            }

            // We add the current schema after we processed all imports so that definitions are nice and straight
            if (!wsdlImporter.Schemas.Contains(wsdlSchema))
            {
                // The schema is added after its imports, so imported schemas come before the
                // importing one in the importer. The Contains check stops the same schema object
                // from being added twice.
                wsdlImporter.Schemas.Add(wsdlSchema);
            }
        }

        // Method for stage 3.
        private void ProcessMessages() {
            // Only messages declared in the root description are kept, which after a merge in
            // LoadWsdl is the merged document.
            fMessageCollection = fWsdlRootService.Messages;
        }


        /// <summary>
        /// Sets the library name after the services exist, because the fallback name depends on the
        /// first service. Example: no configured name and first service "CalcSoap" gives
        /// "CalcSoapLibrary"; no services at all gives "NewLibrary".
        /// </summary>
        private void SetRodlLibraryName() 
        {
            if (fRodlLibrary == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(fLibraryName)) 
            {
                fRodlLibrary.Name = fLibraryName;
            } else if (fRodlLibrary.Services.Count > 0) {
                fRodlLibrary.Name = (fRodlLibrary.Services[0] as RodlService).Name + "Library";
            } else {
                fRodlLibrary.Name = "NewLibrary";
            }
        }

        /// <summary>
        /// Reads an imported or included schema from its absolute URI with DTDs ignored. The using
        /// block disposes the reader once Read returns or throws.
        /// </summary>
        private XmlSchema LoadXmlSchema(Uri schemaUri) {
            using (XmlTextReader xmlReader = new XmlTextReader(schemaUri.AbsoluteUri)) {
                xmlReader.DtdProcessing = DtdProcessing.Ignore;
                return XmlSchema.Read(xmlReader, null);
            }
        }


        /// <summary>
        /// Adds a parameter for each part of message. A part is named by its element, or by its
        /// type when it has no element. In RPC style, or when the message has several parts, each
        /// part becomes one parameter. In document style with a single part whose type is a
        /// registered struct, that wrapper is unwrapped and its fields become the parameters.
        /// </summary>
        private void AddOperationParameters(RodlOperation operation, Message message, bool expandParameter, ParamFlags direction) {
            // A null message adds no parameters.
            MessagePartCollection messageParts = message == null ? null : message.Parts;
            if (messageParts != null)
            {
                var enMesParts = messageParts.GetEnumerator();
                if (enMesParts != null)
                {
                    while (enMesParts.MoveNext())
                    {
                        MessagePart messagePart = (MessagePart)enMesParts.Current;

                        String elementName;
                        String elementNamespace;
                        // A part declared with type= instead of element= has an empty Element
                        // name, so its Type name and namespace are used instead.
                        if (string.IsNullOrEmpty(messagePart.Element.Name)) {
                            elementName = messagePart.Type.Name;
                            elementNamespace = messagePart.Type.Namespace;
                        } else {
                            elementName = messagePart.Element.Name;
                            elementNamespace = messagePart.Element.Namespace;
                        }

                        // Receives the custom attributes that ResolveRodlType sets, which
                        // AddOperationParameter then copies onto the new parameter.
                        RodlEntity customAttributesCarrier = new RodlField();
                        String parameterDataType = fTypeManager.ResolveRodlType(elementName, elementNamespace, customAttributesCarrier);
                        // True when no unwrapping applies: expansion is off, or the message has
                        // more than one part, so there is no single wrapper to open.
                        bool isIntermediateResult = !expandParameter || message.Parts.Count > 1;

                        if (isIntermediateResult) 
                        {
                            AddOperationParameter(operation, string.IsNullOrEmpty(messagePart.Name) ? elementName : messagePart.Name, parameterDataType, direction, true, customAttributesCarrier);
                        } else {
                            RodlStruct rodlParameterType = fTypeManager.GetRegisteredRodlStructType(parameterDataType);
                            // A single part whose type is not a registered struct, such as a
                            // simple type, stays one parameter.
                            if (rodlParameterType == null) {
                                AddOperationParameter(operation, string.IsNullOrEmpty(messagePart.Name) ? elementName : messagePart.Name, parameterDataType, direction, true, customAttributesCarrier);
                            } else {
                                // Walks the struct and then its ancestors through AncestorName
                                // until a name is empty or unregistered. Example: struct Add with
                                // fields a and b, whose ancestor Base has field c, yields
                                // parameters a, b, c in that order.
                                do {
                                    EntityCollection structItems = rodlParameterType.Items;
                                    if (structItems != null)
                                    {
                                        var enStructItems = structItems.GetEnumerator();
                                        if (enStructItems != null)
                                        {
                                            while (enStructItems.MoveNext())
                                            {
                                                RodlField field = (RodlField)enStructItems.Current;
                                                // The field itself is passed as the attribute
                                                // carrier, so its custom attributes reach the
                                                // parameter. The SoapName attribute is preferred to
                                                // the RODL field name.
                                                AddOperationParameter(operation, field.CustomAttributes["SoapName"] ?? field.Name, field.DataType, direction, true, field);
                                            } 
                                        }
                                    }

                                    string rodlParameterBaseType = rodlParameterType.AncestorName;
                                    rodlParameterType = null;
                                    if (!string.IsNullOrEmpty(rodlParameterBaseType)) {
                                        rodlParameterType = fTypeManager.GetRegisteredRodlStructType(rodlParameterBaseType);
                                    }
                                } while (!(rodlParameterType == null));
                            }
                        }
                    } 
                }

            }
        }

        /// <summary>
        /// Adds one parameter for the named part of a header message. Only the first part whose
        /// Name equals part is used. Result promotion is disabled, so an output header stays Out
        /// and never becomes the operation's Result.
        /// </summary>
        private void AddOperationParameter(RodlOperation operation, Message message, string part, ParamFlags direction) {
            String elementName = null;
            String elementNamespace = null;

            MessagePartCollection messageParts = message == null ? null : message.Parts;
            if (messageParts != null)
            {
                var enMesParts = messageParts.GetEnumerator();
                if (enMesParts != null)
                {
                    while(enMesParts.MoveNext())
                    {
                        MessagePart messagePart = (MessagePart)enMesParts.Current;
                        if (messagePart.Name != part)
                        {
                            continue;
                        }
                        // As in AddOperationParameters, a part without an element is named by its
                        // type.
                        if (string.IsNullOrEmpty(messagePart.Element.Name))
                        {
                            elementName = messagePart.Type.Name;
                            elementNamespace = messagePart.Type.Namespace;
                        }
                        else
                        {
                            elementName = messagePart.Element.Name;
                            elementNamespace = messagePart.Element.Namespace;
                        }
                        break;
                }
            }
        }

            // A null message or no matching part leaves the operation unchanged.
            if (string.IsNullOrEmpty(elementName)) {
                return;
            } else {
                RodlEntity customAttributesCarrier = new RodlField();
                String parameterDataType = fTypeManager.ResolveRodlType(elementName, elementNamespace, customAttributesCarrier);
                AddOperationParameter(operation, part, parameterDataType, direction, false, customAttributesCarrier);
            }
        }

        /// <summary>
        /// Adds one parameter to the operation, possibly merging it with an earlier parameter or
        /// turning it into the Result. It also records the children namespace on the operation and
        /// renames parameters that clash with their type name.
        /// </summary>
        private void AddOperationParameter(RodlOperation operation, String parameterName, String parameterType, ParamFlags direction, 
            bool allowResultTransormation, RodlEntity customAttributesCarrier) {

            // Handling parameters with badly defined XML style
            if (parameterType == "unknown")
            {
                // The parameter is dropped entirely, so the operation has one parameter fewer.
                return;
            }

            // Check to see if we can combine this with an existing param
            bool allParamsAreIn = true;
            // Only non-In parameters are merged. An existing In parameter with the same name and
            // type is promoted to InOut instead of a duplicate being added. Example: in part x:int
            // followed by out part x:int gives one InOut x.
            if (direction != ParamFlags.In)
            {
                EntityCollection items = operation.Items;
                if (items != null)
                {
                    var enOpItems = items.GetEnumerator();
                    if (enOpItems != null)
                    {
                        while (enOpItems.MoveNext())
                        {
                            RodlParameter opItem = (RodlParameter)enOpItems.Current;
                            if ((opItem.Name == parameterName) && (opItem.DataType == parameterType) && (opItem.ParamFlag == ParamFlags.In))
                            {
                                opItem.ParamFlag = ParamFlags.InOut;
                                return;
                            }
                            // Stays true only while no Result parameter has been seen. The loop
                            // exits early only after a promotion, so every existing parameter is
                            // checked before a new one is created.
                            allParamsAreIn = allParamsAreIn && (opItem.ParamFlag != ParamFlags.Result);
                        } 
                    }
                }

            }

            RodlParameter parameter = new RodlParameter();
            parameter.Name = parameterName;
            parameter.DataType = parameterType;
            // The first Out parameter added while no Result exists, with promotion allowed,
            // becomes the Result; later Out parameters stay Out. Example: out parts sum and carry
            // give Result sum and Out carry. Header parts never become Result.
            parameter.ParamFlag = (((direction == ParamFlags.Out) && allParamsAreIn) && allowResultTransormation) ? ParamFlags.Result : direction;
            // SoapName keeps the name before any underscore rename below, so the wire name is
            // preserved.
            parameter.CustomAttributes["SoapName"] = parameterName;

            var attributes = customAttributesCarrier.CustomAttributes;
            if (attributes != null)
            {
                var enAttrib = attributes.GetEnumerator();
                if (enAttrib != null)
                {
                    while (enAttrib.MoveNext())
                    {
                        DictionaryEntry item = (DictionaryEntry)enAttrib.Current;
                        // Keys already present win, so the carrier cannot replace the SoapName set
                        // above.
                        if (!parameter.CustomAttributes.ContainsKey(item.Key as string))
                        {
                            parameter.CustomAttributes.Add(item.Key as string, item.Value as string);
                        }
                    } 
                }
            }
            String elementNamespace = string.Empty;

            // A prefixed name such as "tns:Value" is resolved through the root's namespace
            // declarations: the first prefix matching case-insensitively supplies the namespace. A
            // leading colon (index 0) does not count as a prefix.
            if (parameterName.IndexOf(':') > 0) 
            {
                string elementPrefix = parameterName.Split(':')[0];
                XmlQualifiedName[] arrNs = fWsdlRootService.Namespaces.ToArray();
                if (arrNs != null)
                {
                    for (int i = 0; i < arrNs.Length; i++)
                    {
                        XmlQualifiedName ns = arrNs[i];
                        if (string.Equals(ns.Name, elementPrefix, StringComparison.OrdinalIgnoreCase))
                        {
                            elementNamespace = ns.Namespace;
                            break;
                        }
                    }
                }
            } else {
                string className = string.Empty;
                // For unprefixed names, the type manager's fRodlRegisteredTypes entry for the data
                // type is used; the text before its last colon becomes the namespace. Example: an
                // entry "urn:x:Calc" gives "urn:x".
                if (fTypeManager.fRodlRegisteredTypes.TryGetValue(parameter.DataType, out className) && className.LastIndexOf(':') > -1) {
                    elementNamespace = className.Substring(0, className.LastIndexOf(':'));
                }
            }

            // Each parameter that yields a namespace overwrites the attribute, so the last such In
            // parameter, or the last non-In one, decides the value.
            if (!string.IsNullOrEmpty(elementNamespace)) {
                if (direction == ParamFlags.In) {
                    operation.CustomAttributes["InputChildrenNamespace"] = elementNamespace;
                } else {
                    operation.CustomAttributes["OutputChildrenNamespace"] = elementNamespace;
                }
            }

            // Avoid parameter names that equal their type name
            if (string.Equals(parameter.Name, parameter.DataType, StringComparison.OrdinalIgnoreCase)) {
                // Example: parameter "Calc" of type "calc" becomes "_Calc", while SoapName still
                // holds "Calc".
                parameter.Name = "_" + parameter.Name;
            }

            operation.Items.Add(parameter);
        }

        /// <summary>
        /// Builds one RodlOperation from a binding operation and its port type operation.
        /// Parameters are added in a fixed order: input headers, input body, output headers, output
        /// body. The SOAP style, use, namespace and action attributes are then set, and the
        /// operation is added to the service's default interface.
        /// </summary>
        private void ProcessOperation(RodlService service, OperationBinding operationBinding, Operation operation) {
            // Defaults that apply when the binding operation has no soap:operation extension.
            SoapBindingStyle bindingStyle = SoapBindingStyle.Document;
            SoapBindingUse bindingUse = SoapBindingUse.Literal;

            if (operationBinding.Extensions != null)
            {
                SoapOperationBinding soapOperationBinding = (SoapOperationBinding)operationBinding.Extensions.Find(typeof(SoapOperationBinding));
                if (soapOperationBinding != null)
                {
                    // The style comes from soap:operation, and the use only from the input's
                    // soap:body. The use is read only when soap:operation exists, so without it
                    // the use stays literal.
                    bindingStyle = soapOperationBinding.Style;
                    if (operationBinding.Input != null)
                    {
                        SoapBodyBinding bodyBinding = (SoapBodyBinding)operationBinding.Input.Extensions.Find(typeof(SoapBodyBinding));
                        if (bodyBinding != null)
                        {
                            bindingUse = bodyBinding.Use;
                        }
                    }
                }
            }

            // A missing style is taken from the binding, and without one there it is treated as
            // document, the SOAP default.
            SoapBinding soapBinding = (SoapBinding)operationBinding.Binding.Extensions.Find(typeof(SoapBinding));
            // An operation that states no style inherits the style of the soap:binding.
            if (bindingStyle == SoapBindingStyle.Default && soapBinding != null) {
                bindingStyle = soapBinding.Style;
            }
            if (bindingStyle == SoapBindingStyle.Default) {
                bindingStyle = SoapBindingStyle.Document;
            }

            // Collects every header part name, input and output, for the HeaderParams attribute.
            List<string> headerParts = new List<string>(16);
            //We have a list of part names of the SOAPHeader, so we can skip
            //these parts later

            RodlOperation rodlOp = new RodlOperation();
            rodlOp.Name = operation.Name;

            // Input haders are args
            var extensions = operationBinding?.Input?.Extensions;
            if (extensions != null)
            {
                var enIn = extensions.GetEnumerator();
                if (enIn != null)
                {
                    while (enIn.MoveNext())
                    {
                        SoapHeaderBinding soapHeader = enIn.Current as SoapHeaderBinding;
                        if (soapHeader != null)
                        {
                            headerParts.Add(soapHeader.Part);
                            // Header messages are looked up in fMessageCollection by local name
                            // only; their namespace is not compared.
                            AddOperationParameter(rodlOp, fMessageCollection[soapHeader.Message.Name], soapHeader.Part, ParamFlags.In);
                        }
                    } 
                }
            }

            if (operation.Messages.Input != null)
            {
                // The input body is unwrapped only for non-RPC styles. Adding it after the input
                // headers lets a body part with a header's name and type be handled by that
                // earlier parameter.
                AddOperationParameters(rodlOp, fMessageCollection[operation.Messages.Input.Message.Name], bindingStyle != SoapBindingStyle.Rpc, ParamFlags.In);
            }


            extensions = operationBinding.Output?.Extensions;
            if (extensions != null)
            {
                var enIn = extensions.GetEnumerator();
                if (enIn != null)
                {
                    while (enIn.MoveNext())
                    {
                        SoapHeaderBinding soapHeader = enIn.Current as SoapHeaderBinding;
                        if (soapHeader != null)
                        {
                            headerParts.Add(soapHeader.Part);
                            // Output headers are added before the output body. They cannot become
                            // the Result, so the first body output can still be promoted.
                            AddOperationParameter(rodlOp, fMessageCollection[soapHeader.Message.Name], soapHeader.Part, ParamFlags.Out);
                        }
                    } 
                }
            }



            if (operation.Messages.Output != null)
            {
                AddOperationParameters(rodlOp, fMessageCollection[operation.Messages.Output.Message.Name], bindingStyle != SoapBindingStyle.Rpc, ParamFlags.Out);
            }

            (service.DefaultInterface.Items).Add(rodlOp);

            // Attributes are written after the operation has been added to the interface; they are
            // set on the same operation object.
            rodlOp.CustomAttributes["Type"] = "SOAP";

            // Remotables need the informations about XMLSchemaStyle and XML Use Style to process a SOAP request correctly.
            // SOAP can have 4 different combinations of:
            // Document/encoded
            // Document/literal
            // RPC/encoded
            // RPC/literal

            // However, BranoMex SOAP only supports two variations: 
            //      document/literal
            //      rpc/encoded
            // This shouldn't be a problem for most clients, since document/encoded is gradually being dropped
            // from the standard, while rpc/literal is treated the same as rpc/encoded by most clients, since
            // it's more or less the same.

            // For Document Style, BranoMex SOAP expects the whole body of the message to be one element called
            // <DataType>operation and on the next child level all the in/out params follow. This element always
            // has the ns of the targetnamespace. <xs:element sh:name=\"Calculate\" sh:type=\"tns:Calculate\"/>

            // For RPC Style, RODLEntity.Name is used, and <RODLEntity.Name> acts as a wrapper for all params,
            // so namespace can be assigned to each individual parameter. 
            //   <xs:element sh:name=\Output\" sh:type=\xs:int\"/>
            //   <xs:element sh:name=\"ABC\" sh:type=\"tns:Calculate\"/>
            //   This namespace is tetermined in this order:
            //  1. Namespace is taken from the the datatype of the parameter.
            //  2. Namespace is taken from the NS prefix of parameter in message.
            //  3. Namespace is taken from the InputChildrenNamespace Attribute of the rodloperation
          

            if ((bindingStyle == SoapBindingStyle.Document) || (bindingStyle == SoapBindingStyle.Default)) {
                // Document style records the wrapper element of each message, taken from its first
                // part's element, and its namespace.
                rodlOp.CustomAttributes["Style"] = "document";
                XmlQualifiedName inputContainerOverride;
                XmlQualifiedName outputContainerOverride;

                // Example: input wrapper tns:Add in namespace urn:x. If no parameter recorded a
                // children namespace, InputChildrenNamespace becomes "*". If the children
                // namespace equals urn:x, the attribute is removed. Any other value, such as
                // urn:y, is kept.
                if (operation.Messages.Input != null) {
                    inputContainerOverride = this.GetSOAPOverrideNameForMessage(operation.Messages.Input.Message.Name, operation.Messages.Input.Message.Namespace);
                    rodlOp.CustomAttributes["SOAPInputNameOverride"] =  inputContainerOverride.Name;
                    rodlOp.CustomAttributes["SoapInputMessageNamespace"] =  inputContainerOverride.Namespace;
                    if (!rodlOp.CustomAttributes.ContainsKey("InputChildrenNamespace"))
                    {
                        rodlOp.CustomAttributes["InputChildrenNamespace"] = "*";
                    }
                    else if (rodlOp.CustomAttributes["InputChildrenNamespace"] == inputContainerOverride.Namespace)
                    {
                        rodlOp.CustomAttributes.Remove("InputChildrenNamespace");
                    }
                }
                // Only the output wrapper's namespace is recorded, not its name. The children
                // namespace follows the same "*", remove or keep rule as the input.
                if (operation.Messages.Output != null) {
                    outputContainerOverride = this.GetSOAPOverrideNameForMessage(operation.Messages.Output.Message.Name, operation.Messages.Output.Message.Namespace);
                    rodlOp.CustomAttributes["SoapOutputMessageNamespace"] = outputContainerOverride.Namespace;
                    if (!rodlOp.CustomAttributes.ContainsKey("OutputChildrenNamespace"))
                    {
                        rodlOp.CustomAttributes["OutputChildrenNamespace"] = "*";
                    }
                    else if (rodlOp.CustomAttributes["OutputChildrenNamespace"] == outputContainerOverride.Namespace)
                    {
                        rodlOp.CustomAttributes.Remove("OutputChildrenNamespace");
                    }
                }
            } else {
                //We have a style that is not known by BranoMex SOAP
                //http://schemas.microsoft.com/ws/2005/05/envelope/none
                //http://schemas.xmlsoap.org/soap/encoding/
                rodlOp.CustomAttributes["Style"] = "http://schemas.xmlsoap.org/soap/encoding/";
                
                // For any non-document style, each direction's namespace is the target namespace
                // of the description that holds the binding.
                if (operation.Messages.Input != null)
                {
                    rodlOp.CustomAttributes["InputNamespace"] = operationBinding.Binding.ServiceDescription.TargetNamespace;
                }

                if (operation.Messages.Output != null)
                {
                    rodlOp.CustomAttributes["OutputNamespace"] = operationBinding.Binding.ServiceDescription.TargetNamespace;
                }
            }

            // Encoded use gives "encoded"; literal and any other value give "literal".
            rodlOp.CustomAttributes["Use"] = (bindingUse == SoapBindingUse.Encoded ? "encoded" : "literal");

            // The SOAP action is stored on the service as remap_<operation name>, even when it is
            // empty. On the operation, an empty action is marked with SoapActionIsEmpty instead of
            // an Action attribute.
            if (operationBinding.Extensions.Find(typeof(SoapOperationBinding)) != null)
            {
                SoapOperationBinding extension = (SoapOperationBinding)operationBinding.Extensions.Find(typeof(SoapOperationBinding));
                service.CustomAttributes["remap_" + rodlOp.Name] = extension.SoapAction;
                if (!string.IsNullOrEmpty(extension.SoapAction)) {
                    rodlOp.CustomAttributes["Action"] = extension.SoapAction;
                } else {
                    rodlOp.CustomAttributes["SoapActionIsEmpty"] = "1";
                }
            }

            // Example: headers Auth and Session give "Auth,Session". A part that appears in both
            // input and output headers is listed twice.
            if (headerParts.Count > 0) {
                rodlOp.CustomAttributes["HeaderParams"] = string.Join(",", headerParts.ToArray());
            }
        }

        /// <summary>
        /// Turns each fault of the port type operation into a library-level RodlException. A fault
        /// is skipped when an exception with the same raw ElementName already exists, so a fault
        /// shared by several operations is defined only once.
        /// </summary>
        private void ProcessFaults(RodlService service, OperationBinding operationBinding, Operation operation) {
            if (operation.Faults == null)
                return;

            OperationFaultCollection faults = operation.Faults;
            if (faults != null)
            {
                var enFaults = faults.GetEnumerator();
                if (enFaults != null)
                {
                    while (enFaults.MoveNext())
                    {
                        OperationFault fault = (OperationFault)enFaults.Current;

                        // Dots are replaced so the name fits a RODL identifier. Example:
                        // "Calc.Overflow" becomes "Calc_Overflow", while ElementName keeps
                        // "Calc.Overflow".
                        string faultName = fault.Name.Replace('.', '_');
                        //Check if the exception already exists

                        //BUGFIX: Check duplicate exceptions from WSDL Document
                        bool exceptionAlreadyExists = true;
                        var exceptions = fRodlLibrary.Exceptions;
                        if (exceptions != null)
                        {
                            var enEx = exceptions.GetEnumerator();
                            if (enEx != null)
                            {
                                while (enEx.MoveNext())
                                {
                                    RodlException except = (RodlException)enEx.Current;
                                    // The flag is named inversely: it turns false when a library
                                    // exception already carries this fault's ElementName, and that
                                    // fault is then skipped. ElementName stores the raw name, so
                                    // the raw name is compared.
                                    if (except.CustomAttributes["ElementName"] == fault.Name)
                                    {
                                        exceptionAlreadyExists = false;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!exceptionAlreadyExists)
                            continue; //we skip the complete fault (issue #9120)
                        
                        RodlException exception = new RodlException();
                        exception.Name = faultName;
                        // The fault message's first-level parts are resolved to registered
                        // structs, whose fields become exception fields; a field without a name
                        // takes its type name. A part of any other type becomes one field named
                        // like the part.
                        Message faultMessage = fMessageCollection[fault.Message.Name];

                        exception.CustomAttributes["ElementName"] = fault.Name;
                        // The namespace is that of the description holding the binding, not that
                        // of the fault message.
                        exception.CustomAttributes["ElementNamespace"] = operationBinding.Binding.ServiceDescription.TargetNamespace;

                        MessagePartCollection parts = faultMessage.Parts;
                        if (parts != null)
                        {
                            var enMesParts = parts.GetEnumerator();
                            if (enMesParts != null)
                            {
                                while(enMesParts.MoveNext())
                                {
                                    MessagePart faultPart = (MessagePart)enMesParts.Current;
                                    string traceNamespace = null;
                                    string traceType = null;

                                    // get the namespace and type of trace namespace
                                    if (string.IsNullOrEmpty(faultPart.Element.Name))
                                    {
                                        // As for parameters, a part without an element is named by
                                        // its type.
                                        traceType = faultPart.Type.Name;
                                        traceNamespace = faultPart.Type.Namespace;
                                    }
                                    else
                                    { 
                                        traceType = faultPart.Element.Name;
                                        traceNamespace = faultPart.Element.Namespace;
                                    }

                                    // find type defenition for the namespace and the typename
                                    var faultType = fTypeManager.ResolveRodlType(traceType, traceNamespace, null);
                                    // No attribute carrier is passed, so no custom attributes from
                                    // the resolution reach the exception fields.
                                    var faultRodlType = fTypeManager.GetRegisteredRodlStructType(faultType);

                                    // add all faulttype elements to exception, based on the typedefenition for the given namespace
                                    RodlField exceptionField;
                                    // A part whose type is not a registered struct becomes one
                                    // field, named after the part or, when the part has no name,
                                    // after its type.
                                    if (faultRodlType == null)
                                    {
                                        exceptionField = new RodlField();
                                        exceptionField.Name = string.IsNullOrEmpty(faultPart.Name) ? traceType : faultPart.Name;
                                        exceptionField.DataType = faultType;
                                        exception.Items.Add(exceptionField);
                                        continue;
                                    }
                                    // Only the struct's own fields are copied; its AncestorName
                                    // chain and SoapName attributes are not consulted. A field
                                    // without a name takes its data type as the name.
                                    var structItems = faultRodlType.Items;
                                    if (structItems != null)
                                    {
                                        var enStructItems = structItems.GetEnumerator();
                                        if (enStructItems != null)
                                        {
                                            while(enStructItems.MoveNext())
                                            {
                                                RodlField field = (RodlField)enStructItems.Current;
                                                exceptionField = new RodlField();
                                                exceptionField.Name = string.IsNullOrEmpty(field.Name) ? field.DataType : field.Name;
                                                exceptionField.DataType = field.DataType;
                                                exception.Items.Add(exceptionField);
                                            } 
                                        }
                                    }
                                } 
                            }

                        }
                        // The exception is added after all its fields, and later faults with the
                        // same ElementName then match it in the duplicate check.
                        fRodlLibrary.Exceptions.Add(exception);
                    }
                }

            }
        }
        #region INTERFACE PUBLIC

        /// <summary>
        /// Default options are: wrappers on, one binding per service, no library name or namespace,
        /// and "UTF8String" strings. This constructor does not parse.
        /// </summary>
        public WsdlParser() : this(true, false, "", "", "UTF8String") {
        }

        /// <summary>
        /// Stores the options only. Parsing needs a later ParseWsdl(string) call or one of the
        /// source constructors.
        /// </summary>
        public WsdlParser(bool createWrappersForNillableTypes, bool importAllBindings, string libraryName, String libraryNamespace, string stringTypeMapping) 
        {
            fCreateWrappersForNillableTypes = createWrappersForNillableTypes;
            fImportAllBindings = importAllBindings;
            fLibraryName = libraryName;
            fLibraryNamespace = libraryNamespace;
            // A null or empty mapping falls back to "UTF8String".
            fStringTypeMapping = !string.IsNullOrEmpty(stringTypeMapping) ? stringTypeMapping : "UTF8String";
        }

        /// <summary>
        /// Parses in the constructor, so load and parse errors surface from construction.
        /// </summary>
        public WsdlParser(Uri wsdlUri, bool createWrappersForNillableTypes, bool importAllBindings, string libraryName, String libraryNamespace, string stringTypeMapping)
            : this(createWrappersForNillableTypes, importAllBindings, libraryName, libraryNamespace, stringTypeMapping)
        {
            fWsdlUri = wsdlUri;
            ParseWsdl();
        }
        public WsdlParser(string wsdl, bool createWrappersForNillableTypes, bool importAllBindings, string libraryName, String libraryNamespace, string stringTypeMapping) 
            : this(createWrappersForNillableTypes, importAllBindings, libraryName, libraryNamespace, stringTypeMapping) {
            // Clears the URI so LoadWsdl reads the given text instead.
            fWsdlUri = null;
            fRawWsdlSource = wsdl;
            ParseWsdl();
        }

        // Does the parsing work
        public void ParseWsdl() 
        {
            // STAGE 1: Create service and type declarations from source
            //               by parsing XML.
            fWsdlRootService = LoadWsdl();
            // Each ParseWsdl call replaces the library, type manager and importer, so parsing
            // again rebuilds everything from the current source. The library must exist before the
            // type manager, which is bound to it.
            fRodlLibrary = PrepareRodlLibrary();
            fTypeManager = new WsdlTypeManager(fRodlLibrary, fStringTypeMapping, fWsdlRootService.Namespaces); // This class' methods encapsulate type handling

            // We create a RODLLibrary, named after the service, then process the datatypes
            // WSDL datatypes are available for the service
            fWsdlImportedNamespaces = ProcessImportedNamespaces(); // Imports and includes from the root service are stored here
            ProcessDataTypes(); // This method goes through the datatypes (which include all imports & includes) to create the RODL structures

            // STAGE 2: fill the structures with parameters for operations, 
            //               based on message definitions.
            fTypeManager.CreateRodlDataTypes(); // Creates all datastructures having a RODL equivalent
            // Must run before ProcessServices, because operation and fault processing look
            // messages up in fMessageCollection.
            ProcessMessages();

            // STAGE 3: Create exceptions and create services for implemented
            //               bindings / ports
            ProcessServices();

            // STAGE 4: Create wrapper structures for nillable base types for RODL compatibility
            if (fCreateWrappersForNillableTypes) {
                (new NillableTypeWrapper(fRodlLibrary)).CreateWrapperStructures();
                (new OptionalTypeWrapper(fRodlLibrary)).CreateWrapperStructures();
                (new AnonymousArrayTypeWrapper(fRodlLibrary)).CreateWrapperStructures();
            }

            // STAGE 5: Removed unused referenced RODL Datatypes
            fTypeManager.RemoveUnusedRodlTypes();

            // STAGE 6: Adjust RODL field names
            fTypeManager.AdjustRodlFieldNames();

            // Finish
            SetRodlLibraryName();
        }

        /// <summary>
        /// Sets the URI and parses. The string must be an absolute URI, or the Uri constructor
        /// throws. Because LoadWsdl checks the URI first, any raw text given earlier is then
        /// ignored.
        /// </summary>
        public void ParseWsdl(String wsdlUri) {
            fWsdlUri = new Uri(wsdlUri);
            ParseWsdl();
        }

        // Localized copy to RODL
        public RodlLibrary GetRodlLibrary() {
            // Parses on first request when nothing has been parsed yet; later calls return the
            // same library object.
            if (fRodlLibrary == null)
                ParseWsdl();
            return fRodlLibrary;
        }

        /// <summary>
        /// Empty string when the WSDL came from raw text; otherwise the source URI in absolute
        /// form.
        /// </summary>
        public string WsdlSourceUri {
            get {
                return get_WsdlUri();
            }
        }

        /// <summary>
        /// The setters of these options are private and never called, so the values given to a
        /// constructor apply to every later ParseWsdl call.
        /// </summary>
        public bool CreateWrappersForNillableTypes
        {
            get { return fCreateWrappersForNillableTypes; }
            private set { fCreateWrappersForNillableTypes = value; }
        }

        public bool ImportAllBindings
        {
            get { return fImportAllBindings; }
            private set { fImportAllBindings = value; }
        }

        public string StringTypeMapping
        {
            get { return fStringTypeMapping; }
            private set { fStringTypeMapping = value; }
        }

        public string LibraryName
        {
            get { return fLibraryName; }
            private set { fLibraryName = value; }
        }

        public string LibraryNamespace
        {
            get { return fLibraryNamespace; }
            private set { fLibraryNamespace = value; }
        }
        #endregion

    }
}
