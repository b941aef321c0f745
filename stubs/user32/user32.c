// Stand-in for Windows' user32.dll: no top-level windows, one US keyboard layout, and the desktop's keyboard, mouse-button and cursor state.
#include <stdint.h>
#include <string.h>
#include <ctype.h>

#define US_HKL ((void *)(intptr_t)0x04090409)

enum
{
    VK_LBUTTON = 0x01, VK_RBUTTON = 0x02, VK_MBUTTON = 0x04, VK_BACK = 0x08, VK_TAB = 0x09, VK_CLEAR = 0x0C,
    VK_RETURN = 0x0D, VK_SHIFT = 0x10, VK_CONTROL = 0x11, VK_MENU = 0x12, VK_PAUSE = 0x13, VK_CAPITAL = 0x14,
    VK_ESCAPE = 0x1B, VK_SPACE = 0x20, VK_PRIOR = 0x21, VK_NEXT = 0x22, VK_END = 0x23, VK_HOME = 0x24,
    VK_LEFT = 0x25, VK_UP = 0x26, VK_RIGHT = 0x27, VK_DOWN = 0x28, VK_SNAPSHOT = 0x2C, VK_INSERT = 0x2D,
    VK_DELETE = 0x2E, VK_LWIN = 0x5B, VK_RWIN = 0x5C, VK_APPS = 0x5D, VK_SLEEP = 0x5F, VK_NUMPAD0 = 0x60,
    VK_MULTIPLY = 0x6A, VK_ADD = 0x6B, VK_SUBTRACT = 0x6D, VK_DECIMAL = 0x6E, VK_DIVIDE = 0x6F, VK_F1 = 0x70,
    VK_NUMLOCK = 0x90, VK_SCROLL = 0x91, VK_LSHIFT = 0xA0, VK_RSHIFT = 0xA1, VK_LCONTROL = 0xA2,
    VK_RCONTROL = 0xA3, VK_LMENU = 0xA4, VK_RMENU = 0xA5, VK_BROWSER_BACK = 0xA6, VK_VOLUME_MUTE = 0xAD,
    VK_VOLUME_DOWN = 0xAE, VK_VOLUME_UP = 0xAF, VK_MEDIA_NEXT_TRACK = 0xB0, VK_MEDIA_PREV_TRACK = 0xB1,
    VK_MEDIA_STOP = 0xB2, VK_MEDIA_PLAY_PAUSE = 0xB3, VK_OEM_1 = 0xBA, VK_OEM_PLUS = 0xBB, VK_OEM_COMMA = 0xBC,
    VK_OEM_MINUS = 0xBD, VK_OEM_PERIOD = 0xBE, VK_OEM_2 = 0xBF, VK_OEM_3 = 0xC0, VK_OEM_4 = 0xDB,
    VK_OEM_5 = 0xDC, VK_OEM_6 = 0xDD, VK_OEM_7 = 0xDE, VK_OEM_102 = 0xE2
};

// One physical key of the US layout: virtual key, scan code (0xE0xx when extended), the characters
// without and with Shift (0 for none), and the name GetKeyNameText gives.
typedef struct
{
    uint16_t vk;
    uint16_t scan;
    char normal;
    char shifted;
    const char *name;
} KeyDef;

