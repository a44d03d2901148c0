using System;
using System.Xml;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ExtractCore.Utility;

namespace ExtractCore.Patient
{
	/// <summary>
	/// A collection of items keyed by their id.
	/// </summary>
	[ComVisible(true)]
	public class ItemList<T> where T:Item
	{
		protected Dictionary<String, T> _itemDictionary;

		public ItemList()
		{
            _itemDictionary = new Dictionary<string, T>();
		}

        public void Inflate(Patient patient, System.Type type, XmlNode node, String subNodeName)
        {
            Inflate(patient, type, node, subNodeName, false);
        }

        /// <summary>
        /// Create items for all nodes that are of name subNodeName as children of parent node.
        /// </summary>
        /// <param name="patient">The owner of this object.</param>
        /// <param name="type">The system type that should be created from the xml.</param>
        /// <param name="node">The parent node to search for subNodes below.</param>
        /// <param name="subNodeName">The name of child nodes to use; all others are ignored.</param>
        public void Inflate(Patient patient, System.Type type, XmlNode node, String subNodeName, bool createObjectsOnly)
        {
            // A missing parent node leaves the list unchanged rather than failing.
            if (node == null)
                return;
            XmlNodeList newNodes = node.SelectNodes(subNodeName);
            foreach (XmlNode nextNode in newNodes)
            {
                // The type must derive from T and have a public parameterless constructor.
                // Otherwise the cast yields null and the Inflate call throws.
                T item = Activator.CreateInstance(type) as T;
                item.Inflate(patient, nextNode);
                // With createObjectsOnly true, the items are inflated and then discarded. None of
                // them reach the dictionary.
                if (!createObjectsOnly)
                {
                    // Nodes whose Id comes back empty are built and inflated but never stored.
                    // This differs from Add, which would give them a generated id. An item whose
                    // Id is null would throw here.
                    if (item.Id.Length > 0)
                    {
                        Add(item);
                    }
                }
            }
        }


		/// <summary>
        /// Adds the item, or merges its problem links into the item already held under the same id.
		/// </summary>
		public void Add(T item)
		{
            // An item with an empty or null Id gets a fresh GUID, so it can never collide with
            // another item and never merges.
            if (string.IsNullOrEmpty(item.Id))
                item.Id = Guid.NewGuid().ToString();
            // Ids are unique keys. A second item with the same Id is never stored; only its
            // problem link ids are merged into the first.
            if (!_itemDictionary.ContainsKey(item.Id))
			{
                _itemDictionary.Add(item.Id, item);
			} 
            else
            {
                T t = _itemDictionary[item.Id];
                // The merge appends links that are not already present, so repeated adds leave no
                // duplicates. Every other field of the later item is dropped.
                foreach (string pLink in item.ProblemLinkIds)
                {
                    if (!t.ProblemLinkIds.Contains(pLink))
                        t.ProblemLinkIds.Add(pLink);
                }
            }
		}

        /// <summary>
        /// Returns the collection of values from the Dictionary.
        /// </summary>
        public Dictionary<String, T>.ValueCollection Values
        {
            get { return _itemDictionary.Values; }
        }

        /// <summary>
        /// This returns the live dictionary, not a copy. Changes made through it bypass the merge
        /// rules in Add.
        /// </summary>
        public Dictionary <String, T> Dictionary()
        {
            return _itemDictionary;
        }

        /// <summary>
        /// Returns a List containing items in sorted order.
        /// </summary>
        public List<T> SortedList()
        {
            // The values are copied into a new list, so sorting it never reorders or alters the
            // stored dictionary.
            List<T> l = new List<T>(_itemDictionary.Values);
            Comparison<T> c = CompareItemsByDateTime;
            l.Sort(c);
            return l;
        }

        private static int CompareItemsByDateTime(T a, T b) {
            // Sorting compares b to a, so the newest SortDate comes first. For dates 2020-01-02
            // and 2020-01-01 the item dated 2020-01-02 is listed first.
            int res = b.SortDate.CompareTo(a.SortDate);
            // Equal dates fall back to an ordinal-style comparison of Id, so the order stays
            // stable from run to run. The Id must not be null here, otherwise CompareTo throws.
            if (res == 0) res = a.Id.CompareTo(b.Id);
            return res;
        }

        /// <summary>
        /// Returns the number of items in this list.
        /// </summary>
        public int Count()
        {
            return _itemDictionary.Count;
        }
	}
}
