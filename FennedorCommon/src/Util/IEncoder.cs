/*
 * Produces an encoded byte array from the implementing object.
 */
using System;
namespace Fennedor.Common.Util
{
	public interface IEncoder
	{
		Byte [] Encode();
	}
}
