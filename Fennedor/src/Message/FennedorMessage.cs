using System.Collections.Generic;
using System.IO;

namespace Fennedor.Message
{
    /// <summary>
    /// Base of a message that renders itself to a writer and parses itself from a reader; it
    /// carries named attributes.
    /// </summary>
    public abstract class FennedorMessage<T>
    {
        private Dictionary<string, T> attributes = new Dictionary<string, T>();

        public abstract void Render(TextWriter w);

        public abstract void Parse(TextReader r);

        /// <summary>
        /// Returns the default of T (null for references) when the key is not set.
        /// </summary>
        public T GetAttribute(string key)
        {
            T value;
            attributes.TryGetValue(key, out value);
            return value;
        }

        public void SetAttribute(string key, T value)
        {
            attributes[key] = value;
        }
    }
}
