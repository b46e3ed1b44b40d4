/*
 * Supplies the "ABD:" preamble that BlobDecoder maps to a BinaryDecoder.
 */
namespace Fennedor.Common.Util
{
	public class BinaryDataArray : IFennedorData
	{	
		public string GetPreamble() {
			return "ABD:";
		}
	}
}
