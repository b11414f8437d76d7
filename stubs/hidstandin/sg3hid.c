/*
 * STAND-IN for the Windows USB/HID API (setupapi.dll, hid.dll, kernel32.dll file calls on a HID
 * device path, user32.dll device notifications) that 001's USBConnection/Win32Hid/
 * Win32DeviceManagement call and Linux lacks. It presents stand-in measuring devices
 * (stubs/StandInDevice, reached over TCP on 127.0.0.1) as HID devices.
 *
 * The devices "plugged in" are the lines of the file named by the environment variable
 * SG3_HID_STANDIN, read anew on every enumeration, open, read wait and write:
 *     <device path> <VID> <PID> <TCP port of the stand-in device> [<version number>]
 * ('#' starts a comment; numbers decimal or 0x hex). A line removed = the device unplugged:
 * enumeration no longer lists it, and reads and writes on its open handles fail. A stand-in that
 * stops = the same for its open handles; opening its path then fails.
 *
 * Reports: input and output reports are REPORT_LEN bytes: [report ID 0][count][count data bytes]
 * [padding]. WriteFile sends the data bytes of one output report to the device's TCP stream;
 * ReadFile waits for bytes from the stream and returns them in one input report. CloseHandle makes
 * a ReadFile that is waiting on the handle return FALSE.
 * Notifications: RegisterDeviceNotification keeps the registration and hands out its handle;
 * nothing here sends WM_DEVICECHANGE messages (the service's monitor polls).
 * Errors are Win32 error codes, handed over in errno (Mono's SetLastError=true reads errno on
 * Linux, and Win32Exception names the codes as Windows does).
 *
 * Build: gcc -shared -fPIC -O2 -o libsg3hid.so sg3hid.c -lpthread
 */
#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define REPORT_LEN 65
#define MAX_HANDLES 64
#define MAX_NOTIFY 64
#define MAX_LISTED 512
#define PATH_LEN 260
#define INVALID_HANDLE ((intptr_t)-1)

