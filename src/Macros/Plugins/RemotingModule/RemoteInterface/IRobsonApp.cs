/*
 * Contract a remote client uses to run commands and read or write named parameters.
 */
namespace RemoteInterface
{
	public interface IRobsonApp
	{
		int Execute(string command);
		int Get(string ParameterName, out string Value);
		int Set(string ParameterName, string Value);
		string MostRecentCommand { get; set; }
		int MostRecentStatus { get; set; }
	}
}
