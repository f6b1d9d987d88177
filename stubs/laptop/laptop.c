/*
 * Stand-in for the laptop's hardware and Windows' display API, built into one library that is
 * loaded under each DLL name the code imports (lib<name>.so), so that all of them share one state:
 *   user32.dll          the display (size, orientation, topology), the auto-rotation state and
 *                       keyboard input (Win+O toggles the rotation lock)
 *   WMIProc.dll         the ACPI device: SVED switches the G-sensor, STSD reports the A-screen lock
 *   CUIProcX86.dll      the panel switcher (A panel: the lid's outer screen; B panel: the inner one)
 *   NTrigSensorRotation.dll, NTrigSensorAPI.dll  the digitizer: rotation and input mode
 *   powrprof.dll        the active power scheme, read from the powercfg stand-in's folder
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int BOOL;

/* Display: starts on the B panel at 1920x1080, orientation 0. */
static uint32_t width = 1920, height = 1080, orientation = 0;
static BOOL a_panel = 0;
/* G-sensor off until SVED turns it on; rotation not locked. */
static BOOL gsensor = 0, rotation_locked = 0, windows_key_down = 0;
/* Digitizer. */
static int ntrig_rotation = 0;
static BOOL pen_mode = 1, touch_mode = 1;

/* Layout of WinApi.DEVMODE (the ANSI DEVMODE for displays). */
typedef struct {
    char dmDeviceName[32];
    uint16_t dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    uint32_t dmFields;
    int32_t dmPositionX, dmPositionY;
    uint32_t dmDisplayOrientation, dmDisplayFixedOutput;
    int16_t dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    char dmFormName[32];
    uint16_t dmLogPixels;
    uint32_t dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
    uint32_t dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2;
    uint32_t dmPanningWidth, dmPanningHeight;
} DEVMODEA;

/* Layout of WinApi.DISPLAY_DEVICE. */
typedef struct {
    int32_t cb;
    char DeviceName[32];
    char DeviceString[128];
    int32_t StateFlags;
    char DeviceID[128];
    char DeviceKey[128];
} DISPLAY_DEVICEA;

#define DM_PELSWIDTH 0x00080000
#define DM_PELSHEIGHT 0x00100000
#define DM_DISPLAYORIENTATION 0x00000080
#define DISPLAY_DEVICE_ACTIVE 0x1
#define DISPLAY_DEVICE_PRIMARY_DEVICE 0x4
#define EDD_GET_DEVICE_INTERFACE_NAME 0x1
#define DISPLAYCONFIG_TOPOLOGY_INTERNAL 0x1
#define DISPLAYCONFIG_TOPOLOGY_EXTERNAL 0x8
#define AR_ENABLED 0x0
#define AR_DISABLED 0x1
#define AR_NOSENSOR 0x10
#define VK_LWIN 0x5B
#define KEYEVENTF_KEYUP 0x2

/* ---- user32.dll ---- */

int EnumDisplaySettings(const char *deviceName, int modeNum, DEVMODEA *devMode)
{
    devMode->dmFields = DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYORIENTATION;
    devMode->dmPelsWidth = width;
    devMode->dmPelsHeight = height;
    devMode->dmDisplayOrientation = orientation;
    return 1;
}

int ChangeDisplaySettings(DEVMODEA *devMode, int flags)
{
    width = devMode->dmPelsWidth;
    height = devMode->dmPelsHeight;
    orientation = devMode->dmDisplayOrientation;
    return 0; /* DISP_CHANGE_SUCCESSFUL */
}

/* One adapter with both panels on it; the one in use is active. */
BOOL EnumDisplayDevices(const char *device, int devNum, DISPLAY_DEVICEA *dd, int flags)
{
    static const char *panels[] = { "CMN1127#4&15005666&0&UID51249920", "CMN1127#4&15005666&0&UID265988" };
    if (device == NULL) {
        if (devNum != 0)
            return 0;
        strcpy(dd->DeviceName, "\\\\.\\DISPLAY1");
        strcpy(dd->DeviceString, "Display adapter");
        dd->StateFlags = DISPLAY_DEVICE_ACTIVE | DISPLAY_DEVICE_PRIMARY_DEVICE;
        dd->DeviceID[0] = dd->DeviceKey[0] = '\0';
        return 1;
    }
    if (strcmp(device, "\\\\.\\DISPLAY1") != 0 || devNum < 0 || devNum > 1)
        return 0;
    snprintf(dd->DeviceName, sizeof dd->DeviceName, "%s\\Monitor%d", device, devNum);
    strcpy(dd->DeviceString, devNum == 0 ? "A panel" : "B panel");
    dd->StateFlags = (devNum == 0) == (a_panel != 0) ? DISPLAY_DEVICE_ACTIVE : 0;
    if (flags & EDD_GET_DEVICE_INTERFACE_NAME)
        snprintf(dd->DeviceID, sizeof dd->DeviceID, "\\\\?\\DISPLAY#%s#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}", panels[devNum]);
    else
        snprintf(dd->DeviceID, sizeof dd->DeviceID, "MONITOR\\%.7s", panels[devNum]);
    dd->DeviceKey[0] = '\0';
    return 1;
}

