/*
 * Rewrites type references in a RodlLibrary so that simple types used by nillable or optional
 * entities point to generated wrapper structs, each with a single field named Value that holds the
 * original type. SimpleTypeWrapper holds the library and a name lookup that decides which types
 * are already structs or arrays and so are left unwrapped. Its two subclasses differ in which
 * custom attribute they test and in the name and attributes they give the wrapper. Static helpers
 * set, clear and test those markers and read XmlSchemaElement settings. CreateWrapperStructures
 * walks struct fields, enums and operation parameters, calls CreateWrapperStructure on each and
 * stores the returned name back, sharing one list and dictionary across the walk so each simple
 * type gets at most one wrapper per pass; the collected wrappers are appended to Structs when the
 * walk ends.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Schema;

namespace BriroRia.WsdlParser
{
    using BranoMex.SDK.Rodl;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public abstract class SimpleTypeWrapper
    {
        /// <summary>
        /// Library whose structs, arrays and type references the pass reads and modifies in place.
        /// </summary>
        protected readonly RodlLibrary fRodlLibrary;

        protected SimpleTypeWrapper(RodlLibrary library)
        {
            this.fRodlLibrary = library;
        }

        /// <summary>
        /// Matches typeName by exact, case-sensitive string comparison against the Name of each
        /// struct and each array in the library. Items that are not RodlStruct or RodlArray are
        /// skipped, and a null collection counts as empty. Wrappers created during the current pass
        /// are not in Structs yet, so they are not found here.
        /// </summary>
        protected bool IsRodlTypeComplex(string typeName)
        {
            if (this.fRodlLibrary.Structs != null)
            {
                foreach (Object obj in this.fRodlLibrary.Structs)
                {
                    RodlStruct rodlStruct = obj as RodlStruct;
                    if ((rodlStruct != null) && (rodlStruct.Name == typeName))
                    {
                        return true;
                    }
                }
            }
            if (this.fRodlLibrary.Arrays != null)
            {
                foreach (Object obj in this.fRodlLibrary.Arrays)
                {
                    RodlArray rodlArray = obj as RodlArray;
                    if ((rodlArray != null) && (rodlArray.Name == typeName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the whole pass, rewriting type names in place and adding any new wrappers to
        /// Structs.
        /// </summary>
        public abstract void CreateWrapperStructures();

        /// <summary>
        /// Maps one entity's type name to the name it should use. When a wrapper is needed, it is
        /// added to wrapperList and to wrapperDictionary, keyed by the original type name.
        /// </summary>
        public abstract string CreateWrapperStructure(RodlEntity entity, string typeName, IList<RodlStruct> wrapperList, IDictionary<string, string> wrapperDictionary);
    }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class NillableTypeWrapper : SimpleTypeWrapper
    {
        /// <summary>
        /// Reads only the schema's nillable flag; minOccurs plays no part here.
        /// </summary>
        public static bool IsElementNillable(XmlSchemaElement schemaElement)
        {
            return (schemaElement.IsNillable);
        }

        /// <summary>
        /// True only when the "Nillable" attribute holds exactly "1"; a missing key or any other
        /// value gives false.
        /// </summary>
        public static bool IsRodlEntityNillable(RodlEntity entity)
        {
            return ((entity.CustomAttributes.ContainsKey("Nillable")) && (entity.CustomAttributes["Nillable"] == "1"));
        }

        public static void MarkRodlEntityNillable(RodlEntity entity)
        {
            // The indexer adds or overwrites the entry, so marking an entity twice leaves one
            // entry.
            entity.CustomAttributes["Nillable"] = "1";
        }

        public static void UnmarkRodlEntityNillable(RodlEntity entity)
        {
            // The ContainsKey check makes unmarking an unmarked entity a no-op.
            if (entity.CustomAttributes.ContainsKey("Nillable"))
            {
                entity.CustomAttributes.Remove("Nillable");
            }
        }

        /// <summary>
        /// Example: a nillable field of type Integer causes a new struct Integer_Anonymous to be
        /// created, with one field Value of type Integer, and that name is returned. A later
        /// nillable Integer entity gets the same name from the dictionary. The Nillable marker
        /// stays on the entity.
        /// </summary>
        public override string CreateWrapperStructure(RodlEntity entity, string typeName, IList<RodlStruct> wrapperList, IDictionary<string, string> wrapperDictionary)
        {
            // A null or empty name returns an empty string, so callers that assign the result back
            // turn a null DataType into an empty one.
            if (String.IsNullOrEmpty(typeName))
            {
                return String.Empty;
            }
    
            if (IsRodlEntityNillable(entity))
            {
                // Structs and arrays keep their own name; any other name, including enums and
                // names not found at all, gets a wrapper.
                if (this.IsRodlTypeComplex(typeName))
                {
                    return typeName;
                }
                else
                {
                    // Reusing the entry keeps one wrapper per simple type across the whole pass.
                    if (wrapperDictionary.ContainsKey(typeName))
                    {
                        return wrapperDictionary[typeName];
                    }
                    else
                    {
                        RodlStruct wrapperStruct = new RodlStruct();
                        wrapperStruct.Name = typeName + "_Anonymous";
                        // The wrapper itself carries the Nillable marker together with Anonymous
                        // and IsSimpleTypeExtension, whereas the optional wrapper records
                        // SimpleType instead.
                        wrapperStruct.CustomAttributes["Nillable"] = "1";
                        wrapperStruct.CustomAttributes["Anonymous"] = "1";
                        wrapperStruct.CustomAttributes["IsSimpleTypeExtension"] = "1";
                        
                        RodlField field = new RodlField();
                        field.Name = "Value";
                        field.DataType = typeName;

                        wrapperStruct.Items.Add(field);

                        wrapperList.Add(wrapperStruct);
                        // The list keeps creation order for the final append, and the dictionary
                        // gives lookup by original name; the ContainsKey branch above keeps Add
                        // from meeting a duplicate key.
                        wrapperDictionary.Add(typeName, wrapperStruct.Name);
                        return wrapperStruct.Name;
                    }
                }
            }
            else
            {
                return typeName;
            }
        }

        /// <summary>
        /// Struct fields and operation parameters get their DataType replaced with the returned
        /// name. Enums are passed under their own name and the result is discarded, so for a
        /// nillable enum the only effect is that a wrapper for its name is created if one does not
        /// exist. Arrays are not visited in this pass.
        /// </summary>
        public override void CreateWrapperStructures()
        {
            IList<RodlStruct> additionalStructsList = new List<RodlStruct>(256);
            IDictionary<string, string> additionalStructsDictionary = new Dictionary<string, string>(256);

            if (this.fRodlLibrary.Structs != null)
            {
                foreach (object obj in this.fRodlLibrary.Structs)
                {
                    RodlStruct rodlStruct = obj as RodlStruct;
                    if (rodlStruct != null)
                    {
                        if (rodlStruct.Items != null)
                        {
                            foreach (object obj2 in rodlStruct.Items)
                            {
                                RodlField field = obj2 as RodlField;
                                if (field != null)
                                {
                                    // The field is passed as the entity, so its own Nillable
                                    // marker decides whether its type is wrapped.
                                    field.DataType = this.CreateWrapperStructure(field, field.DataType, additionalStructsList, additionalStructsDictionary);
                                }
                            }
                        }
                    }
                }
            }
            if (this.fRodlLibrary.Enums != null)
            {
                foreach (object obj in this.fRodlLibrary.Enums)
                {
                    RodlEnum rodlEnum = obj as RodlEnum;
                    if (rodlEnum != null)
                    {
                        this.CreateWrapperStructure(rodlEnum, rodlEnum.Name, additionalStructsList, additionalStructsDictionary);
                    }
                }
            }
            if (this.fRodlLibrary.Services != null)
            {
                foreach (object obj in this.fRodlLibrary.Services)
                {
                    RodlService rodlService = (RodlService)obj;
                    if (rodlService != null)
                    {
                        foreach (RodlInterface intf in rodlService)
                        {
                            if (intf != null)
                            {
                                foreach (RodlOperation op in intf)
                                {
                                    if (op.Items != null)
                                    {
                                        foreach (RodlParameter parameter in op.Items)
                                        {
                                            parameter.DataType = this.CreateWrapperStructure(parameter, parameter.DataType, additionalStructsList, additionalStructsDictionary);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Wrappers are appended only after all loops finish, so Structs is not changed while
            // it is being enumerated, and the new wrappers are never visited themselves.
            if (additionalStructsList != null)
            {
                foreach (var value in additionalStructsList)
                {
                    this.fRodlLibrary.Structs.Add(value);
                } 
            }
        }

        public NillableTypeWrapper(RodlLibrary library) :
            base(library)
        {
        }
    }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class OptionalTypeWrapper :
        SimpleTypeWrapper
    {
        /// <summary>
        /// An element with minOccurs 0 that is also nillable counts as nillable here, not optional.
        /// </summary>
        public static bool IsElementOptional(XmlSchemaElement schemaElement)
        {
            return ((schemaElement.MinOccurs == 0) && (!schemaElement.IsNillable));
        }

        /// <summary>
        /// True only when the "Optional" attribute holds exactly "1".
        /// </summary>
        public static bool IsRodlEntityOptional(RodlEntity entity)
        {
            return ((entity.CustomAttributes.ContainsKey("Optional")) && (entity.CustomAttributes["Optional"] == "1"));
        }

        public static void MarkRodlEntityOptional(RodlEntity entity)
        {
            entity.CustomAttributes["Optional"] = "1";
        }

        public static void UnmarkRodlEntityOptional(RodlEntity entity)
        {
            if (entity.CustomAttributes.ContainsKey("Optional"))
            {
                entity.CustomAttributes.Remove("Optional");
            }
        }

        /// <summary>
        /// The Optional marker is removed before any type check, so structs and arrays lose it too,
        /// and a repeated call on the same entity returns typeName unchanged. Example: an optional
        /// field of type String becomes String_Optional, whose SimpleType attribute records String.
        /// </summary>
        public override string CreateWrapperStructure(RodlEntity entity, string typeName, IList<RodlStruct> wrapperList, IDictionary<string, string> wrapperDictionary)
        {
            if (String.IsNullOrEmpty(typeName))
            {
                return String.Empty;
            }

            if (IsRodlEntityOptional(entity))
            {
                // Clearing the marker here means each entity is wrapped at most once, even if the
                // pass runs again.
                UnmarkRodlEntityOptional(entity);
                
                if (this.IsRodlTypeComplex(typeName))                
                {
                    return typeName;
                }
               else
                {
                    // One wrapper per simple type, shared by every optional entity that uses it in
                    // this pass.
                    if (wrapperDictionary.ContainsKey(typeName))
                    {
                        return wrapperDictionary[typeName];
                    }
                    else
                    {
                        RodlStruct wrapperStruct = new RodlStruct();
                        wrapperStruct.Name = typeName + "_Optional";
                        wrapperStruct.CustomAttributes["SimpleType"] = typeName;
                        wrapperStruct.CustomAttributes["IsSimpleTypeExtension"] = "1";
                        wrapperStruct.CustomAttributes["Anonymous"] = "1";
                        
                        RodlField field = new RodlField();
                        field.Name = "Value";
                        field.DataType = typeName;

                        wrapperStruct.Items.Add(field);

                        wrapperList.Add(wrapperStruct);
                        wrapperDictionary.Add(typeName, wrapperStruct.Name);
                        return wrapperStruct.Name;
                    }
                }
            }
            else
            {
                return typeName;
            }
        }

        /// <summary>
        /// Unlike the nillable pass, each struct and array is also passed under its own name. Since
        /// those names are complex, the only effect is clearing their Optional marker. Enums are
        /// passed the same way, so an optional enum gets a wrapper created for its name.
        /// </summary>
        public override void CreateWrapperStructures()
        {
            IList<RodlStruct> additionalStructsList = new List<RodlStruct>(256);
            IDictionary<string, string> additionalStructsDictionary = new Dictionary<string, string>(256);

            if (this.fRodlLibrary.Structs != null)
            {
                foreach (object obj in this.fRodlLibrary.Structs)
                {
                    RodlStruct rodlStruct = obj as RodlStruct;
                    if (rodlStruct != null)
                    {
                        // The result is ignored; this call only clears the struct's Optional
                        // marker before its fields are handled.
                        this.CreateWrapperStructure(rodlStruct, rodlStruct.Name, additionalStructsList, additionalStructsDictionary);
                        
                        if (rodlStruct.Items != null)
                        {
                            foreach (object obj2 in rodlStruct.Items)
                            {
                                RodlField field = obj2 as RodlField;
                                if (field != null)
                                {
                                    // Each field's own marker decides whether its type is replaced
                                    // with a wrapper name.
                                    field.DataType = this.CreateWrapperStructure(field, field.DataType, additionalStructsList, additionalStructsDictionary);
                                }
                            }
                        }
                    }
                }
            }
            if (this.fRodlLibrary.Arrays != null)
            {
                foreach (object obj in this.fRodlLibrary.Arrays)
                {
                    RodlArray rodlArray = obj as RodlArray;
                    if (rodlArray != null)
                    {
                        this.CreateWrapperStructure(rodlArray, rodlArray.Name, additionalStructsList, additionalStructsDictionary);
                    }
                }
            }
            if (this.fRodlLibrary.Enums != null)
            {
                foreach (object obj in this.fRodlLibrary.Enums)
                {
                    RodlEnum rodlEnum = obj as RodlEnum;
                    if (rodlEnum != null)
                    {
                        this.CreateWrapperStructure(rodlEnum, rodlEnum.Name, additionalStructsList, additionalStructsDictionary);
                    }
                }
            }
            if (this.fRodlLibrary.Services != null)
            {
                foreach (object obj in this.fRodlLibrary.Services)
                {
                    RodlService rodlService = (RodlService)obj;
                    if (rodlService != null)
                    {
                        foreach (RodlInterface intf in rodlService)
                        {
                            if (intf != null)
                            {
                                foreach (RodlOperation op in intf)
                                {
                                    if (op.Items != null)
                                    {
                                        foreach (RodlParameter parameter in op.Items)
                                        {
                                            // Parameters share the dictionary with fields, so an
                                            // optional parameter and an optional field of the same
                                            // simple type point to one wrapper.
                                            parameter.DataType = this.CreateWrapperStructure(parameter, parameter.DataType, additionalStructsList, additionalStructsDictionary);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // As in the nillable pass, wrappers are added only after the walk has finished.
            if (additionalStructsList != null)
            {
                foreach (var value in additionalStructsList)
                {
                    this.fRodlLibrary.Structs.Add(value);
                }
            }
        }

        public OptionalTypeWrapper(RodlLibrary library) :
            base(library)
        {
        }
    }
}