static const KeyDef Keys[] =
{
    { VK_ESCAPE, 0x01, 0x1B, 0x1B, "Esc" },
    { '1', 0x02, '1', '!', "1" }, { '2', 0x03, '2', '@', "2" }, { '3', 0x04, '3', '#', "3" },
    { '4', 0x05, '4', '$', "4" }, { '5', 0x06, '5', '%', "5" }, { '6', 0x07, '6', '^', "6" },
    { '7', 0x08, '7', '&', "7" }, { '8', 0x09, '8', '*', "8" }, { '9', 0x0A, '9', '(', "9" },
    { '0', 0x0B, '0', ')', "0" }, { VK_OEM_MINUS, 0x0C, '-', '_', "-" }, { VK_OEM_PLUS, 0x0D, '=', '+', "=" },
    { VK_BACK, 0x0E, 0x08, 0x08, "Backspace" }, { VK_TAB, 0x0F, '\t', '\t', "Tab" },
    { 'Q', 0x10, 'q', 'Q', "Q" }, { 'W', 0x11, 'w', 'W', "W" }, { 'E', 0x12, 'e', 'E', "E" },
    { 'R', 0x13, 'r', 'R', "R" }, { 'T', 0x14, 't', 'T', "T" }, { 'Y', 0x15, 'y', 'Y', "Y" },
    { 'U', 0x16, 'u', 'U', "U" }, { 'I', 0x17, 'i', 'I', "I" }, { 'O', 0x18, 'o', 'O', "O" },
    { 'P', 0x19, 'p', 'P', "P" }, { VK_OEM_4, 0x1A, '[', '{', "[" }, { VK_OEM_6, 0x1B, ']', '}', "]" },
    { VK_RETURN, 0x1C, '\r', '\r', "Enter" }, { VK_LCONTROL, 0x1D, 0, 0, "Ctrl" },
    { 'A', 0x1E, 'a', 'A', "A" }, { 'S', 0x1F, 's', 'S', "S" }, { 'D', 0x20, 'd', 'D', "D" },
    { 'F', 0x21, 'f', 'F', "F" }, { 'G', 0x22, 'g', 'G', "G" }, { 'H', 0x23, 'h', 'H', "H" },
    { 'J', 0x24, 'j', 'J', "J" }, { 'K', 0x25, 'k', 'K', "K" }, { 'L', 0x26, 'l', 'L', "L" },
    { VK_OEM_1, 0x27, ';', ':', ";" }, { VK_OEM_7, 0x28, '\'', '"', "'" }, { VK_OEM_3, 0x29, '`', '~', "`" },
    { VK_LSHIFT, 0x2A, 0, 0, "Shift" }, { VK_OEM_5, 0x2B, '\\', '|', "\\" },
    { 'Z', 0x2C, 'z', 'Z', "Z" }, { 'X', 0x2D, 'x', 'X', "X" }, { 'C', 0x2E, 'c', 'C', "C" },
    { 'V', 0x2F, 'v', 'V', "V" }, { 'B', 0x30, 'b', 'B', "B" }, { 'N', 0x31, 'n', 'N', "N" },
    { 'M', 0x32, 'm', 'M', "M" }, { VK_OEM_COMMA, 0x33, ',', '<', "," }, { VK_OEM_PERIOD, 0x34, '.', '>', "." },
    { VK_OEM_2, 0x35, '/', '?', "/" }, { VK_RSHIFT, 0x36, 0, 0, "Right Shift" },
    { VK_MULTIPLY, 0x37, '*', '*', "Num *" }, { VK_LMENU, 0x38, 0, 0, "Alt" }, { VK_SPACE, 0x39, ' ', ' ', "Space" },
    { VK_CAPITAL, 0x3A, 0, 0, "Caps Lock" },
    { VK_F1, 0x3B, 0, 0, "F1" }, { VK_F1 + 1, 0x3C, 0, 0, "F2" }, { VK_F1 + 2, 0x3D, 0, 0, "F3" },
    { VK_F1 + 3, 0x3E, 0, 0, "F4" }, { VK_F1 + 4, 0x3F, 0, 0, "F5" }, { VK_F1 + 5, 0x40, 0, 0, "F6" },
    { VK_F1 + 6, 0x41, 0, 0, "F7" }, { VK_F1 + 7, 0x42, 0, 0, "F8" }, { VK_F1 + 8, 0x43, 0, 0, "F9" },
    { VK_F1 + 9, 0x44, 0, 0, "F10" }, { VK_PAUSE, 0x45, 0, 0, "Pause" }, { VK_SCROLL, 0x46, 0, 0, "Scroll Lock" },
    { VK_NUMPAD0 + 7, 0x47, '7', '7', "Num 7" }, { VK_NUMPAD0 + 8, 0x48, '8', '8', "Num 8" },
    { VK_NUMPAD0 + 9, 0x49, '9', '9', "Num 9" }, { VK_SUBTRACT, 0x4A, '-', '-', "Num -" },
    { VK_NUMPAD0 + 4, 0x4B, '4', '4', "Num 4" }, { VK_CLEAR, 0x4C, 0, 0, "Num 5" },
    { VK_NUMPAD0 + 5, 0x4C, '5', '5', "Num 5" }, { VK_NUMPAD0 + 6, 0x4D, '6', '6', "Num 6" },
    { VK_ADD, 0x4E, '+', '+', "Num +" }, { VK_NUMPAD0 + 1, 0x4F, '1', '1', "Num 1" },
    { VK_NUMPAD0 + 2, 0x50, '2', '2', "Num 2" }, { VK_NUMPAD0 + 3, 0x51, '3', '3', "Num 3" },
    { VK_NUMPAD0, 0x52, '0', '0', "Num 0" }, { VK_DECIMAL, 0x53, '.', '.', "Num Del" },
    { VK_SNAPSHOT, 0x54, 0, 0, "Sys Req" }, { VK_OEM_102, 0x56, '\\', '|', "\\" },
    { VK_F1 + 10, 0x57, 0, 0, "F11" }, { VK_F1 + 11, 0x58, 0, 0, "F12" },
    { VK_F1 + 12, 0x64, 0, 0, "F13" }, { VK_F1 + 13, 0x65, 0, 0, "F14" }, { VK_F1 + 14, 0x66, 0, 0, "F15" },
    { VK_F1 + 15, 0x67, 0, 0, "F16" }, { VK_F1 + 16, 0x68, 0, 0, "F17" }, { VK_F1 + 17, 0x69, 0, 0, "F18" },
    { VK_F1 + 18, 0x6A, 0, 0, "F19" }, { VK_F1 + 19, 0x6B, 0, 0, "F20" }, { VK_F1 + 20, 0x6C, 0, 0, "F21" },
    { VK_F1 + 21, 0x6D, 0, 0, "F22" }, { VK_F1 + 22, 0x6E, 0, 0, "F23" }, { VK_F1 + 23, 0x76, 0, 0, "F24" },
    { VK_MEDIA_PREV_TRACK, 0xE010, 0, 0, 0 }, { VK_MEDIA_NEXT_TRACK, 0xE019, 0, 0, 0 },
    { VK_RETURN, 0xE01C, '\r', '\r', "Num Enter" }, { VK_RCONTROL, 0xE01D, 0, 0, "Right Ctrl" },
    { VK_VOLUME_MUTE, 0xE020, 0, 0, 0 }, { VK_MEDIA_PLAY_PAUSE, 0xE022, 0, 0, 0 },
    { VK_MEDIA_STOP, 0xE024, 0, 0, 0 }, { VK_VOLUME_DOWN, 0xE02E, 0, 0, 0 }, { VK_VOLUME_UP, 0xE030, 0, 0, 0 },
    { VK_DIVIDE, 0xE035, '/', '/', "Num /" }, { VK_SNAPSHOT, 0xE037, 0, 0, "Prnt Scrn" },
    { VK_RMENU, 0xE038, 0, 0, "Right Alt" }, { VK_NUMLOCK, 0xE045, 0, 0, "Num Lock" },
    { VK_HOME, 0xE047, 0, 0, "Home" }, { VK_UP, 0xE048, 0, 0, "Up" }, { VK_PRIOR, 0xE049, 0, 0, "Page Up" },
    { VK_LEFT, 0xE04B, 0, 0, "Left" }, { VK_RIGHT, 0xE04D, 0, 0, "Right" }, { VK_END, 0xE04F, 0, 0, "End" },
    { VK_DOWN, 0xE050, 0, 0, "Down" }, { VK_NEXT, 0xE051, 0, 0, "Page Down" },
    { VK_INSERT, 0xE052, 0, 0, "Insert" }, { VK_DELETE, 0xE053, 0, 0, "Delete" },
    { VK_LWIN, 0xE05B, 0, 0, "Left Windows" }, { VK_RWIN, 0xE05C, 0, 0, "Right Windows" },
    { VK_APPS, 0xE05D, 0, 0, "Application" }, { VK_SLEEP, 0xE05F, 0, 0, 0 },
    { VK_BROWSER_BACK, 0xE06A, 0, 0, 0 },
};

