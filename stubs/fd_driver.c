/*
 * Stand-in for the board driver library that src/Form1.cs imports by DllImport
 * (strDllName). The real driver reaches board hardware that these machines lack;
 * this one keeps the GPIO, SMBus, LCD backlight and watchdog state in memory,
 * reports nominal hardware-monitor readings and two simulated S.M.A.R.T. disks,
 * and reads CPU, memory and mounted file systems from this machine. It holds
 * only the calls that Form1 makes, with the layouts of Form1's struct region.
 * Built with gcc into lib<name>.so, which Mono loads for the DllImport name.
 */
#include <mntent.h>
#include <stdio.h>
#include <stdint.h>
#include <string.h>
#include <sys/statvfs.h>
#include <sys/sysinfo.h>
#include <sys/utsname.h>
#include <time.h>

/* Return codes, as Form1's FD_* constants. */
#define FD_S_OK                     0
#define FD_E_ALREADY_INITIALIZED    -1002
#define FD_E_INVALID_ARG            -1003
#define FD_E_FUNC_NOT_SUPPORT       -1005

#define GPIO_COUNT      8
#define GPIO_IN_FIRST   0x00
#define GPIO_OUT_FIRST  0x10

typedef struct {
	uint8_t nGPINum, nGPONum;
	uint8_t auGPIList[32], auGPOList[32];
} TFDGpioInfo;

typedef struct {
	char Name[64], Package[32];
	double Speed;
	uint8_t Family, Model, Stepping;
} TFDCpuInfo;

typedef struct {
	uint32_t TotalPhysical, AvailablePhysical, TotalVirtual, AvailableVirtual;
} TFDMemInfo;

typedef struct {
	uint32_t TotalSpace, AvailableSpace;
	int32_t FileSystem;
	char Name[128];
} TFDHddInfo;

typedef struct {
	char ModelNumber[64], SerialNumber[64];
	uint32_t DiskSize;
} TFDDiskInfo;

#pragma pack(push, 1)
typedef struct {
	uint8_t AttributeID, AttributeValue, WorstValue, Threshold;
	int64_t RawValue;
} TFDSmartInfo;
#pragma pack(pop)

static int initialized;

int FD_Initialize(char *strBoardName)
{
	if (initialized)
		return FD_E_ALREADY_INITIALIZED;
	initialized = 1;
	strcpy(strBoardName, "Stand-in board");
	return FD_S_OK;
}

int FD_UnInitialize(void)
{
	initialized = 0;
	return 1;
}

int FDSdk_SupportGpio(void) { return 1; }
int FDSdk_SupportSmbus(void) { return 1; }
int FDSdk_SupportLcdBlt(void) { return 1; }
int FDSdk_SupportWdt(void) { return 1; }
int FDSdk_SupportHardwareMonitor(void) { return 1; }

/* GPIO: each input reads the output of the same index, looped back. */
static uint8_t gpio_out[GPIO_COUNT];

int FDGpio_GetInfo(TFDGpioInfo *info)
{
	info->nGPINum = info->nGPONum = GPIO_COUNT;
	for (int i = 0; i < GPIO_COUNT; ++i) {
		info->auGPIList[i] = GPIO_IN_FIRST + i;
		info->auGPOList[i] = GPIO_OUT_FIRST + i;
	}
	return FD_S_OK;
}

static int gpio_index(uint8_t pin, uint8_t first)
{
	return (pin >= first && pin < first + GPIO_COUNT) ? pin - first : -1;
}

int FDGpio_Write(uint8_t pin, uint8_t value)
{
	int i = gpio_index(pin, GPIO_OUT_FIRST);
	if (i < 0)
		return FD_E_INVALID_ARG;
	gpio_out[i] = value ? 1 : 0;
	return FD_S_OK;
}

int FDGpio_Read(uint8_t pin, uint8_t *value)
{
	int i = gpio_index(pin, GPIO_IN_FIRST);
	if (i < 0)
		i = gpio_index(pin, GPIO_OUT_FIRST);
	if (i < 0)
		return FD_E_INVALID_ARG;
	*value = gpio_out[i];
	return FD_S_OK;
}

/* SMBus: one byte for each address and offset. */
static uint8_t smbus[256][256];

