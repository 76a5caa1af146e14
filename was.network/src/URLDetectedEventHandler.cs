 
/*
 * Delegate for handlers that receive a detected URL through URLDetectedEventArgs.
 */
namespace was.network
{
	public delegate void URLDetectedEventHandler(object sender, URLDetectedEventArgs urldea);
}
