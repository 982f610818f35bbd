/*
 * Merge loads the root WSDL, hands its definitions element to InlineImports, then points
 * references at the root's namespace and returns a reader over the merged document. InlineImports
 * walks wsdl:import elements depth first. One set of absolute URIs is shared across the recursion,
 * so each location loads once and documents that import each other stop recursing. Schemas go
 * through AddSchema into the root's single wsdl:types element, other WSDL children are appended to
 * definitions, and every copy passes through CopyWithNamespaces so its prefixes still resolve.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace BriroRia.WsdlParser
{
    /// <summary>
    /// Inlines the documents that a WSDL pulls in with wsdl:import, recursively and each location
    /// once, so that one service description holds every schema, message, port type, binding and
    /// service; an imported schema document joins the types. A description looks bindings, port
    /// types and messages up in its own target namespace, so the references to them are pointed at
    /// the root's target namespace; schema references stay as they are.
    /// </summary>
    internal static class WsdlMerger
    {
        private const string WsdlNamespace = "http://schemas.xmlsoap.org/wsdl/";
        private const string SchemaNamespace = "http://www.w3.org/2001/XMLSchema";
        private const string XmlnsNamespace = "http://www.w3.org/2000/xmlns/";
        private const string RootNamespacePrefix = "wsdlmerged";

        public static XmlReader Merge(Stream wsdl, Uri baseUri)
        {
            // Loading always starts from the beginning of the stream, whatever its position; a
            // stream that cannot seek throws here.
            wsdl.Position = 0;
            XmlDocument document = new XmlDocument();
            document.Load(wsdl);
            XmlElement definitions = document.DocumentElement;
            HashSet<string> loadedUris = new HashSet<string>();
            if (baseUri != null)
                loadedUris.Add(baseUri.AbsoluteUri);
            InlineImports(definitions, definitions, baseUri, loadedUris);

            definitions.SetAttribute("xmlns:" + RootNamespacePrefix, definitions.GetAttribute("targetNamespace"));
            // Every element in the tree is checked, WSDL or not: a wsdl:binding's type, a
            // wsdl:port's binding, and otherwise any element's message attribute.
            foreach (XmlElement element in definitions.GetElementsByTagName("*").OfType<XmlElement>().ToList())
            {
                bool isWsdl = element.NamespaceURI == WsdlNamespace;
                XmlAttribute reference = isWsdl && element.LocalName == "binding" ? element.GetAttributeNode("type")
                                       : isWsdl && element.LocalName == "port" ? element.GetAttributeNode("binding")
                                       : element.GetAttributeNode("message");
                if (reference != null)
                    reference.Value = RootNamespacePrefix + ":" + reference.Value.Substring(reference.Value.IndexOf(':') + 1);
            }
            return new XmlNodeReader(document);
        }

        private static void InlineImports(XmlElement definitions, XmlElement source, Uri sourceUri, HashSet<string> loadedUris)
        {
            // ToList is needed because each import is removed from source inside the loop. The
            // import is removed even when its location was already loaded, so no wsdl:import is
            // left behind.
            foreach (XmlElement import in WsdlChildren(source, "import").ToList())
            {
                source.RemoveChild(import);
                string location = import.GetAttribute("location");
                Uri importUri = sourceUri != null ? new Uri(sourceUri, location) : new Uri(location);
                // Add returns false for a URI already seen, which skips repeats and ends import
                // cycles.
                if (!loadedUris.Add(importUri.AbsoluteUri))
                    continue;
                XmlDocument imported = new XmlDocument();
                imported.Load(importUri.AbsoluteUri);
                XmlElement importedRoot = imported.DocumentElement;
                // An import may point straight at an XSD; its xs:schema root joins the types and
                // is not searched for wsdl:import.
                if (importedRoot.NamespaceURI == SchemaNamespace)
                {
                    AddSchema(definitions, importedRoot, importUri);
                    continue;
                }
                // Recursing before the copy loop merges deeper imports first and strips this
                // document's own wsdl:import elements, which the loop below would otherwise copy
                // into the root.
                InlineImports(definitions, importedRoot, importUri, loadedUris);
                foreach (XmlElement child in importedRoot.ChildNodes.OfType<XmlElement>().Where(child => child.NamespaceURI == WsdlNamespace))
                {
                    // Schemas move into the root's types and documentation is dropped; each other
                    // WSDL child is appended to definitions, and non-WSDL children are skipped by
                    // the Where.
                    if (child.LocalName == "types")
                        foreach (XmlElement schema in child.ChildNodes.OfType<XmlElement>())
                            AddSchema(definitions, schema, importUri);
                    else if (child.LocalName != "documentation")
                        definitions.AppendChild(CopyWithNamespaces(definitions, child));
                }
            }
        }

        private static void AddSchema(XmlElement definitions, XmlElement schema, Uri schemaUri)
        {
            XmlElement types = WsdlChildren(definitions, "types").FirstOrDefault()
                ?? (XmlElement)definitions.PrependChild(definitions.OwnerDocument.CreateElement(definitions.Prefix, "types", WsdlNamespace));
            XmlElement copy = CopyWithNamespaces(definitions, schema);
            // Schema locations are relative to the imported document, not to the root.
            foreach (XmlElement reference in copy.ChildNodes.OfType<XmlElement>().Where(child => child.HasAttribute("schemaLocation")))
                reference.SetAttribute("schemaLocation", new Uri(schemaUri, reference.GetAttribute("schemaLocation")).AbsoluteUri);
            types.AppendChild(copy);
        }

        /// <summary>Copies an element into the root document with the namespace declarations in scope at its source.</summary>
        private static XmlElement CopyWithNamespaces(XmlElement definitions, XmlElement source)
        {
            XmlDocument document = definitions.OwnerDocument;
            XmlElement copy = (XmlElement)document.ImportNode(source, true);
            // ImportNode does not bring declarations made on the source's ancestors. Walking up
            // from the parent adds each xmlns attribute the copy lacks, nearest ancestor first, so
            // an inner declaration of a prefix wins over an outer one.
            for (XmlElement ancestor = source.ParentNode as XmlElement; ancestor != null; ancestor = ancestor.ParentNode as XmlElement)
                foreach (XmlAttribute declaration in ancestor.Attributes)
                    if (declaration.NamespaceURI == XmlnsNamespace && !copy.HasAttribute(declaration.Name))
                        copy.SetAttributeNode((XmlAttribute)document.ImportNode(declaration, true));
            return copy;
        }

        private static IEnumerable<XmlElement> WsdlChildren(XmlElement parent, string localName)
        {
            return parent.ChildNodes.OfType<XmlElement>().Where(child => child.NamespaceURI == WsdlNamespace && child.LocalName == localName);
        }
    }
}
