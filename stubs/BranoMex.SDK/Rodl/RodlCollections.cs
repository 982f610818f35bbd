// Stand-in for the collections of the maker's SDK (BranoMex.SDK.Rodl), which can't be had:
// only the members that the WSDL importer calls.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace BranoMex.SDK.Rodl
{
    /// <summary>The entities of a library or of a complex entity, in the order they were added.</summary>
    public class EntityCollection : IEnumerable
    {
        readonly List<RodlEntity> fItems = new List<RodlEntity>();

        public int Count => fItems.Count;

        public RodlEntity this[int index] => fItems[index];

        public void Add(RodlEntity entity) => fItems.Add(entity);

        public void RemoveEntity(RodlEntity entity) => fItems.Remove(entity);

        /// <summary>The first entity with exactly this name, or null.</summary>
        public RodlEntity FindEntity(string name) => fItems.Find(entity => entity.Name == name);

        public IEnumerator GetEnumerator() => fItems.GetEnumerator();
    }

    /// <summary>
    /// An entity's named string attributes in insertion order. Reading a missing name gives null;
    /// enumeration yields DictionaryEntry items.
    /// </summary>
    public class CustomAttributes : IEnumerable
    {
        readonly OrderedDictionary fItems = new OrderedDictionary();

        public string this[string name]
        {
            get => (string)fItems[name];
            set => fItems[name] = value;
        }

        public bool ContainsKey(string name) => fItems.Contains(name);

        public void Add(string name, string value) => fItems.Add(name, value);

        public void Remove(string name) => fItems.Remove(name);

        public IEnumerator GetEnumerator() => fItems.GetEnumerator();
    }
}
