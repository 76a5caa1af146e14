/* Stand-in for WinINet's URL cache (part of the Windows host), with the entries that
   DeleteCache.ClearCache calls. It holds an empty cache: every search finds no entry and sets
   the last error to ERROR_NO_MORE_ITEMS (Mono reads errno as the last Win32 error). */
#include <errno.h>
#include <stddef.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_NO_MORE_ITEMS 259

void *FindFirstUrlCacheEntryA(const char *pattern, void *entry, int *size)
{
    errno = ERROR_NO_MORE_ITEMS;
    return NULL;
}

int FindNextUrlCacheEntryA(void *find, void *entry, int *size)
{
    errno = ERROR_NO_MORE_ITEMS;
    return 0;
}

int DeleteUrlCacheEntryA(const char *url)
{
    errno = ERROR_FILE_NOT_FOUND;
    return 0;
}

int FindCloseUrlCache(void *find)
{
    return 1;
}
