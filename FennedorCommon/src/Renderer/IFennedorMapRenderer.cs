using System.IO;

using Fennedor.Common.Context;

namespace Fennedor.Common.Renderer
{
	/// <summary>
	/// Renders an FennedorMap, or the given keys, as text.
	/// </summary>
	public interface IFennedorMapRenderer : ITextRenderer
	{
		void Render(FennedorMap fennedorMap, TextWriter writer);

		void Render(string[] keys, TextWriter writer);

		string[] Keys { get; set; }
    }
}
