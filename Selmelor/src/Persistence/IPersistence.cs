using Fennedor.Common.Context;

namespace Selmelor.Persistence
{
    /// <summary>
    /// Settings are string key-value pairs; bulk calls carry them as FennedorMap.
    /// </summary>
    public interface IPersistence
    {
        void SetValue(string key, string value);
        void SetValues(FennedorMap fennedorMap);

        string GetValue(string key);
        FennedorMap GetValues();
    }
}
