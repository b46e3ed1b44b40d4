/*
 * Keeps prototype objects under string keys; Create hands out a Clone of the registered prototype,
 * or null when the key was never added, and GetFactoryKeys lists the registered keys.
 */
using Fennedor.Common.Context;
using Fennedor.Common.Logger;

namespace Fennedor.Common.Context
{
    public class FennedorFactory
    {
        protected FennedorMap factoryMap;

        public FennedorFactory() 
        {
            factoryMap = new FennedorMap();
        }

        public void Add(string key, Factoryable obj)
        {
            factoryMap.SetValue(key, obj);
        }

        public virtual Factoryable Create(string key)
        {
            if (!factoryMap.HasKey(key))
            {
                return null;
            }
            return ((Factoryable)factoryMap.GetValue(key)).Clone();
        }

        public string[] GetFactoryKeys()
        {
            return factoryMap.GetKeyArray();
        }
    }

}
