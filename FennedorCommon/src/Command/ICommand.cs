/*
 * Cloneable command run on a request and response, exposing Allowed, IsAbsolute and
 * IsSessionSupported.
 */
using Fennedor.Common.Context;

namespace Fennedor.Common.Command {
	public interface ICommand : Factoryable
    {
		void Execute(object request, object response);

        new ICommand Clone();

		bool Allowed { get; set; }

        bool IsAbsolute();

        bool IsSessionSupported();
    }
}
