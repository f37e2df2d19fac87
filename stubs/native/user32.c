/* Stand-in for user32.dll on Linux: one process-wide active window handle (the game's window at start), a cursor position and the left mouse button. */
#include <stdint.h>

#define GAME_WINDOW ((intptr_t)0x10010)
#define MOUSEEVENTF_MOVE 0x0001
#define MOUSEEVENTF_LEFTDOWN 0x0002
#define MOUSEEVENTF_LEFTUP 0x0004
#define VK_LBUTTON 0x01

typedef struct { int x, y; } POINT;

static intptr_t active_window = GAME_WINDOW;
static POINT cursor;
static int left_down, left_pressed;

intptr_t GetActiveWindow(void) { return active_window; }

int SetForegroundWindow(intptr_t hWnd)
{
    if (!hWnd) return 0;
    active_window = hWnd;
    return 1;
}

intptr_t SetActiveWindow(intptr_t hWnd)
{
    intptr_t previous = active_window;
    active_window = hWnd;
    return previous;
}

/* There is no window manager behind it: placing a window succeeds for any real handle. */
int SetWindowPos(intptr_t hWnd, intptr_t hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags)
{
    (void)hWndInsertAfter; (void)X; (void)Y; (void)cx; (void)cy; (void)uFlags;
    return hWnd != 0;
}

int GetCursorPos(POINT *lpPoint)
{
    if (!lpPoint) return 0;
    *lpPoint = cursor;
    return 1;
}

int SetCursorPos(int x, int y)
{
    cursor.x = x;
    cursor.y = y;
    return 1;
}

/* Relative moves move the cursor; the left button goes down (counted as pressed) and up. */
void mouse_event(int dwFlags, int dx, int dy, int dwData, int dwExtraInfo)
{
    (void)dwData; (void)dwExtraInfo;
    if (dwFlags & MOUSEEVENTF_MOVE) { cursor.x += dx; cursor.y += dy; }
    if (dwFlags & MOUSEEVENTF_LEFTDOWN) left_down = left_pressed = 1;
    if (dwFlags & MOUSEEVENTF_LEFTUP) left_down = 0;
}

/* The left button: 0x8000 while held, 1 if pressed since the previous call. */
short GetAsyncKeyState(int vKey)
{
    if (vKey != VK_LBUTTON) return 0;
    short state = (short)((left_down ? 0x8000 : 0) | left_pressed);
    left_pressed = 0;
    return state;
}
