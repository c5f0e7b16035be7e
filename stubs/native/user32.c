/* Stands in for the user32 calls behind part 001's APIClassUser32 (RegisterWindowMessage, SetWindowPos); plain stand-in for the Windows window manager. */
#include <stdint.h>
#include <string.h>
#include <strings.h>

#define MAX_MESSAGES 256
static char names[MAX_MESSAGES][256];
static int count;

/* one id per name (case-insensitive) from 0xC000 up, as Windows does; 0 when the table is full */
int32_t RegisterWindowMessageA(const char *name)
{
    int i;
    for (i = 0; i < count; i++)
        if (strcasecmp(names[i], name) == 0)
            return 0xC000 + i;
    if (count == MAX_MESSAGES)
        return 0;
    strncpy(names[count], name, sizeof names[0] - 1);
    return 0xC000 + count++;
}

/* UTF-16 name, kept as UTF-8 */
int32_t RegisterWindowMessageW(const uint16_t *name)
{
    char utf8[256];
    int n = 0;
    for (; *name && n < 252; name++)
    {
        if (*name < 0x80)
            utf8[n++] = (char)*name;
        else if (*name < 0x800)
        {
            utf8[n++] = (char)(0xC0 | *name >> 6);
            utf8[n++] = (char)(0x80 | (*name & 0x3F));
        }
        else
        {
            utf8[n++] = (char)(0xE0 | *name >> 12);
            utf8[n++] = (char)(0x80 | (*name >> 6 & 0x3F));
            utf8[n++] = (char)(0x80 | (*name & 0x3F));
        }
    }
    utf8[n] = 0;
    return RegisterWindowMessageA(utf8);
}

/* windows are placed by Mono's WinForms here, so this only reports success */
int32_t SetWindowPos(void *hWnd, void *hWndInsertAfter, int32_t x, int32_t y, int32_t cx, int32_t cy, int32_t flags)
{
    (void)hWnd; (void)hWndInsertAfter; (void)x; (void)y; (void)cx; (void)cy; (void)flags;
    return 1;
}
