/* Stands in for SHELL32's SHAppBarMessage (Windows shell application bars); plain stand-in: no shell here, so every message succeeds and the rect is left as asked. */
#include <stdint.h>

typedef struct { int32_t left, top, right, bottom; } RECT;
/* layout of ApplicationBar.APPBARDATA in part 001 */
typedef struct { int32_t cbSize; void *hWnd; int32_t uCallbackMessage; int32_t uEdge; RECT rc; int32_t lParam; } APPBARDATA;

enum { ABM_NEW, ABM_REMOVE, ABM_QUERYPOS, ABM_SETPOS, ABM_GETSTATE };

uint32_t SHAppBarMessage(int32_t dwMessage, APPBARDATA *pData)
{
    (void)pData;
    /* ABM_QUERYPOS / ABM_SETPOS: the whole screen is free, so the proposed rect stands */
    return dwMessage == ABM_GETSTATE ? 0 : 1;
}