int FDSmbus_WriteByte(uint8_t addr, uint8_t offset, uint8_t value)
{
	smbus[addr][offset] = value;
	return FD_S_OK;
}

int FDSmbus_ReadByte(uint8_t addr, uint8_t offset, uint8_t *value)
{
	*value = smbus[addr][offset];
	return FD_S_OK;
}

/* LCD backlight. */
static uint8_t lcd_switch = 1, lcd_brightness = 0x80;

int FDLcdBlt_GetSwitch(uint8_t *value) { *value = lcd_switch; return FD_S_OK; }
int FDLcdBlt_SetSwitch(uint8_t value) { lcd_switch = value; return FD_S_OK; }
int FDLcdBlt_GetBrightness(uint8_t *value) { *value = lcd_brightness; return FD_S_OK; }
int FDLcdBlt_SetBrightness(uint8_t value) { lcd_brightness = value; return FD_S_OK; }

/* Watchdog: counts down by the monotonic clock from the timeout that was set. */
static int wdt_timeout, wdt_running, wdt_held;
static int64_t wdt_end_ns;

static int64_t now_ns(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return (int64_t)t.tv_sec * 1000000000 + t.tv_nsec;
}

static int wdt_left(void)
{
	int64_t left = wdt_end_ns - now_ns();
	return left > 0 ? (int)(left / 1000000000) : 0;
}

int FDWdt_SetTimer(uint8_t timeout)
{
	wdt_timeout = timeout;
	return FD_S_OK;
}

int FDWdt_Start(void)
{
	wdt_end_ns = now_ns() + (int64_t)wdt_timeout * 1000000000;
	wdt_running = 1;
	return FD_S_OK;
}

int FDWdt_Refresh(void)
{
	return FDWdt_Start();
}

int FDWdt_Stop(void)
{
	wdt_held = wdt_running ? wdt_left() : wdt_held;
	wdt_running = 0;
	return FD_S_OK;
}

int FDWdt_GetTimer(int *timer)
{
	*timer = wdt_running ? wdt_left() : wdt_held;
	return FD_S_OK;
}

/* Hardware monitor: each rail bit of FD_Volt gives that rail's nominal voltage. */
int FDHwmVoltage_Get(uint32_t type, double *voltage)
{
	switch (type) {
	case 0x01: *voltage = 1.2; break;	/* VCore */
	case 0x02: *voltage = 3.0; break;	/* VBat */
	case 0x04: *voltage = 5.0; break;	/* VSB */
	case 0x08: *voltage = 3.3; break;	/* +3.3V */
	case 0x10: *voltage = 5.0; break;	/* +5V */
	case 0x20: *voltage = 12.0; break;	/* +12V */
	case 0x40: *voltage = -12.0; break;	/* -12V */
	default: return FD_E_FUNC_NOT_SUPPORT;
	}
	return FD_S_OK;
}

int FDHwmCpu_GetFanSpeed(uint32_t *speed) { *speed = 3000; return FD_S_OK; }
int FDHwmSystem_GetFanSpeed(uint32_t *speed) { *speed = 2000; return FD_S_OK; }
int FDHwmCpu_GetTemperature(double *temp) { *temp = 45.5; return FD_S_OK; }
int FDHwmSystem_GetTemperature(double *temp) { *temp = 35.0; return FD_S_OK; }

/* CPU and memory of this machine. */
int FDCpu_GetInfo(TFDCpuInfo *info)
{
	struct utsname u;
	uname(&u);
	memset(info, 0, sizeof *info);
	snprintf(info->Name, sizeof info->Name, "%.63s", u.machine);
	strcpy(info->Package, "Package 0");
	info->Speed = 1000;
	info->Family = 6;
	info->Model = 15;
	info->Stepping = 1;
	return FD_S_OK;
}

int FDMem_GetInfo(TFDMemInfo *info)
{
	struct sysinfo s;
	sysinfo(&s);
	uint64_t unit = s.mem_unit;
	info->TotalPhysical = s.totalram * unit / 1024;
	info->AvailablePhysical = s.freeram * unit / 1024;
	info->TotalVirtual = (s.totalram + s.totalswap) * unit / 1024;
	info->AvailableVirtual = (s.freeram + s.freeswap) * unit / 1024;
	return FD_S_OK;
}

