namespace was.network
{
	/// <summary>
	/// URLDetection only constructs it; it holds nothing yet.
	/// </summary>
	public class DataCache
	{
	}
}
