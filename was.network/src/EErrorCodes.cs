/*
 * Result codes reported through URLDetectionErrorEventArgs, with OK equal to zero.
 */
namespace was.network
{
	public enum EErrorCodes
	{
		OK = 0,
		INVALID_URL,
		NO_FLASHPLAYER_ON_PAGE,
		TIMEOUT_SEEKING_FLV_URL,
		NO_NETWORK_FOUND,
		OTHER
	};
}
