/*
 * Delegate for events that report a buffer size as a plain integer.
 */
namespace was.network
{
	public delegate void URLBufferSizeIndicationEventHandler(object sender, int size);
}