/* Win32 error codes */
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_TOO_MANY_OPEN_FILES 4
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_GEN_FAILURE 31
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_OPERATION_ABORTED 995
#define ERROR_DEVICE_NOT_CONNECTED 1167

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
static const GUID hid_guid = { 0x4D1E55B2, 0xF16F, 0x11CF, { 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };

typedef struct { char path[PATH_LEN]; unsigned vid, pid, port, version; } listed_device;

/* Reads the device list; returns the number of devices, 0 without a list. */
static int read_list(listed_device *out, int max)
{
	const char *file = getenv("SG3_HID_STANDIN");
	char line[512];
	int n = 0;
	FILE *f;

	if (!file || !(f = fopen(file, "r")))
		return 0;
	while (n < max && fgets(line, sizeof line, f)) {
		char path[PATH_LEN], vid[32], pid[32], port[32], ver[32];
		int fields;
		if (line[strspn(line, " \t")] == '#')
			continue;
		fields = sscanf(line, "%259s %31s %31s %31s %31s", path, vid, pid, port, ver);
		if (fields < 4)
			continue;
		strcpy(out[n].path, path);
		out[n].vid = strtoul(vid, NULL, 0);
		out[n].pid = strtoul(pid, NULL, 0);
		out[n].port = strtoul(port, NULL, 0);
		out[n].version = fields > 4 ? strtoul(ver, NULL, 0) : 1;
		n++;
	}
	fclose(f);
	return n;
}

static int find_listed(const char *path, listed_device *dev)
{
	static listed_device list[MAX_LISTED];
	static pthread_mutex_t list_lock = PTHREAD_MUTEX_INITIALIZER;
	int i, n, found = 0;

	pthread_mutex_lock(&list_lock);
	n = read_list(list, MAX_LISTED);
	for (i = 0; i < n && !found; i++)
		if (strcmp(list[i].path, path) == 0) {
			if (dev)
				*dev = list[i];
			found = 1;
		}
	pthread_mutex_unlock(&list_lock);
	return found;
}

/* ---- setupapi.dll: device interface enumeration (a set is a snapshot of the list) ---- */

typedef struct { int count; listed_device dev[MAX_LISTED]; } device_set;
typedef struct { int32_t cbSize; GUID InterfaceClassGuid; int32_t Flags; intptr_t Reserved; } SP_DEVICE_INTERFACE_DATA;

intptr_t SetupDiGetClassDevs(const GUID *class_guid, void *enumerator, void *hwnd_parent, int32_t flags)
{
	device_set *set = calloc(1, sizeof *set);
	(void)enumerator; (void)hwnd_parent; (void)flags;
	if (!set) {
		errno = ERROR_NOT_ENOUGH_MEMORY;
		return INVALID_HANDLE;
	}
	if (class_guid && memcmp(class_guid, &hid_guid, sizeof hid_guid) == 0)
		set->count = read_list(set->dev, MAX_LISTED);
	return (intptr_t)set;
}

int SetupDiEnumDeviceInterfaces(intptr_t info_set, void *info_data, const GUID *class_guid, int32_t index, SP_DEVICE_INTERFACE_DATA *data)
{
	device_set *set = (device_set *)info_set;
	(void)info_data;
	if (!set || info_set == INVALID_HANDLE || !data || !class_guid) {
		errno = ERROR_INVALID_PARAMETER;
		return 0;
	}
	if (index < 0 || index >= set->count || memcmp(class_guid, &hid_guid, sizeof hid_guid) != 0) {
		errno = ERROR_NO_MORE_ITEMS;
		return 0;
	}
	data->InterfaceClassGuid = hid_guid;
	data->Flags = 1;		/* SPINT_ACTIVE */
	data->Reserved = index + 1;
	return 1;
}

/* The detail is DWORD cbSize followed by the path (UTF-8: Mono's CharSet.Auto on Linux). */
int SetupDiGetDeviceInterfaceDetail(intptr_t info_set, SP_DEVICE_INTERFACE_DATA *data, char *detail, int32_t detail_size, int32_t *required_size, void *info_data)
{
	device_set *set = (device_set *)info_set;
	int32_t need;
	(void)info_data;
	if (!set || info_set == INVALID_HANDLE || !data || data->Reserved < 1 || data->Reserved > set->count) {
		errno = ERROR_INVALID_PARAMETER;
		return 0;
	}
	need = 4 + (int32_t)strlen(set->dev[data->Reserved - 1].path) + 1;
	if (required_size)
		*required_size = need;
	if (!detail || detail_size < need) {
		errno = ERROR_INSUFFICIENT_BUFFER;
		return 0;
	}
	strcpy(detail + 4, set->dev[data->Reserved - 1].path);
	return 1;
}

int32_t SetupDiDestroyDeviceInfoList(intptr_t info_set)
{
	if (!info_set || info_set == INVALID_HANDLE) {
		errno = ERROR_INVALID_HANDLE;
		return 0;
	}
	free((device_set *)info_set);
	return 1;
}

/* ---- kernel32.dll: a device path opened as a file; handle = slot + 1 + generation * 256 ---- */

typedef struct { int used, fd, users, closing; unsigned gen; listed_device dev; } hid_handle;
static hid_handle handles[MAX_HANDLES];
static pthread_mutex_t handle_lock = PTHREAD_MUTEX_INITIALIZER;

static void release_locked(hid_handle *h)
{
	if (h->closing && h->users == 0) {
		close(h->fd);
		h->used = 0;
	}
}

/* Takes a use of an open handle (released by put_handle), NULL when it is not open. */
static hid_handle *get_handle(intptr_t value)
{
	hid_handle *h = NULL;
	long idx = (long)(value % 256) - 1;
	pthread_mutex_lock(&handle_lock);
	if (value > 0 && idx >= 0 && idx < MAX_HANDLES && handles[idx].used && !handles[idx].closing
	    && handles[idx].gen == (unsigned)(value / 256)) {
		h = &handles[idx];
		h->users++;
	}
	pthread_mutex_unlock(&handle_lock);
	if (!h)
		errno = ERROR_INVALID_HANDLE;
	return h;
}

static void put_handle(hid_handle *h)
{
	pthread_mutex_lock(&handle_lock);
	h->users--;
	release_locked(h);
	pthread_mutex_unlock(&handle_lock);
}

intptr_t CreateFile(const char *file_name, uint32_t access, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *template_file)
{
	listed_device dev;
	struct sockaddr_in addr;
	int fd, i;
	(void)access; (void)share; (void)security; (void)disposition; (void)flags; (void)template_file;

	if (!file_name || !find_listed(file_name, &dev)) {
		errno = ERROR_FILE_NOT_FOUND;
		return INVALID_HANDLE;
	}
	fd = socket(AF_INET, SOCK_STREAM | SOCK_CLOEXEC, 0);
	if (fd < 0) {
		errno = ERROR_GEN_FAILURE;
		return INVALID_HANDLE;
	}
	memset(&addr, 0, sizeof addr);
	addr.sin_family = AF_INET;
	addr.sin_port = htons((uint16_t)dev.port);
	addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
	if (connect(fd, (struct sockaddr *)&addr, sizeof addr) != 0) {
		close(fd);
		errno = ERROR_DEVICE_NOT_CONNECTED;	/* the stand-in device does not run */
		return INVALID_HANDLE;
	}
	pthread_mutex_lock(&handle_lock);
	for (i = 0; i < MAX_HANDLES && handles[i].used; i++)
		;
	if (i == MAX_HANDLES) {
		pthread_mutex_unlock(&handle_lock);
		close(fd);
		errno = ERROR_TOO_MANY_OPEN_FILES;
		return INVALID_HANDLE;
	}
	handles[i].used = 1;
	handles[i].fd = fd;
	handles[i].users = 0;
	handles[i].closing = 0;
	handles[i].gen = (handles[i].gen + 1) % 0x100000;
	handles[i].dev = dev;
	pthread_mutex_unlock(&handle_lock);
	return (intptr_t)(i + 1) + (intptr_t)handles[i].gen * 256;
}

/* Waits for device bytes and returns one input report; fails once the handle is closed, the
 * device's line is gone from the list or the stand-in has closed the stream. */
int ReadFile(intptr_t file, uint8_t *buffer, uint32_t to_read, uint32_t *bytes_read, void *overlapped)
{
	hid_handle *h = get_handle(file);
	int result = 0;
	(void)overlapped;
	if (bytes_read)
		*bytes_read = 0;
	if (!h)
		return 0;
	if (to_read < 3) {
		errno = ERROR_INVALID_PARAMETER;
	} else {
		struct pollfd p = { h->fd, POLLIN, 0 };
		for (;;) {
			int r = poll(&p, 1, 500);
			if (h->closing) {
				errno = ERROR_OPERATION_ABORTED;
				break;
			}
			if (r > 0) {
				size_t max = to_read - 2 > 255 ? 255 : to_read - 2;
				ssize_t n = recv(h->fd, buffer + 2, max, 0);
				if (n <= 0) {
					errno = ERROR_DEVICE_NOT_CONNECTED;
					break;
				}
				buffer[0] = 0;
				buffer[1] = (uint8_t)n;
				memset(buffer + 2 + n, 0, to_read - 2 - n);
				if (bytes_read)
					*bytes_read = to_read;
				result = 1;
				break;
			}
			if (r < 0 && errno != EINTR) {
				errno = ERROR_GEN_FAILURE;
				break;
			}
			if (!find_listed(h->dev.path, NULL)) {
				errno = ERROR_DEVICE_NOT_CONNECTED;
				break;
			}
		}
	}
	put_handle(h);
	return result;
}

int WriteFile(intptr_t file, const uint8_t *buffer, uint32_t to_write, uint32_t *bytes_written, void *overlapped)
{
	hid_handle *h = get_handle(file);
	int result = 0;
	(void)overlapped;
	if (bytes_written)
		*bytes_written = 0;
	if (!h)
		return 0;
	if (to_write < 2 || buffer[1] > to_write - 2) {
		errno = ERROR_INVALID_PARAMETER;
	} else if (!find_listed(h->dev.path, NULL)) {
		errno = ERROR_DEVICE_NOT_CONNECTED;
	} else {
		size_t sent = 0;
		while (sent < buffer[1]) {
			ssize_t n = send(h->fd, buffer + 2 + sent, buffer[1] - sent, MSG_NOSIGNAL);
			if (n <= 0)
				break;
			sent += (size_t)n;
		}
		if (sent < buffer[1]) {
			errno = ERROR_DEVICE_NOT_CONNECTED;
		} else {
			if (bytes_written)
				*bytes_written = to_write;
			result = 1;
		}
	}
	put_handle(h);
	return result;
}

int CloseHandle(intptr_t object)
{
	hid_handle *h = get_handle(object);
	if (!h)
		return 0;
	pthread_mutex_lock(&handle_lock);
	h->closing = 1;
	shutdown(h->fd, SHUT_RDWR);
	h->users--;
	release_locked(h);
	pthread_mutex_unlock(&handle_lock);
	return 1;
}

/* ---- hid.dll ---- */

typedef struct { int32_t Size; uint16_t VendorID, ProductID, VersionNumber; } HIDD_ATTRIBUTES;
typedef struct {
	uint16_t Usage, UsagePage, InputReportByteLength, OutputReportByteLength, FeatureReportByteLength;
	uint16_t Reserved[17];
	uint16_t counts[10];
} HIDP_CAPS;
typedef struct { uint32_t magic; uint16_t input_len, output_len; } preparsed;
#define PREPARSED_MAGIC 0x48494450u

void HidD_GetHidGuid(GUID *guid)
{
	if (guid)
		*guid = hid_guid;
}

unsigned char HidD_GetAttributes(intptr_t device, HIDD_ATTRIBUTES *attributes)
{
	hid_handle *h = get_handle(device);
	if (!h)
		return 0;
	attributes->VendorID = (uint16_t)h->dev.vid;
	attributes->ProductID = (uint16_t)h->dev.pid;
	attributes->VersionNumber = (uint16_t)h->dev.version;
	put_handle(h);
	return 1;
}

unsigned char HidD_GetPreparsedData(intptr_t device, preparsed **data)
{
	hid_handle *h = get_handle(device);
	preparsed *p;
	if (!h)
		return 0;
	put_handle(h);
	if (!data || !(p = malloc(sizeof *p))) {
		errno = ERROR_NOT_ENOUGH_MEMORY;
		return 0;
	}
	p->magic = PREPARSED_MAGIC;
	p->input_len = REPORT_LEN;
	p->output_len = REPORT_LEN;
	*data = p;
	return 1;
}

unsigned char HidD_FreePreparsedData(preparsed *data)
{
	if (!data || data->magic != PREPARSED_MAGIC)
		return 0;
	data->magic = 0;
	free(data);
	return 1;
}

int32_t HidP_GetCaps(preparsed *data, HIDP_CAPS *caps)
{
	if (!data || data->magic != PREPARSED_MAGIC || !caps)
		return (int32_t)0xC0110001;	/* HIDP_STATUS_INVALID_PREPARSED_DATA */
	memset(caps, 0, sizeof *caps);
	caps->Usage = 1;
	caps->UsagePage = 0xFF00;		/* vendor defined */
	caps->InputReportByteLength = data->input_len;
	caps->OutputReportByteLength = data->output_len;
	return 0x00110000;			/* HIDP_STATUS_SUCCESS */
}

/* ---- user32.dll: device notification registrations ---- */

typedef struct { int used; intptr_t recipient; int32_t devicetype, flags; } registration;
static registration registrations[MAX_NOTIFY];

intptr_t RegisterDeviceNotification(intptr_t recipient, const int32_t *filter, int32_t flags)
{
	intptr_t result = 0;
	int i;
	if (!recipient || !filter || filter[0] < 12) {
		errno = ERROR_INVALID_HANDLE;
		return 0;
	}
	pthread_mutex_lock(&handle_lock);
	for (i = 0; i < MAX_NOTIFY; i++)
		if (!registrations[i].used) {
			registrations[i].used = 1;
			registrations[i].recipient = recipient;
			registrations[i].devicetype = filter[1];
			registrations[i].flags = flags;
			result = i + 1;
			break;
		}
	pthread_mutex_unlock(&handle_lock);
	if (!result)
		errno = ERROR_NOT_ENOUGH_MEMORY;
	return result;
}

int UnregisterDeviceNotification(intptr_t handle)
{
	int ok = 0;
	pthread_mutex_lock(&handle_lock);
	if (handle >= 1 && handle <= MAX_NOTIFY && registrations[handle - 1].used) {
		registrations[handle - 1].used = 0;
		ok = 1;
	}
	pthread_mutex_unlock(&handle_lock);
	if (!ok)
		errno = ERROR_INVALID_HANDLE;
	return ok;
}
