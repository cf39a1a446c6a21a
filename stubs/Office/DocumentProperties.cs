// Stand-in for the Office core interop types (office.dll, Microsoft.Office.Core; not served here):
// a workbook's custom document properties kept in memory, in the order they were added.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Core
{
    public interface DocumentProperty
    {
        string Name { get; set; }
        object Value { get; set; }
    }

    public interface DocumentProperties : IEnumerable
    {
        int Count { get; }
        DocumentProperty this[object Index] { get; }
        DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null);
    }

    public class DocumentPropertyClass : DocumentProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class DocumentPropertiesClass : DocumentProperties
    {
        internal readonly List<DocumentPropertyClass> Items = new List<DocumentPropertyClass>();

        public int Count => Items.Count;

        // By 1-based position or by name (names compare without case, as in Office).
        public DocumentProperty this[object Index] =>
            Index is string name
                ? Items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("No document property named " + name)
                : Items[Convert.ToInt32(Index) - 1];

        public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
        {
            if (Items.Any(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("A document property named " + Name + " already exists");
            var p = new DocumentPropertyClass { Name = Name, Value = Value };
            Items.Add(p);
            return p;
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }
}
