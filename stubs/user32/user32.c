/* Stand-in for the parts of Windows' user32 (and kernel32's GetModuleHandle) that the plug-in
 * calls; Mono on Linux has none of them. It is not Windows: it keeps the low-level hook
 * procedures that SetWindowsHookEx installs and calls them when the host stand-in delivers a key
 * or a click (StubPressKey, StubClickLeft), and it keeps the active keyboard layout that
 * LoadKeyboardLayout activates. Built by src/BELTENIA.csproj with gcc into libuser32.so. */
#include <stdlib.h>

#define WH_KEYBOARD_LL 13
#define WH_MOUSE_LL 14
#define WM_KEYDOWN 0x100
#define WM_LBUTTONDOWN 0x201
#define KLF_ACTIVATE 1
#define MAX_HOOKS 16

typedef int (*HookProc)(int nCode, int wParam, void *lParam);
typedef struct { int vkCode, scanCode, flags, time, dwExtraInfo; } KeyboardHookStruct;
typedef struct { int x, y, hwnd, wHitTestCode, dwExtraInfo; } MouseHookStruct;

static HookProc procs[MAX_HOOKS];
static int kinds[MAX_HOOKS];
static long activeLayout = 0x04090409;

int SetWindowsHookEx(int idHook, HookProc lpfn, void *hInstance, int threadId)
{
    for (int i = 0; i < MAX_HOOKS; i++)
        if (procs[i] == NULL) { procs[i] = lpfn; kinds[i] = idHook; return i + 1; }
    return 0;
}

int UnhookWindowsHookEx(int idHook)
{
    if (idHook < 1 || idHook > MAX_HOOKS || procs[idHook - 1] == NULL) return 0;
    procs[idHook - 1] = NULL;
    return 1;
}

/* Each installed hook is called by the delivery loop below, so there is no chain to pass on. */
int CallNextHookEx(int idHook, int nCode, int wParam, void *lParam) { return 0; }

int GetDoubleClickTime(void) { return 500; }

void *GetModuleHandle(const char *lpModuleName) { return (void *)1; }

/* An input locale identifier: the language id in both halves, e.g. "00000804" gives 0x08040804. */
void *LoadKeyboardLayout(const char *pwszKLID, unsigned int flags)
{
    long lang = strtol(pwszKLID, NULL, 16) & 0xFFFF;
    long layout = (lang << 16) | lang;
    if (flags & KLF_ACTIVATE) activeLayout = layout;
    return (void *)layout;
}

void *GetKeyboardLayout(int threadId) { return (void *)activeLayout; }

static void deliver(int kind, int message, void *data)
{
    for (int i = 0; i < MAX_HOOKS; i++)
        if (procs[i] != NULL && kinds[i] == kind) procs[i](0, message, data);
}

void StubPressKey(int vkCode)
{
    KeyboardHookStruct key = { vkCode, 0, 0, 0, 0 };
    deliver(WH_KEYBOARD_LL, WM_KEYDOWN, &key);
}

void StubClickLeft(int x, int y)
{
    MouseHookStruct click = { x, y, 0, 0, 0 };
    deliver(WH_MOUSE_LL, WM_LBUTTONDOWN, &click);
}

int StubHookCount(int idHook)
{
    int count = 0;
    for (int i = 0; i < MAX_HOOKS; i++)
        if (procs[i] != NULL && kinds[i] == idHook) count++;
    return count;
}