/* HDD Info: the mounted file systems of /dev devices, as FD_FileSystem numbers them. */
static int fs_code(const char *type)
{
	if (!strcmp(type, "msdos"))
		return 1;
	if (!strcmp(type, "vfat"))
		return 2;
	if (!strncmp(type, "ntfs", 4))
		return 3;
	if (!strncmp(type, "ext", 3) || !strcmp(type, "xfs") || !strcmp(type, "btrfs"))
		return 5;
	return 0;
}

static int read_mounts(TFDHddInfo *info, int max)
{
	FILE *f = setmntent("/proc/mounts", "r");
	struct mntent *m;
	int n = 0;
	while (f && (m = getmntent(f)) != NULL) {
		if (strncmp(m->mnt_fsname, "/dev/", 5))
			continue;
		if (n < max) {
			struct statvfs s;
			memset(&info[n], 0, sizeof info[n]);
			if (statvfs(m->mnt_dir, &s) == 0) {
				info[n].TotalSpace = (uint64_t)s.f_blocks * s.f_frsize >> 20;
				info[n].AvailableSpace = (uint64_t)s.f_bavail * s.f_frsize >> 20;
			}
			info[n].FileSystem = fs_code(m->mnt_type);
			snprintf(info[n].Name, sizeof info[n].Name, "%s", m->mnt_dir);
		}
		++n;
	}
	if (f)
		endmntent(f);
	return n;
}

int FDHddInfo_GetCount(int *count)
{
	*count = read_mounts(NULL, 0);
	return FD_S_OK;
}

int FDHddInfo_GetInfo(TFDHddInfo *info, int count)
{
	read_mounts(info, count);
	return FD_S_OK;
}

/* Drive S.M.A.R.T.: two simulated disks; a disk's handle is its id plus one. */
#define DISK_COUNT  2
#define ATTR_COUNT  4

static const TFDDiskInfo disks[DISK_COUNT] = {
	{ "SIM-DISK-500", "SIM0000001", 476940 },
	{ "SIM-DISK-120", "SIM0000002", 114473 },
};

static const TFDSmartInfo smart[DISK_COUNT][ATTR_COUNT] = {
	{ { 0x01, 117, 99, 6, 120 }, { 0x05, 100, 98, 36, 0 },
	  { 0x09, 96, 95, 0, 3512 }, { 0xC2, 40, 52, 0, 40 } },
	{ { 0x03, 97, 96, 0, 0 }, { 0x0C, 99, 97, 20, 1502 },
	  { 0xC5, 100, 100, 0, 0 }, { 0xC7, 200, 199, 0, 3 } },
};

static int disk_of(uint32_t handle)
{
	return (handle >= 1 && handle <= DISK_COUNT) ? (int)handle - 1 : -1;
}

int FDHdd_GetDiskCount(uint32_t *count)
{
	*count = DISK_COUNT;
	return FD_S_OK;
}

int FDHdd_Initialize(uint32_t disk, uint32_t *handle)
{
	*handle = disk < DISK_COUNT ? disk + 1 : 0;
	return *handle ? FD_S_OK : FD_E_INVALID_ARG;
}

int FDHdd_Uninitialize(uint32_t *handle)
{
	*handle = 0;
	return FD_S_OK;
}

int FDHdd_GetDiskInfo(uint32_t handle, TFDDiskInfo *info)
{
	int d = disk_of(handle);
	if (d < 0)
		return FD_E_INVALID_ARG;
	*info = disks[d];
	return FD_S_OK;
}

int FDHdd_GetSmartAttrCount(uint32_t handle, int *count)
{
	int d = disk_of(handle);
	*count = d < 0 ? 0 : ATTR_COUNT;
	return d < 0 ? FD_E_INVALID_ARG : FD_S_OK;
}

int FDHdd_GetSmartInfo(uint32_t handle, TFDSmartInfo *info, int count)
{
	int d = disk_of(handle);
	if (d < 0 || count < 0)
		return FD_E_INVALID_ARG;
	memcpy(info, smart[d], sizeof(TFDSmartInfo) * (count < ATTR_COUNT ? count : ATTR_COUNT));
	return FD_S_OK;
}