#define KEY_COUNT (sizeof(Keys) / sizeof(Keys[0]))

// Key states as GetKeyState reports them: 0x80 down, 0x01 toggled.
static uint8_t KeyStates[256];
static int32_t CursorX;
static int32_t CursorY;

static uint16_t LeftOf(uint16_t vk)
{
    switch (vk)
    {
        case VK_SHIFT: return VK_LSHIFT;
        case VK_CONTROL: return VK_LCONTROL;
        case VK_MENU: return VK_LMENU;
        default: return vk;
    }
}

static uint16_t GenericOf(uint16_t vk)
{
    switch (vk)
    {
        case VK_LSHIFT: case VK_RSHIFT: return VK_SHIFT;
        case VK_LCONTROL: case VK_RCONTROL: return VK_CONTROL;
        case VK_LMENU: case VK_RMENU: return VK_MENU;
        default: return vk;
    }
}

static const KeyDef *FindByVk(uint32_t vk)
{
    vk = LeftOf((uint16_t)vk);
    for (size_t i = 0; i < KEY_COUNT; i++)
    {
        if (Keys[i].vk == vk)
        {
            return &Keys[i];
        }
    }
    return 0;
}

static const KeyDef *FindByScan(uint32_t scan)
{
    for (size_t i = 0; i < KEY_COUNT; i++)
    {
        if (Keys[i].scan == scan)
        {
            return &Keys[i];
        }
    }
    return 0;
}

