/*
 * Client contract with only Connect and Disconnect, neither returning a value.
 */
namespace Fennedor.Client
{
	public interface IClient
	{
		void Connect();
		void Disconnect();

	}
}
