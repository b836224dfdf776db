/*
 * Callback signature for an engage result, passing the response text, status code and error
 * string.
 */
namespace DeltaDNA
{
	public delegate void EngageResponse(string response, int statusCode, string error);
}