// As on Windows, a scan code of the number-pad cluster maps to the navigation key it shares.
static uint32_t ScanToVk(uint32_t scan, int distinguishSides)
{
    if ((scan & 0xFF00) == 0 && scan >= 0x47 && scan <= 0x53 && scan != 0x4A && scan != 0x4C && scan != 0x4E)
    {
        scan |= 0xE000;
    }
    const KeyDef *key = FindByScan(scan);
    if (key == 0)
    {
        return 0;
    }
    return distinguishSides ? key->vk : GenericOf(key->vk);
}

static uint32_t MapKey(uint32_t code, uint32_t mapType)
{
    const KeyDef *key;
    switch (mapType)
    {
        case 0: // MAPVK_VK_TO_VSC
            key = FindByVk(code);
            return key ? (key->scan & 0xFF) : 0;
        case 1: // MAPVK_VSC_TO_VK
            return ScanToVk(code & 0xFF, 0);
        case 2: // MAPVK_VK_TO_CHAR
            key = FindByVk(code);
            return key ? (uint32_t)toupper((unsigned char)key->normal) : 0;
        case 3: // MAPVK_VSC_TO_VK_EX
            return ScanToVk(code, 1);
        case 4: // MAPVK_VK_TO_VSC_EX
            key = FindByVk(code);
            return key ? key->scan : 0;
        default:
            return 0;
    }
}

uint32_t MapVirtualKeyW(uint32_t code, uint32_t mapType)
{
    return MapKey(code, mapType);
}

uint32_t MapVirtualKeyExW(uint32_t code, uint32_t mapType, void *hkl)
{
    return MapKey(code, mapType);
}

static int IsDown(const uint8_t *state, int vk)
{
    return (state[vk] & 0x80) != 0;
}

int32_t ToUnicodeEx(uint32_t vk, uint32_t scan, const uint8_t *state, uint16_t *buffer, int32_t size, uint32_t flags, void *hkl)
{
    const KeyDef *key = FindByVk(vk);
    if (key == 0 || key->normal == 0 || size <= 0)
    {
        return 0;
    }
    int shift = IsDown(state, VK_SHIFT) || IsDown(state, VK_LSHIFT) || IsDown(state, VK_RSHIFT);
    int ctrl = IsDown(state, VK_CONTROL) || IsDown(state, VK_LCONTROL) || IsDown(state, VK_RCONTROL);
    int alt = IsDown(state, VK_MENU) || IsDown(state, VK_LMENU) || IsDown(state, VK_RMENU);
    int isLetter = vk >= 'A' && vk <= 'Z';
    uint16_t c;
    if (ctrl && alt)
    {
        // The US layout has no AltGr characters.
        return 0;
    }
    if (ctrl)
    {
        if (!isLetter)
        {
            return 0;
        }
        c = (uint16_t)(vk - 'A' + 1);
    }
    else
    {
        if (isLetter && (state[VK_CAPITAL] & 0x01))
        {
            shift = !shift;
        }
        c = (uint16_t)(unsigned char)(shift ? key->shifted : key->normal);
    }
    buffer[0] = c;
    if (size > 1)
    {
        buffer[1] = 0;
    }
    return 1;
}

int32_t GetKeyNameTextW(uint32_t lParam, uint16_t *buffer, int32_t size)
{
    uint32_t scan = (lParam >> 16) & 0xFF;
    if (lParam & (1u << 24))
    {
        scan |= 0xE000;
    }
    const KeyDef *key = FindByScan(scan);
    if (size <= 0)
    {
        return 0;
    }
    int32_t length = 0;
    if (key != 0 && key->name != 0)
    {
        while (key->name[length] != 0 && length < size - 1)
        {
            buffer[length] = (uint16_t)(unsigned char)key->name[length];
            length++;
        }
    }
    buffer[length] = 0;
    return length;
}

