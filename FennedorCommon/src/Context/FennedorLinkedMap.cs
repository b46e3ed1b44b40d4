using System;
using Fennedor.Common.Logger;
using System.Collections;
using System.Collections.Generic;
using Fennedor.Common.Parser;
using System.Linq;

namespace Fennedor.Common.Context
{
    /// <summary>
    /// FennedorMap which provides keys in the order as
    /// maps are inserted into the FennedorMap
    /// </summary>
    public class FennedorLinkedMap : FennedorMap
    {
        /// <summary>
        /// Keeps keys in insertion order next to the base dictionary. It is updated by
        /// Add(string, object), SetValue, Remove and Clear; writes through Map leave the two out of
        /// step.
        /// </summary>
        protected ArrayList linkedKeys;

        public FennedorLinkedMap() : base()
        {
            linkedKeys = ArrayList.Synchronized(new ArrayList());
        }  

        public void Add(String key, Object value)
        {
            // The check and the append are not atomic; two threads adding the same new key can
            // both append it.
            if (!HasKey(key))
            {
                linkedKeys.Add(key);
            }
            base.SetValue(key, value);
        }

        public override void SetValue(String key, Object value)
        {
            // A null key goes to the base, which logs the failed write, and is never listed.
            if (key == null)
            {
                base.SetValue(key, value);
                return;
            }
            Add(key, value);
        }

        public override void Remove(String key)
        {
            base.Remove(key);
            linkedKeys.Remove(key);
        }

        /// <summary>
        /// Index operator which return the keys by index
        /// </summary>
        public Object this[int pos]
        {
            // Returns the key at that position, not the value; an index out of range throws
            // ArgumentOutOfRangeException.
            get { return linkedKeys[pos]; }
        }

        public object[] GetLinkedKeys()
        {
            return linkedKeys.ToArray();
        }

        public override void Clear()
        {
            base.Clear();
            linkedKeys.Clear();
        }

        /// <summary>
        /// Representing the FennedorLinkedMap as String
        /// content is something like: [key=value,key=value,..]
        /// </summary>
        public override string ToString()
        {
            string result = "";
            int len = 0;
            foreach (object key in linkedKeys)
            {
                if (len > 0)
                {
                    result += ",";
                }
                // A null key reaches key.ToString() here first and throws, so the null check later
                // on this key has no effect.
                object val = GetValue(key.ToString());
                result += ((key == null) ? null : key.ToString()) + "=" + ((val == null) ? null : val.ToString());
                len++;
            }
            return result;
        }

        /// <summary>
        /// Representing the FennedorLinkedMap as multiple lines of key=value
        /// in insertion order, nested maps are indented
        /// </summary>
        public override string ToStringLines(int indent = 0)
        {
            // Handles nested maps and List<string> only; other list types print through ToString.
            string pre1 = "";
            for (int i = 0; i < indent; i++)
            {
                pre1 += " ";
            }
            string result = "";
            foreach (object key in linkedKeys)
            {
                result += pre1;
                object val = GetValue(key.ToString());
                if (val is FennedorMap)
                {
                    FennedorMap _val = (FennedorMap)val;
                    string s1 = ((key == null) ? null : key.ToString()) + "\n" + _val.ToStringLines(indent + 2);
                    result += s1;
                    result += "\n";
                }
                else if (val is List<string>)
                {
                    List<string> valList = (List<string>)val;
                    result += ((key == null) ? null : key.ToString()) + "=";
                    foreach (var item in valList)
                    {
                        result += item;
                        result += ";";
                    }
                    result += "\n";
                }
                else
                {
                    result += ((key == null) ? null : key.ToString()) + "=" + ((val == null) ? null : val.ToString());
                    result += "\n";
                }
            }
            return result;
        }

    }
}
