/*
 * Stand-in for the one function of Windows' kernel32.dll that funsub calls: GetOEMCP, the OEM
 * code page of the process's locale, read from LC_ALL, LC_CTYPE or LANG (the first one set).
 * Under Mono a DllImport of kernel32 is looked up inside the process, so `bash site.sh start`
 * builds this into run/libkernel32.so and preloads it into the site's process (LD_PRELOAD).
 */
#include <stdlib.h>
#include <string.h>

int GetOEMCP(void)
{
    const char *names[] = { "LC_ALL", "LC_CTYPE", "LANG" };
    const char *locale = "";
    for (int i = 0; i < 3; i++)
    {
        const char *value = getenv(names[i]);
        if (value != NULL && value[0] != '\0')
        {
            locale = value;
            break;
        }
    }
    if (strncmp(locale, "zh_TW", 5) == 0 || strncmp(locale, "zh_HK", 5) == 0)
    {
        return 950;
    }
    if (strncmp(locale, "zh", 2) == 0)
    {
        return 936;
    }
    if (strncmp(locale, "ja", 2) == 0)
    {
        return 932;
    }
    if (strncmp(locale, "ko", 2) == 0)
    {
        return 949;
    }
    return 437;
}
