namespace BriroRia.WsdlParser
{
    using BranoMex.SDK.Rodl;

    /// <summary>
    /// A schema type name that was not known yet when an entity referred to it. ResolveReference
    /// later writes the library type name into the entity: a field's or parameter's DataType, an
    /// array's ElementType or a struct's AncestorName.
    /// </summary>
    internal sealed class WsdlUnknownTypeReference
    {
        private readonly RodlEntity fOwner;

        public WsdlUnknownTypeReference(string wsdlTypeName, string rodlTypeName, RodlEntity owner)
        {
            this.WsdlTypeName = wsdlTypeName;
            this.RodlTypeName = rodlTypeName;
            this.fOwner = owner;
        }

        public string WsdlTypeName { get; }

        public string RodlTypeName { get; private set; }

        public void ResolveReference(string rodlTypeName)
        {
            this.RodlTypeName = rodlTypeName;
            if (this.fOwner is RodlTypedEntity typedEntity)
                typedEntity.DataType = rodlTypeName;
            else if (this.fOwner is RodlArray rodlArray)
                rodlArray.ElementType = rodlTypeName;
            else if (this.fOwner is RodlEntityWithAncestor entityWithAncestor)
                entityWithAncestor.AncestorName = rodlTypeName;
        }
    }
}
