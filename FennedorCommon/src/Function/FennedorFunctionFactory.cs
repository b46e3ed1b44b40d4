/*
 * Keeps IFunction prototypes in the inherited factoryMap under string keys: AddFunction registers
 * one, HasFunction checks a key, and CreateFunction hands back the result of Clone on the
 * registered object.
 */
using Fennedor.Common.Context;

namespace Fennedor.Common.Function
{
    public class FennedorFunctionFactory : FennedorFactory
    {
        public FennedorFunctionFactory()
        {
        
        }

        public virtual void AddFunction(string key, IFunction function)
        {
            factoryMap.SetValue(key, function);
        }

        public virtual IFunction CreateFunction(string key)
        {
            // An unregistered key gives null rather than an exception, so callers should check
            // HasFunction or the result.
            if (factoryMap.HasKey(key) == false)
            {
                return null;
            }

            return ((IFunction)factoryMap.GetValue(key)).Clone();
        }

        public virtual bool HasFunction(string key)
        {
            if (factoryMap.HasKey(key) == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
