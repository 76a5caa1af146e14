/*
 * Holds native pointers and a count; the constructor nulls g_hEvent only.
 */
namespace DSGraphLibs
{
	internal class ASFIndexer
	{
		unsafe void* g_hEvent;
		unsafe void* hEvent;
	    unsafe int* phr;
	    int m_refCount;

		public unsafe ASFIndexer()
		{
		    g_hEvent = null;
		}
	}
}
