/*
 * Renders binary output to either a BinaryWriter or a raw Stream.
 */
using System.IO;

using Fennedor.Common.Context;

namespace Fennedor.Common.Renderer
{
	public interface IBinaryRenderer
	{
		void Render(BinaryWriter writer);

		void Render(Stream stream);
	}
}
