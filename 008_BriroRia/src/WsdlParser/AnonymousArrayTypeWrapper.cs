#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BranoMex.SDK.Rodl;

using BriroRia.ServiceBuilder;

#endregion

namespace BriroRia.WsdlParser
{
    /// <summary>
    /// Type wrapper that turns array types used directly as the body or result of document/literal
    /// operations into anonymous arrays, copying them where the array is also used elsewhere.
    /// </summary>
    public class AnonymousArrayTypeWrapper : SimpleTypeWrapper
    {
        public AnonymousArrayTypeWrapper(RodlLibrary library)
            : base(library)
        {

        }

        
        /// <summary>
        /// Marks an entity anonymous by setting the flag attribute to "1", overwriting any earlier
        /// value.
        /// </summary>
        public static void MarkRodlEntityAnonymous(RodlEntity entity)
        {
            entity.CustomAttributes[WsdlConstants.Attribute_Type_IsAnonymous] = "1";
        }

        /// <summary>
        /// Arrays need no wrapper structure, so this always returns null and leaves both
        /// collections untouched.
        /// </summary>
        public override string CreateWrapperStructure(RodlEntity entity, String typeName, IList<RodlStruct> wrapperList, IDictionary<string, string> wrapperDictionary)
        {
            return null;
        }

