/*
 * Base context that exposes FennedorMap's operations over one map, adds a Name setting and
 * provides empty PreInit and PostInit hooks. The indexer only reads; writes go through SetValue.
 * FennedorHttpServerContext keeps HomeUrl, DocumentRoot, ListPorts and DirectoryIndex in this same
 * map. So SetValue under those keys changes its properties, bypassing their setters' processing,
 * and Clear erases them as well.
 */
using System.Security.Cryptography;
using Fennedor.Common.Logger;
using Fennedor.Common.Context;
using System.Collections.Generic;

namespace Fennedor.Common.Server
{
    /// <summary>
    /// Key/value settings store; every accessor goes through one FennedorMap. Subclasses keep their
    /// own settings in it under fixed keys, so those key names must not be reused.
    /// </summary>
    public class FennedorServerContext
    {
        /// <summary>
        /// Created once in the constructor and never replaced.
        /// </summary>
        protected FennedorMap fennedorMap;

        public FennedorServerContext()
        {
            fennedorMap = new FennedorMap();
        }


        public virtual string Name
        {
            set
            {
                fennedorMap.SetValue("Name", value);
            }

            get
            {
                // Cast to string, so a non-string value stored under "Name" throws
                // InvalidCastException here.
                return (string)fennedorMap["Name"];
            }
        }


        public virtual void PreInit()
        {

        }

        public virtual void PostInit()
        {

        }

        /* Interface FennedorMap */

        public virtual object this[string key]
        {
            get
            {
                // Same lookup as GetValue.
                return fennedorMap.GetValue(key);
            }
        }

        public virtual bool HasKey(string key)
        {
            return fennedorMap.HasKey(key);
        }
        public virtual object GetValue(string key)
        {
            return fennedorMap.GetValue(key);
        }

        public virtual void SetValue(string key, object value)
        {
            fennedorMap.SetValue(key, value);
        }

        public virtual string[] GetKeyArray()
        {
            return fennedorMap.GetKeyArray();
        }

        public virtual List<string> GetKeyList()
        {
            return fennedorMap.GetKeyList();
        }

        public virtual void Clear()
        {
            // Removes every setting, including those that subclasses keep under their own keys.
            fennedorMap.Clear();
        }

        public virtual bool IsEmpty()
        {
            return fennedorMap.IsEmpty();
        }

        public override string ToString()
        {
            return fennedorMap.ToString();
        }

        public virtual string ToStringLines(int indent = 0)
        {
            // The indent is passed through to the map, 0 by default.
            return fennedorMap.ToStringLines(indent);
        }
    }
}
