/*
 * Stand-in for the driver's services DLL (BelrirelServices.dll: GPUs, power, license, promotions),
 * for running under Mono on Linux; common.dll.config maps the DLL name to this library. It answers
 * as a machine with two GPUs (the integrated one presenting) and an unactivated product: license
 * status "not activated", no licensed features, ShouldBelrirelRun false, every activation refused
 * with an error code and text, 0 days left and no promotion (all its fields empty). Returned
 * strings are malloc'ed, as Mono's marshaller frees them.
 */
#include <stdlib.h>
#include <string.h>

typedef void (*logger_func)(const char *message);

enum { LS_NOT_ACTIVATED = 1, LS_ACTIVATED = 2 };
enum { ACTIVATION_REFUSED = 1001 };

typedef struct { long vendorId; long busId; const char *name; const char *driver; } gpu;

static const gpu s_gpus[] = {
    { 0x8086, 0, "Intel(R) HD Graphics 4000", "9.17.10.2932" },
    { 0x10DE, 1, "NVIDIA GeForce GT 650M", "9.18.13.697" },
};
static const unsigned s_gpuCount = sizeof(s_gpus) / sizeof(s_gpus[0]);

static logger_func s_logger = NULL;
static unsigned s_lastErrorCode = 0;
static const char *s_lastErrorText = "";

static void log_message(const char *message)
{
    if (s_logger) s_logger(message);
}

static void fill(char *buffer, int size, const char *text)
{
    if (!buffer || size <= 0) return;
    strncpy(buffer, text, size - 1);
    buffer[size - 1] = 0;
}

static int refuse(const char *what)
{
    s_lastErrorCode = ACTIVATION_REFUSED;
    s_lastErrorText = "The license server refused the activation.";
    log_message(what);
    return LS_NOT_ACTIVATED;
}

/* GPUs */
unsigned GUI_getGpuNum(void) { return s_gpuCount; }
int GUI_getIGPUExists(void) { return 1; }
int GUI_getPresentingGpu(void) { return 0; /* ERenderingGpu.e_r_Integrated */ }
int GUI_getIsMobile(void) { return 1; }
int GUI_getBulkNum(void) { return 1; }
long GUI_getVendorId(unsigned index) { return index < s_gpuCount ? s_gpus[index].vendorId : 0; }
long GUI_getBusId(unsigned index) { return index < s_gpuCount ? s_gpus[index].busId : -1; }
int GUI_isPrimary(unsigned index) { return index == 0; }
char *getGPUName(unsigned index) { return strdup(index < s_gpuCount ? s_gpus[index].name : ""); }
char *getGPUDriver(unsigned index) { return strdup(index < s_gpuCount ? s_gpus[index].driver : ""); }
int singleGPUDescriptor(void) { return 0; }
int getDeviceMode(void) { return 0; /* EDeviceMode.e_dm_motherBoard */ }

/* power management */
int GPM_permanentPowerOn(void) { return 1; }
int GPM_permanentPowerOff(int force) { (void)force; return 1; }
int GPM_control(int enable) { (void)enable; return 1; }
int isDynamicPowerSupportedInUSB(void) { return 1; }

/* games list and in-game icon */
int AllowChangingGamesList(void) { return 1; }
int isGameIconAndGameListGroupDisabled(void) { return 0; }

/* license */
int GetLicenseStatus(const char *activationKey) { (void)activationKey; return LS_NOT_ACTIVATED; }
int forceActivate(const char *activationKey) { (void)activationKey; return refuse("forceActivate refused"); }
int AutoActivate(const char *activationKey) { (void)activationKey; return refuse("AutoActivate refused"); }
int TransferLicense(void) { refuse("TransferLicense refused"); return 0; }
unsigned getActivationLastErrorCode(void) { return s_lastErrorCode; }
char *getActivationLastErrorStr(void) { return strdup(s_lastErrorText); }
int ShouldBelrirelRun(void) { return 0; }
char *GetStatusLabelString(void) { return strdup("Evaluation copy"); }
int isVVEnabledByLicense(void) { return 0; }
int isHPEnabledByLicense(void) { return 0; }
int isPowerMgmtEnabledByLicense(void) { return 0; }
int isManualActivateButtonVisible(void) { return 1; }
int getDaysLeft(void) { return 0; }
int GetDayCount(void) { return 0; }
int LicenseExpiration(void) { return 0; }
int isEligible(const char *userInfo, const char *reserved) { (void)userInfo; (void)reserved; return 0; }
void SendBadActivationInfo(const char *userInfo) { (void)userInfo; log_message("SendBadActivationInfo received"); }
int SendInfo(const char *userInfo) { (void)userInfo; log_message("SendInfo received"); return 1; }
void LoggerRegisterInServiceDll(logger_func logger) { s_logger = logger; log_message("logger registered"); }

void getCurrentLicenseDisplayText(int status, char *text, int textSize, char *toolTip, int toolTipSize)
{
    fill(text, textSize, status == LS_ACTIVATED ? "License Activated" : status == LS_NOT_ACTIVATED
         ? "License Not Activated - 0 days left." : "Disabled License");
    fill(toolTip, toolTipSize, status == LS_ACTIVATED ? "" : "Click on \"Activate\" to acquire a license");
}

void GetPromotionMsg(const char *language, char *imageUrl, char *clickUrl, char *balloonText,
                     char *height, char *width, int size)
{
    (void)language;
    fill(imageUrl, size, "");
    fill(clickUrl, size, "");
    fill(balloonText, size, "");
    fill(height, size, "");
    fill(width, size, "");
}
