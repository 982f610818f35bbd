// Stand-in for the RODL entity model of the maker's SDK (BranoMex.SDK.Rodl), which can't be had:
// only the members that the WSDL importer calls.
using System.Collections;
using System.Linq;

namespace BranoMex.SDK.Rodl
{
    public enum ParamFlags
    {
        In,
        Out,
        InOut,
        Result,
        pfInput = In,
        pfResultReturn = Result
    }

    public class RodlEntity
    {
        public string Name { get; set; }

        public CustomAttributes CustomAttributes { get; } = new CustomAttributes();
    }

    public class RodlTypedEntity : RodlEntity
    {
        public string DataType { get; set; }
    }

    public class RodlField : RodlTypedEntity
    {
    }

    public class RodlParameter : RodlTypedEntity
    {
        public ParamFlags ParamFlag { get; set; }
    }

    public class RodlComplexEntity : RodlEntity, IEnumerable
    {
        public EntityCollection Items { get; } = new EntityCollection();

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class RodlEntityWithAncestor : RodlComplexEntity
    {
        public string AncestorName { get; set; }
    }

    public class RodlStruct : RodlEntityWithAncestor
    {
    }

    public class RodlException : RodlEntityWithAncestor
    {
    }

    public class RodlEnum : RodlComplexEntity
    {
    }

    public class RodlOperation : RodlComplexEntity
    {
    }

    public class RodlInterface : RodlComplexEntity
    {
    }

    public class RodlService : RodlComplexEntity
    {
        public RodlInterface DefaultInterface => Items.OfType<RodlInterface>().FirstOrDefault();
    }

    public class RodlArray : RodlEntity
    {
        public string ElementType { get; set; }
    }

    public class RodlEnumValue : RodlEntity
    {
    }
}
