using System.Reflection;
using Fennedor.Common.Context;

namespace Selmelor.Contents
{
    public interface IContents
    {
        /// <summary>
        /// Applies content from assembly; fennedorMap supplies values, defineMap supplies definitions.
        /// </summary>
        void Assign(Assembly assembly, FennedorMap fennedorMap, FennedorMap defineMap);
    }
}