void *GetKeyboardLayout(uint32_t threadId)
{
    return US_HKL;
}

int32_t GetKeyboardLayoutNameW(uint16_t *buffer)
{
    const char *name = "00000409";
    for (int i = 0; i < 9; i++)
    {
        buffer[i] = (uint16_t)name[i];
    }
    return 1;
}

// The desktop keyboard: keys sent by the input simulation or set as the user's own presses.
static void SetKey(uint16_t vk, int down)
{
    vk = LeftOf(vk);
    if (down && !(KeyStates[vk] & 0x80))
    {
        KeyStates[vk] ^= 0x01;
    }
    KeyStates[vk] = (uint8_t)((KeyStates[vk] & 0x01) | (down ? 0x80 : 0));
    uint16_t generic = GenericOf(vk);
    if (generic != vk)
    {
        int anyDown = (KeyStates[LeftOf(generic)] | KeyStates[LeftOf(generic) + 1]) & 0x80;
        KeyStates[generic] = (uint8_t)((KeyStates[generic] & 0x01) | anyDown);
    }
}

void keybd_event(uint8_t vk, uint8_t scan, uint32_t flags, uintptr_t extraInfo)
{
    SetKey(vk, (flags & 0x0002) == 0);
}

void mouse_event(uint32_t flags, int32_t dx, int32_t dy, int32_t data, uintptr_t extraInfo)
{
    if (flags & 0x0002) SetKey(VK_LBUTTON, 1);
    if (flags & 0x0004) SetKey(VK_LBUTTON, 0);
    if (flags & 0x0008) SetKey(VK_RBUTTON, 1);
    if (flags & 0x0010) SetKey(VK_RBUTTON, 0);
    if (flags & 0x0020) SetKey(VK_MBUTTON, 1);
    if (flags & 0x0040) SetKey(VK_MBUTTON, 0);
    if ((flags & 0x0001) && !(flags & 0x8000))
    {
        CursorX += dx;
        CursorY += dy;
    }
}

// Both return a SHORT, widened with its sign so that callers declaring int read the same value.
int32_t GetKeyState(int32_t vk)
{
    uint8_t state = KeyStates[vk & 0xFF];
    return (int16_t)(((state & 0x80) ? 0x8000 : 0) | (state & 0x01));
}

int32_t GetAsyncKeyState(int32_t vk)
{
    return (int16_t)((KeyStates[vk & 0xFF] & 0x80) ? 0x8000 : 0);
}

int32_t SetCursorPos(int32_t x, int32_t y)
{
    CursorX = x;
    CursorY = y;
    return 1;
}

int32_t GetCursorPos(int32_t *point)
{
    point[0] = CursorX;
    point[1] = CursorY;
    return 1;
}

// Windows: there are none, so enumerations call back zero times and queries find nothing; calls
// that act on a window succeed.
typedef int32_t (*WndEnumProc)(void *window, int32_t lParam);

int32_t EnumWindows(WndEnumProc callback, int32_t lParam)
{
    return 1;
}

int32_t EnumChildWindows(void *parent, WndEnumProc callback, int32_t lParam)
{
    return 1;
}

int32_t IsWindowVisible(void *window)
{
    return 0;
}

int32_t IsWindowUnicode(void *window)
{
    return 0;
}

int32_t GetWindowTextA(void *window, char *buffer, int32_t size)
{
    if (size > 0)
    {
        buffer[0] = 0;
    }
    return 0;
}

int32_t GetWindowTextW(void *window, uint16_t *buffer, int32_t size)
{
    if (size > 0)
    {
        buffer[0] = 0;
    }
    return 0;
}

int32_t GetWindowTextLengthA(void *window)
{
    return 0;
}

int32_t GetWindowTextLengthW(void *window)
{
    return 0;
}

uint32_t GetWindowThreadProcessId(void *window, uint32_t *processId)
{
    if (processId != 0)
    {
        *processId = 0;
    }
    return 0;
}

void *GetActiveWindow(void)
{
    return 0;
}

int32_t ShowWindow(void *window, int32_t command)
{
    return 1;
}

int32_t SetForegroundWindow(int32_t window)
{
    return 1;
}