BOOL GetAutoRotationState(uint32_t *state)
{
    *state = !gsensor ? AR_NOSENSOR : rotation_locked ? AR_DISABLED : AR_ENABLED;
    return 1;
}

int GetDisplayConfigBufferSizes(uint32_t flags, uint32_t *numPathArrayElements, uint32_t *numModeArrayElements)
{
    *numPathArrayElements = 1;
    *numModeArrayElements = 2;
    return 0; /* ERROR_SUCCESS */
}

/* The outer A panel counts as the external screen, the inner B panel as the internal one. */
int QueryDisplayConfig(uint32_t flags, uint32_t *numPathArrayElements, void *pathArray,
                       uint32_t *numModeArrayElements, void *modeArray, int32_t *currentTopologyId)
{
    *currentTopologyId = a_panel ? DISPLAYCONFIG_TOPOLOGY_EXTERNAL : DISPLAYCONFIG_TOPOLOGY_INTERNAL;
    return 0;
}

/* Win+O (the Windows key held, then O pressed) toggles the rotation lock. */
void keybd_event(uint8_t bVk, uint8_t bScan, uint32_t dwFlags, uintptr_t dwExtraInfo)
{
    int down = !(dwFlags & KEYEVENTF_KEYUP);
    if (bVk == VK_LWIN)
        windows_key_down = down;
    else if (bVk == 'O' && down && windows_key_down)
        rotation_locked = !rotation_locked;
}

/* ---- WMIProc.dll ---- */

/* A method name as the code passes it: its four characters as the bytes of one int. */
static int method(const char *name)
{
    return (name[0] << 24) | (name[1] << 16) | (name[2] << 8) | name[3];
}

BOOL InitializeATKACPIDevice(void) { return 1; }
BOOL UninitializeATKACPIDevice(void) { return 1; }

BOOL One_Method_INT(int szMethod, int iArg, int *pulReturnValue)
{
    if (szMethod != method("STSD"))
        return 0;
    pulReturnValue[0] = 0; /* bit 0x4, the A-screen lock, clear */
    return 1;
}

BOOL Two_WMIMethod_INT(int szMethod, int iArg0, int iArg1, int *pulReturnValue)
{
    if (szMethod != method("SVED"))
        return 0;
    gsensor = iArg1 != 0;
    pulReturnValue[0] = 1;
    return 1;
}

/* ---- CUIProcX86.dll ---- */

BOOL is_a_panel(void) { return a_panel; }
int current_screen_count(void) { return 2; }

BOOL set_a_panel_only(void)
{
    a_panel = 1;
    return 1;
}

BOOL set_a_panel_only_with_orientation(int w, int h, int o)
{
    a_panel = 1;
    width = w;
    height = h;
    orientation = o;
    return 1;
}

BOOL set_b_panel_only(int w, int h)
{
    a_panel = 0;
    width = w;
    height = h;
    return 1;
}

/* ---- NTrigSensorRotation.dll, NTrigSensorAPI.dll ---- */

BOOL fnNTrigSensorRotationInit(void) { return 1; }
BOOL fnNTrigSensorRotationDeinit(void) { return 1; }

BOOL fnNTrigSensorRotationRotate(int rotate)
{
    ntrig_rotation = rotate;
    return 1;
}

int fnNTrigSensorGetOrientation(void) { return ntrig_rotation; }
BOOL fnInitAPI(void) { return 1; }
BOOL fnDeInitAPI(void) { return 1; }

BOOL fnSetInputMode(BOOL penModeStatus, BOOL touchModeStatus)
{
    pen_mode = penModeStatus;
    touch_mode = touchModeStatus;
    return 1;
}

/* ---- powrprof.dll ---- */

typedef struct {
    uint32_t Data1;
    uint16_t Data2, Data3;
    uint8_t Data4[8];
} GUID;

/* The powercfg stand-in's active scheme: the file "active" in POWERCFG_SCHEMES (default
 * ~/.powercfg), Balanced while it has written none. */
uint32_t PowerGetActiveScheme(void *userRootPowerKey, GUID **activePolicyGuid)
{
    char path[4096], text[64] = "381b4222-f694-41f0-9685-ff5bb260df2e";
    const char *folder = getenv("POWERCFG_SCHEMES");
    if (folder)
        snprintf(path, sizeof path, "%s/active", folder);
    else
        snprintf(path, sizeof path, "%s/.powercfg/active", getenv("HOME"));
    FILE *f = fopen(path, "r");
    if (f) {
        if (!fgets(text, sizeof text, f))
            text[0] = '\0';
        fclose(f);
    }
    GUID *g = malloc(sizeof *g);
    uint8_t *d = g->Data4;
    if (sscanf(text, "%8x-%4hx-%4hx-%2hhx%2hhx-%2hhx%2hhx%2hhx%2hhx%2hhx%2hhx", &g->Data1, &g->Data2, &g->Data3,
               &d[0], &d[1], &d[2], &d[3], &d[4], &d[5], &d[6], &d[7]) != 11) {
        free(g);
        return 2; /* ERROR_FILE_NOT_FOUND */
    }
    *activePolicyGuid = g;
    return 0;
}
