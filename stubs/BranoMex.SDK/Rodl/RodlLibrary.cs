// Stand-in for the RODL library of the maker's SDK (BranoMex.SDK.Rodl), which can't be had:
// only the members that the WSDL importer calls. SaveToXml writes a plain element tree.
using System.Collections;
using System.Linq;
using System.Xml;

namespace BranoMex.SDK.Rodl
{
    public class RodlLibrary : RodlEntity
    {
        public string Namespace { get; set; }

        public EntityCollection Services { get; } = new EntityCollection();

        public EntityCollection Structs { get; } = new EntityCollection();

        public EntityCollection Arrays { get; } = new EntityCollection();

        public EntityCollection Enums { get; } = new EntityCollection();

        public EntityCollection Exceptions { get; } = new EntityCollection();

        /// <summary>The first type, exception or service with exactly this name, or null.</summary>
        public RodlEntity FindEntity(string name)
        {
            return new[] { Structs, Arrays, Enums, Exceptions, Services }
                .Select(collection => collection.FindEntity(name))
                .FirstOrDefault(entity => entity != null);
        }

        /// <summary>Fills the given empty document with the library. The flag is accepted and unused.</summary>
        public void SaveToXml(XmlDocument document, bool unusedOption)
        {
            document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement library = WriteEntity(document, "Library", this);
            if (!string.IsNullOrEmpty(Namespace))
                library.SetAttribute("Namespace", Namespace);
            WriteEntities(library, "Services", "Service", Services);
            WriteEntities(library, "Structs", "Struct", Structs);
            WriteEntities(library, "Enums", "Enum", Enums);
            WriteEntities(library, "Arrays", "Array", Arrays);
            WriteEntities(library, "Exceptions", "Exception", Exceptions);
        }

        static void WriteEntities(XmlElement parent, string listName, string itemName, EntityCollection entities)
        {
            XmlElement list = AppendElement(parent, listName);
            foreach (RodlEntity entity in entities)
                WriteEntity(list, itemName, entity);
        }

        static XmlElement WriteEntity(XmlNode parent, string elementName, RodlEntity entity)
        {
            XmlElement element = AppendElement(parent, elementName);
            element.SetAttribute("Name", entity.Name);
            if (entity is RodlTypedEntity typed)
                element.SetAttribute("DataType", typed.DataType);
            if (entity is RodlParameter parameter)
                element.SetAttribute("Flag", FlagName(parameter.ParamFlag));
            if (entity is RodlEntityWithAncestor withAncestor && !string.IsNullOrEmpty(withAncestor.AncestorName))
                element.SetAttribute("Ancestor", withAncestor.AncestorName);
            if (entity is RodlArray array)
                element.SetAttribute("ElementType", array.ElementType);
            XmlElement attributes = AppendElement(element, "CustomAttributes");
            foreach (DictionaryEntry entry in entity.CustomAttributes)
            {
                XmlElement attribute = AppendElement(attributes, "Attribute");
                attribute.SetAttribute("Name", (string)entry.Key);
                attribute.SetAttribute("Value", (string)entry.Value);
            }
            if (entity is RodlService service)
                WriteEntities(element, "Interfaces", "Interface", service.Items);
            else if (entity is RodlInterface rodlInterface)
                WriteEntities(element, "Operations", "Operation", rodlInterface.Items);
            else if (entity is RodlOperation operation)
                WriteEntities(element, "Parameters", "Parameter", operation.Items);
            else if (entity is RodlEnum rodlEnum)
                WriteEntities(element, "EnumValues", "EnumValue", rodlEnum.Items);
            else if (entity is RodlEntityWithAncestor complex)
                WriteEntities(element, "Elements", "Element", complex.Items);
            return element;
        }

        static XmlElement AppendElement(XmlNode parent, string name)
        {
            XmlDocument document = parent as XmlDocument ?? parent.OwnerDocument;
            return (XmlElement)parent.AppendChild(document.CreateElement(name));
        }

        static string FlagName(ParamFlags flag)
        {
            switch (flag)
            {
                case ParamFlags.In: return "In";
                case ParamFlags.Out: return "Out";
                case ParamFlags.InOut: return "InOut";
                default: return "Result";
            }
        }
    }
}