        /// <summary>
        /// Runs in three passes: collect candidate parameters, find every other use of those array
        /// types, then mark each array in place or give the parameter an anonymous copy.
        /// </summary>
        public override void CreateWrapperStructures()
        {
            // Names of array types not yet marked as anonymous
            HashSet<string> anonymousTypes = new HashSet<string>();
            // for each anonymous type its parameter will be changed
            List<RodlParameter> changedParams = new List<RodlParameter>();

            // collect array types not yet marked as anonymous
            foreach (RodlArray arr in fRodlLibrary.Arrays)
            {                
                // Arrays that already carry the anonymous attribute are never candidates, so
                // running this twice changes nothing further.
                if ( !arr.CustomAttributes.ContainsKey(WsdlConstants.Attribute_Type_IsAnonymous))
                    anonymousTypes.Add(arr.Name);
            }
            
            // detect type occurrences in a services            
            foreach (RodlService svc in fRodlLibrary.Services)
            {
                if (svc == null)
                    continue;
                foreach (RodlInterface ifc in svc)
                {
                    if (ifc == null)
                        continue;
                    foreach (RodlOperation operation in ifc)
                    {
                        // consider only document literal operations
                        if (!(operation.CustomAttributes[WsdlConstants.Attribute_Operation_Style] == "document" && 
                            operation.CustomAttributes[WsdlConstants.Attribute_Operation_Use] == "literal"))
                                    continue;
                         // body parameter, must be defined, but the ROP does not support multiple parts 
                         // (only document literal services are written)
                        //  if there are more than one SOAP body parameter only the first one can be written in true document literal style
                        //  the others will be part of the header
                        RodlParameter bodyParam = null; 
                        // Stays true until a second body input is seen; after that the loop skips
                        // inputs and bodyParam stays null, so an operation with two or more body
                        // parts gets no anonymous body.
                        bool notFirst = true;
                        // headers in correct order as they should be written in the service to the right parameters
                        HashSet<string> headers = new HashSet<string>((
                        operation.CustomAttributes[WsdlConstants.Attribute_HeaderParams] ?? string.Empty).Split(','));
                        
                        

                        if (operation.Items != null)
                            foreach (RodlParameter p in operation.Items)
                            {
                                // A result is a candidate whatever the other parameters are, since
                                // it is not subject to the single-body-part rule.
                                if (p.ParamFlag == ParamFlags.pfResultReturn)
                                {
                                    if (anonymousTypes.Contains(p.DataType))
                                        changedParams.Add(p);
                                }
                                else if (p.ParamFlag == ParamFlags.pfInput)
                                {
                                    if (!notFirst) continue;
                                    // Header names are the SOAP part names, so the SOAP name
                                    // is used when present and the parameter name otherwise.
                                    // Headers are passed over before or after the body.
                                    string partName = p.CustomAttributes[WsdlConstants.Attribute_SOAP_Name] ?? p.Name;
                                    if (headers.Contains(partName))
                                        continue;
                                    if (bodyParam != null)
                                    {
                                        notFirst = false;
                                        bodyParam = null;
                                    }
                                    else
                                    {
                                        bodyParam = p;  

                                    }                                  
                                }
                            }
                        if (bodyParam != null && anonymousTypes.Contains(bodyParam.DataType))
                            changedParams.Add(bodyParam);                      
                    }
                }
            }

            // Nothing to change, so the cost of the usage scans below is skipped.
            if (changedParams.Count == 0)
                return;

            // Candidate arrays that also appear outside a direct body or result; these must keep
            // their named form and get an anonymous copy instead.
            HashSet<string> anonymousSimpleType = new HashSet<string>();

            // detect types that are nested within struct or array

            foreach (RodlStruct s in fRodlLibrary.Structs)
                if (s.Items != null) foreach (RodlField f in s.Items)
                {                    
                    if (anonymousTypes.Contains(f.DataType)) {
                        anonymousSimpleType.Add(f.DataType);
                    }
                }


            foreach (RodlArray a in fRodlLibrary.Arrays)
            {
                // An array used as the element of another array counts as shared.
                if (anonymousTypes.Contains(a.ElementType))
                {
                    anonymousSimpleType.Add(a.ElementType);
                }
            }
            
            foreach (RodlService svc in fRodlLibrary.Services)
            {
                if (svc == null)
                    continue;
                foreach (RodlInterface ifc in svc)
                {
                    if (ifc == null)
                        continue;
                    foreach (RodlOperation operation in ifc)
                    {
                        if (operation.Items != null)
                            foreach (RodlParameter p in operation.Items)
                            {
                                // Results are skipped here because a result always reaches
                                // changedParams, so it would mark its own type as shared.
                                if (p.ParamFlag == ParamFlags.pfResultReturn)
                                    continue;
                                // Body inputs are not excluded, so a body array is recorded as
                                // shared too and ends up with an anonymous copy rather than being
                                // marked in place.
                                if (anonymousTypes.Contains(p.DataType))
                                {
                                    anonymousSimpleType.Add(p.DataType);
                                }
                            }
                    }
                }
            }



            // Maps each original array name to the name parameters of that type now use: itself
            // when marked in place, or the copy's name.
            Dictionary<string, string> changedTypes = new Dictionary<string, string>();

            // Mark the array type anonymous, or copy it to the library as anonymous and replace the parameter type with the copy


            foreach (RodlParameter p in changedParams)
            {
                String typeName = p.DataType;

                // Reuses the first decision, so several parameters of one array share a single
                // copy or one in-place mark.
                if (changedTypes.ContainsKey(typeName))
                {
                    p.DataType = changedTypes[typeName];
                }
                else {

                    // The cast assumes the name resolves to an array; candidates came from the
                    // Arrays list, so this holds unless another entity shares the name.
                    RodlArray arr = (RodlArray)fRodlLibrary.FindEntity(typeName);

                    if (!anonymousSimpleType.Contains(typeName))
                    {
                        arr.CustomAttributes[WsdlConstants.Attribute_Type_IsAnonymous] = "1";
                        changedTypes[typeName] = typeName;
                    }
                    else
                    {
                        // For example an array "ItemArray" gets the copy "ItemArray_Anonymous".
                        String newType = typeName + WsdlConstants.Type_Suffix_Anonymous;
                        // An existing copy, for instance from an earlier run, is reused rather
                        // than added again.
                        if (fRodlLibrary.Arrays.FindEntity(newType) == null)
                        {


                            RodlArray newArr = (RodlArray)fRodlLibrary.FindEntity(typeName);

                            RodlArray NR = new RodlArray();
                            NR.Name = newType;
                            NR.ElementType = newArr.ElementType;

                            // Copies every custom attribute so the anonymous copy serializes like
                            // the original, then sets the anonymous flag.
                            if (newArr.CustomAttributes != null)
                                foreach (DictionaryEntry de in newArr.CustomAttributes)
                                    NR.CustomAttributes[de.Key as string] = de.Value as string;
                            NR.CustomAttributes[WsdlConstants.Attribute_Type_IsAnonymous] = "1";
                            fRodlLibrary.Arrays.Add(NR);
                        }


                        p.DataType = newType;
                        changedTypes[typeName] = newType;
                    }
                }
            }
           
        }

        

        
    }
}
