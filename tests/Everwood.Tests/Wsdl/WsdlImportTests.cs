/*
 * Tests SBInterface.ImportWsdl, which turns a WSDL file from Wsdl/Data beside the test binaries
 * into RODL library XML. The tests inspect that XML with XPath. Import asserts that the import
 * succeeded, using LastError as the failure message, and then loads ResultRODL into an
 * XmlDocument. Entities and Attribute reduce the selected nodes to short strings for comparison.
 * The cases cover nillable wrapper types versus attributes, given names and string type, WSDL and
 * schema imports across folders, SOAP 1.2 preference, importing all bindings, and the failure
 * path.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using BriroRia.ServiceBuilder;
using Xunit;

namespace Everwood.Tests.Wsdl
{
    public class WsdlImportTests
    {
        /// <summary>
        /// BaseDirectory is used so the data files are found whatever the current directory is;
        /// they must be copied next to the test binaries.
        /// </summary>
        static string DataFile(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Wsdl", "Data", name);

        /// <summary>
        /// Defaults: one binding, an empty library name and namespace, and UTF8String as the string
        /// type.
        /// </summary>
        static XmlDocument Import(string name, bool nillableWrappers, bool allBindings = false, string libraryName = "", string @namespace = "", string stringType = "UTF8String")
        {
            var importer = new SBInterface();
            Assert.True(importer.ImportWsdl(DataFile(name), nillableWrappers, allBindings, libraryName, @namespace, stringType), importer.LastError);
            var rodl = new XmlDocument();
            rodl.LoadXml(importer.ResultRODL);
            return rodl;
        }

        // "Name:DataType" (and ":Flag" for parameters) of every entity the path selects
        static string[] Entities(XmlDocument rodl, string path) =>
            rodl.SelectNodes(path).Cast<XmlElement>()
                .Select(e => string.Join(":", new[] { e.GetAttribute("Name"), e.GetAttribute("DataType"), e.GetAttribute("Flag") }.Where(v => v != "")))
                .ToArray();

        /// <summary>
        /// Returns null when the attribute is missing, so an Assert.Equal against an expected
        /// string fails instead of throwing.
        /// </summary>
        static string Attribute(XmlDocument rodl, string path, string name) =>
            (rodl.SelectSingleNode(path + "/CustomAttributes/Attribute[@Name='" + name + "']") as XmlElement)?.GetAttribute("Value");

        [Fact]
        public void ImportWsdl_BuildsServiceOperationsTypesAndFault()
        {
            // With nillableWrappers true, optional and nillable fields get wrapper structs such as
            // Decimal_Optional and UTF8String_Anonymous; the next test shows plain types with
            // attributes when it is false.
            var rodl = Import("calc.wsdl", nillableWrappers: true);

            Assert.Equal("CalcLibrary", rodl.DocumentElement.GetAttribute("Name"));
            Assert.Equal(new[] { "Calc" }, Entities(rodl, "/Library/Services/Service"));
            string operations = "/Library/Services/Service/Interfaces/Interface[@Name='Default']/Operations/Operation";
            // Document-style wrappers are unwrapped: the inputs A and B become In parameters and
            // AddResult becomes the Result.
            Assert.Equal(new[] { "A:Integer:In", "B:Integer:In", "AddResult:Integer:Result" }, Entities(rodl, operations + "[@Name='Add']/Parameters/Parameter"));
            Assert.Equal("urn:example:calc/Add", Attribute(rodl, operations + "[@Name='Add']", "Action"));
            Assert.Equal(new[] { "Filter:Color:In", "GetItemsResult:ArrayOfItem:Result" }, Entities(rodl, operations + "[@Name='GetItems']/Parameters/Parameter"));
            // SoapActionIsEmpty "1" marks an operation whose SOAP action is empty.
            Assert.Equal("1", Attribute(rodl, operations + "[@Name='GetItems']", "SoapActionIsEmpty"));

            // The operations' wrapper elements Add, AddResponse... are removed as unused.
            Assert.Equal(new[] { "Item", "ArrayOfItem", "UTF8String_Anonymous", "Decimal_Optional" }, Entities(rodl, "/Library/Structs/Struct"));
            // The field named like its type Color is expected as "_Color", as with the unwrapped
            // parameters tested further down.
            Assert.Equal(new[] { "Id:Integer", "Title:UTF8String", "_Color:Color", "Price:Decimal_Optional", "Note:UTF8String_Anonymous", "Data:Binary" },
                Entities(rodl, "/Library/Structs/Struct[@Name='Item']/Elements/Element"));
            Assert.Equal("base64binary", Attribute(rodl, "/Library/Structs/Struct[@Name='Item']/Elements/Element[@Name='Data']", "Encoding"));
            // The repeated Item element becomes an array named Item_Item_Array, checked again
            // under Arrays below.
            Assert.Equal(new[] { "Item:Item_Item_Array" }, Entities(rodl, "/Library/Structs/Struct[@Name='ArrayOfItem']/Elements/Element"));

            Assert.Equal(new[] { "Red", "Green", "enum1st" }, Entities(rodl, "/Library/Enums/Enum[@Name='Color']/EnumValues/EnumValue"));
            var array = (XmlElement)rodl.SelectSingleNode("/Library/Arrays/Array");
            Assert.Equal("Item_Item_Array", array.GetAttribute("Name"));
            Assert.Equal("Item", array.GetAttribute("ElementType"));
            Assert.Equal(new[] { "Code:Integer", "Reason:UTF8String" }, Entities(rodl, "/Library/Exceptions/Exception[@Name='CalcFault']/Elements/Element"));
        }

        [Fact]
        public void ImportWsdl_WithoutWrappers_MarksFieldsAndUsesTheGivenNamesAndStringType()
        {
            // Without wrappers only the real structs remain; Price and Note keep plain types and
            // are marked by the Optional and Nillable attributes instead.
            var rodl = Import("calc.wsdl", nillableWrappers: false, libraryName: "Prices", @namespace: "Example.Calc", stringType: "AnsiString");

            Assert.Equal("Prices", rodl.DocumentElement.GetAttribute("Name"));
            Assert.Equal("Example.Calc", rodl.DocumentElement.GetAttribute("Namespace"));
            Assert.Equal(new[] { "Item", "ArrayOfItem" }, Entities(rodl, "/Library/Structs/Struct"));
            string item = "/Library/Structs/Struct[@Name='Item']/Elements/Element";
            Assert.Equal(new[] { "Id:Integer", "Title:AnsiString", "_Color:Color", "Price:Decimal", "Note:AnsiString", "Data:Binary" }, Entities(rodl, item));
            Assert.Equal("1", Attribute(rodl, item + "[@Name='Price']", "Optional"));
            Assert.Equal("1", Attribute(rodl, item + "[@Name='Note']", "Nillable"));
        }

        [Fact]
        public void ImportWsdl_MergesWsdlImportsPrefersSoap12AndResolvesChoiceBranches()
        {
            // shop.wsdl holds only bindings and the service; shop-types.wsdl (which imports
            // shop.wsdl back) holds the schema, messages and port type in another namespace.
            var rodl = Import("shop.wsdl", nillableWrappers: true);

            // The SOAP 1.2 binding is chosen, which the service's Version attribute "1.2"
            // confirms.
            Assert.Equal(new[] { "GetPrice_1:Integer:In", "ByCode:UTF8String:In", "GetPriceResult:Double:Result" },
                Entities(rodl, "//Operation[@Name='GetPrice']/Parameters/Parameter"));
            Assert.Equal(new[] { "Shop" }, Entities(rodl, "/Library/Services/Service"));
            Assert.Equal("1.2", Attribute(rodl, "/Library/Services/Service", "Version"));
        }

        [Fact]
        public void ImportWsdl_SchemaImportOfAnImportedWsdl_ResolvesAgainstThatWsdlsFolder()
        {
            // hotel.wsdl imports hotel/contract.wsdl, whose schema imports data.xsd beside it.
            var rodl = Import("hotel.wsdl", nillableWrappers: true);

            // The schema import in hotel/contract.wsdl must resolve data.xsd against that file's
            // own folder, not the folder of hotel.wsdl.
            Assert.Equal(new[] { "Who:Guest:In", "Given:Room:Result" }, Entities(rodl, "//Operation[@Name='Book']/Parameters/Parameter"));
            Assert.Equal(new[] { "Guest", "Room" }, Entities(rodl, "/Library/Structs/Struct"));
        }

        [Fact]
        public void ImportWsdl_WsdlImportOfASchemaDocument_JoinsTheTypes()
        {
            // booking.wsdl has no types; its rpc parts are typed from a wsdl:import of hotel/data.xsd.
            var rodl = Import("booking.wsdl", nillableWrappers: true);

            Assert.Equal(new[] { "Who:Guest:In", "Given:Room:Result" }, Entities(rodl, "//Operation[@Name='Reserve']/Parameters/Parameter"));
            Assert.Equal(new[] { "Name:UTF8String", "Nights:Integer" }, Entities(rodl, "/Library/Structs/Struct[@Name='Guest']/Elements/Element"));
        }

        [Fact]
        public void ImportWsdl_UnwrappedParameterNamedLikeItsType_KeepsTheElementNameAsSoapName()
        {
            // Guest is declared before its wrapper Arrive, Room after its wrapper Leave.
            var rodl = Import("guests.wsdl", nillableWrappers: true);

            foreach (var (operation, name) in new[] { ("Arrive", "Guest"), ("Leave", "Room") })
            {
                string parameter = "//Operation[@Name='" + operation + "']/Parameters/Parameter";
                // Both orders of declaration, type before its wrapper and after it, give the
                // parameter "_Name" while SoapName keeps the element name.
                Assert.Equal(new[] { "_" + name + ":" + name + ":In" }, Entities(rodl, parameter));
                Assert.Equal(name, Attribute(rodl, parameter, "SoapName"));
            }
        }

        [Fact]
        public void ImportWsdl_ImportedSchemaTypes_ResolveSoapArrayPrefixesSimpleContentRestrictionsAndAliasLoops()
        {
            // store.xsd, imported by store.wsdl's schema: Counts is a SOAP-encoded array of "xs:int[]",
            // ShortCode restricts the simple content of Code, and the elements Label and Title are
            // typed by each other, a loop that leaves label without a type.
            var rodl = Import("store.wsdl", nillableWrappers: true);

            // label has no DataType because of the alias loop, so Entities drops the empty part
            // and gives "label:In".
            Assert.Equal(new[] { "code:ShortCode:In", "label:In", "_counts:Counts:In" }, Entities(rodl, "//Operation[@Name='Get']/Parameters/Parameter"));
            // The SOAP-encoded array type "xs:int[]" resolves to an element type of Integer.
            Assert.Equal("Integer", ((XmlElement)rodl.SelectSingleNode("/Library/Arrays/Array[@Name='Counts']")).GetAttribute("ElementType"));
            Assert.Equal(new[] { "Value:Code" }, Entities(rodl, "/Library/Structs/Struct[@Name='ShortCode']/Elements/Element"));
            Assert.Equal("1", Attribute(rodl, "/Library/Structs/Struct[@Name='ShortCode']", "IsSimpleTypeExtension"));
        }

        [Fact]
        public void ImportWsdl_Operations_TakeTheBindingStyleASimpleFaultPartAndAnAnonymousBodyBeforeAHeader()
        {
            // Get takes rpc from the binding and declares the fault Refused, a string; Put is
            // document/literal, its message holds the body items and the header part ticket.
            var rodl = Import("store.wsdl", nillableWrappers: true);

            // The rpc style from the binding is recorded as the SOAP encoding namespace.
            Assert.Equal("http://schemas.xmlsoap.org/soap/encoding/", Attribute(rodl, "//Operation[@Name='Get']", "Style"));
            Assert.Equal(new[] { "reason:UTF8String" }, Entities(rodl, "/Library/Exceptions/Exception[@Name='Refused']/Elements/Element"));
            Assert.Equal("Ids_Anonymous", ((XmlElement)rodl.SelectSingleNode("//Operation[@Name='Put']/Parameters/Parameter[@Name='items']")).GetAttribute("DataType"));
            Assert.Equal("1", Attribute(rodl, "/Library/Arrays/Array[@Name='Ids_Anonymous']", "Anonymous"));
        }

        [Fact]
        public void ImportWsdl_AllBindings_ImportsEveryPortAsAService()
        {
            var all = Import("shop.wsdl", nillableWrappers: true, allBindings: true);
            // With allBindings, each port becomes a service, and the test expects the library to
            // be named after the first service.
            Assert.Equal(new[] { "ShopSoap", "ShopSoap12" }, Entities(all, "/Library/Services/Service"));
            Assert.Equal("ShopSoapLibrary", all.DocumentElement.GetAttribute("Name"));
        }

        [Fact]
        public void ImportWsdl_MissingFile_ReturnsFalseWithTheReasonAndClearsTheLastResult()
        {
            var importer = new SBInterface();
            // A successful import is run first so the test can show that a failed import clears
            // ResultRODL instead of keeping the earlier result.
            Assert.True(importer.ImportWsdl(DataFile("calc.wsdl"), true, false, "", "", ""));

            Assert.False(importer.ImportWsdl(DataFile("missing.wsdl"), true, false, "", "", ""));

            // LastError must carry a prefix, the file-not-found reason and the missing file's
            // name.
            Assert.StartsWith("Conversion failed", importer.LastError);
            Assert.Contains("Could not find file", importer.LastError);
            Assert.Contains("missing.wsdl", importer.LastError);
            Assert.Equal("", importer.ResultRODL);
        }
    }
}
