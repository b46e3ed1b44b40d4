/*
 * Provides a string preamble for the implementing data type.
 */
using System;
namespace Fennedor.Common.Util
{
	public interface IFennedorData
	{
		String GetPreamble();
	}
}
