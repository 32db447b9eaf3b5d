/*
 * Stand-in for the native MidedorClientLib that NautilusDiscovery and PathFinderSDK import
 * as "MidedorClientLib.dll" (built here as libMidedorClientLib.so): discovery, open by IP or by
 * MAC, device info, set interface, set factory parameters, reboot and firmware update, with the
 * entry points and Pack=1 structures of NautilusDiscovery's Wrapper_MidedorClient.
 *
 * It talks to the device stand-in (stubs/NautilusDevice) in plain text: a message is "key=value"
 * lines ended by an empty line, the first line being the command; "data_size=N" is followed by N
 * raw bytes. Discovery is one UDP datagram "DISCOVER" sent to MIDEDOR_DISCOVERY_ADDRESS (default
 * the broadcast address); each device answers with its identity. The rest goes over TCP.
 */
#include <arpa/inet.h>
#include <errno.h>
#include <fcntl.h>
#include <netinet/in.h>
#include <poll.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <time.h>
#include <strings.h>
#include <unistd.h>

#define MAX_APP 10
#define MAX_ITF 10
#define DEFAULT_DISCOVERY_MS 1000
#define RC_OK 0
#define RC_ERROR 1
#define RC_NETWORK 2
#define FW_UPDATE_COMPLETED 51
#define ML_ERR_NETWORK 50002

#pragma pack(push, 1)
typedef struct { char ApplicationName[256]; int32_t AppStatus; } AppDesc_T;
typedef struct {
    int32_t struct_size;
    char IP_addr[16], MAC_addr[20], DeviceCode[12], NetBiosName[128];
    int32_t SerialNumber, MachineCode;
    AppDesc_T ApplicationName[MAX_APP];
    int32_t ApplicationCount;
} DiscoveryDev_T;
typedef struct {
    char name[64]; int32_t is_dhcp; char mac_addr[20], ip_addr[16], netmask[16], gateway[16];
    int32_t is_wifi_config_set; char wifi_ssid[32], wifi_passphrase[64]; int32_t wifi_mode, wifi_channel;
} Interfaces_T;
typedef struct {
    char HeadType[16];
    int32_t Width, Height, NativePixelFormat, PixelFormat, FocalLenght_decmm, BestFocus_mm, FNumber_dec, SensorCode;
} DeviceFactoryHeadParm_T;
typedef struct {
    int32_t DeviceSerial; char DeviceCode[16];
    int32_t BoardCode, BoardRevision, BoardSerial, SubBoardCode, SubBoardRevision, SubBoardSerial, HeadNumber;
    DeviceFactoryHeadParm_T HeadInfo[8];
} DeviceFactoryParam_T;
typedef struct { int32_t day, month, year, hour, min, sec, ms; } TDateTime_rev;
typedef struct {
    char BootVersion[64], ImageVersione[64], KernelVersione[64], FileSystemVersione[64], DriverVersion[64];
    int32_t FpgaCount, FpgaVersion[4];
    TDateTime_rev systemTime, localTime;
    char timeZone[64];
    uint32_t uptimeSec;
    DeviceFactoryParam_T FactoryParams;
    Interfaces_T Interfaces[MAX_ITF];
    int32_t Interfaces_count;
} DeviceInfo_T;
typedef struct { int32_t filter, long_value; char string_value[256]; } DiscoveyFilter_T;
typedef struct {
    int32_t struct_size, status, uploaded_size, packet_size, progress_value;
    char progress_string[256];
    int32_t error;
    char error_description[256];
} UpdateInfo_T;
#pragma pack(pop)

enum { FILTER_DEVICE_CODE = 100, FILTER_BOARD_CODE = 200, FILTER_APP_NAME = 300, FILTER_LOOPBACK = 400 };
enum { RES_UPLOAD = 2, RES_IN_PROGRESS = 4, RES_FAILED = 6, RES_DONE = 7 };

static long now_ms(void)
{
    struct timeval tv;
    gettimeofday(&tv, NULL);
    return tv.tv_sec * 1000L + tv.tv_usec / 1000;
}

/* ---- key=value messages ---- */

typedef struct { char *text; char *data; int data_size; } Reply;

static const char *kv(const Reply *r, const char *key)
{
    size_t n = strlen(key);
    for (const char *line = r->text; line && *line; line = strchr(line, '\n') ? strchr(line, '\n') + 1 : NULL)
        if (strncmp(line, key, n) == 0 && line[n] == '=') {
            static __thread char value[1024];
            const char *v = line + n + 1, *end = strchr(v, '\n');
            size_t len = end ? (size_t)(end - v) : strlen(v);
            if (len >= sizeof value) len = sizeof value - 1;
            memcpy(value, v, len);
            value[len] = 0;
            return value;
        }
    return "";
}

static int kv_int(const Reply *r, const char *key) { return atoi(kv(r, key)); }

static void copy_str(char *dst, size_t size, const char *src) { snprintf(dst, size, "%s", src ? src : ""); }

/* Appends "key=value\n" to a growing text. */
typedef struct { char *p; size_t len, cap; } Text;

static void put(Text *t, const char *fmt, ...) __attribute__((format(printf, 2, 3)));
static void put(Text *t, const char *fmt, ...)
{
    va_list ap;
    for (;;) {
        size_t room = t->cap - t->len;
        va_start(ap, fmt);
        int n = vsnprintf(t->p ? t->p + t->len : NULL, t->p ? room : 0, fmt, ap);
        va_end(ap);
        if (t->p && (size_t)n < room) { t->len += n; return; }
        t->cap = (t->cap + n + 1) * 2;
        t->p = realloc(t->p, t->cap);
    }
}

static int write_all(int fd, const char *p, size_t n)
{
    while (n > 0) {
        ssize_t w = send(fd, p, n, MSG_NOSIGNAL);
        if (w < 0 && errno == EINTR) continue;
        if (w <= 0) return 0;
        p += w; n -= (size_t)w;
    }
    return 1;
}

/* poll() that goes on waiting when a signal interrupts it (the runtime uses signals). */
static int wait_for(int fd, short events, int timeout_ms)
{
    long end = now_ms() + timeout_ms;
    for (;;) {
        struct pollfd pfd = { fd, events, 0 };
        long left = end - now_ms();
        int r = poll(&pfd, 1, left > 0 ? (int)left : 0);
        if (r >= 0 || errno != EINTR) return r;
    }
}

static int read_byte(int fd, char *c, int timeout_ms)
{
    if (wait_for(fd, POLLIN, timeout_ms) <= 0) return 0;
    return recv(fd, c, 1, 0) == 1;
}

/* Reads one message (text up to an empty line, then data_size bytes). */
static int read_reply(int fd, Reply *r, int timeout_ms)
{
    Text t = { 0 };
    char c, prev = '\n';
    put(&t, "%s", "");
    for (;;) {
        if (!read_byte(fd, &c, timeout_ms)) { free(t.p); return 0; }
        if (c == '\n' && prev == '\n') break;
        put(&t, "%c", c);
        prev = c;
    }
    r->text = t.p;
    r->data = NULL;
    r->data_size = kv_int(r, "data_size");
    if (r->data_size > 0) {
        r->data = malloc(r->data_size);
        for (int got = 0; got < r->data_size; got++)
            if (!read_byte(fd, r->data + got, timeout_ms)) { free(r->data); free(r->text); return 0; }
    }
    return 1;
}

static void free_reply(Reply *r) { free(r->text); free(r->data); }

/* ---- filling the structures from a device's keys ---- */

static void fill_device(const Reply *r, DiscoveryDev_T *d)
{
    memset(d, 0, sizeof *d);
    d->struct_size = sizeof *d;
    copy_str(d->IP_addr, sizeof d->IP_addr, kv(r, "ip"));
    copy_str(d->MAC_addr, sizeof d->MAC_addr, kv(r, "mac"));
    copy_str(d->DeviceCode, sizeof d->DeviceCode, kv(r, "device_code"));
    copy_str(d->NetBiosName, sizeof d->NetBiosName, kv(r, "netbios"));
    d->SerialNumber = kv_int(r, "serial");
    d->MachineCode = kv_int(r, "machine_code");
    char apps[1024], statuses[1024];
    copy_str(apps, sizeof apps, kv(r, "app"));
    copy_str(statuses, sizeof statuses, kv(r, "app_status"));
    char *s1, *s2, *name = strtok_r(apps, ",", &s1), *status = strtok_r(statuses, ",", &s2);
    for (; name && d->ApplicationCount < MAX_APP; name = strtok_r(NULL, ",", &s1)) {
        AppDesc_T *a = &d->ApplicationName[d->ApplicationCount++];
        copy_str(a->ApplicationName, sizeof a->ApplicationName, name);
        a->AppStatus = status ? atoi(status) : 0;
        if (status) status = strtok_r(NULL, ",", &s2);
    }
}

static void fill_factory(const Reply *r, DeviceFactoryParam_T *f)
{
    char key[64];
    f->DeviceSerial = kv_int(r, "factory.DeviceSerial");
    copy_str(f->DeviceCode, sizeof f->DeviceCode, kv(r, "factory.DeviceCode"));
    f->BoardCode = kv_int(r, "factory.BoardCode");
    f->BoardRevision = kv_int(r, "factory.BoardRevision");
    f->BoardSerial = kv_int(r, "factory.BoardSerial");
    f->SubBoardCode = kv_int(r, "factory.SubBoardCode");
    f->SubBoardRevision = kv_int(r, "factory.SubBoardRevision");
    f->SubBoardSerial = kv_int(r, "factory.SubBoardSerial");
    f->HeadNumber = kv_int(r, "factory.HeadNumber");
    for (int i = 0; i < 8; i++) {
        DeviceFactoryHeadParm_T *h = &f->HeadInfo[i];
#define HEAD(field) (snprintf(key, sizeof key, "factory.Head%d." #field, i), kv_int(r, key))
        snprintf(key, sizeof key, "factory.Head%d.HeadType", i);
        copy_str(h->HeadType, sizeof h->HeadType, kv(r, key));
        h->Width = HEAD(Width); h->Height = HEAD(Height); h->NativePixelFormat = HEAD(NativePixelFormat);
        h->PixelFormat = HEAD(PixelFormat); h->FocalLenght_decmm = HEAD(FocalLenght_decmm);
        h->BestFocus_mm = HEAD(BestFocus_mm); h->FNumber_dec = HEAD(FNumber_dec); h->SensorCode = HEAD(SensorCode);
#undef HEAD
    }
}

static void fill_time(TDateTime_rev *t, time_t when, int local)
{
    struct tm tm;
    if (local) localtime_r(&when, &tm); else gmtime_r(&when, &tm);
    t->day = tm.tm_mday; t->month = tm.tm_mon + 1; t->year = tm.tm_year + 1900;
    t->hour = tm.tm_hour; t->min = tm.tm_min; t->sec = tm.tm_sec; t->ms = 0;
}

static void fill_info(const Reply *r, DeviceInfo_T *info)
{
    char key[96], list[1024];
    memset(info, 0, sizeof *info);
    copy_str(info->BootVersion, 64, kv(r, "boot_version"));
    copy_str(info->ImageVersione, 64, kv(r, "image_version"));
    copy_str(info->KernelVersione, 64, kv(r, "kernel_version"));
    copy_str(info->FileSystemVersione, 64, kv(r, "filesystem_version"));
    copy_str(info->DriverVersion, 64, kv(r, "driver_version"));
    copy_str(list, sizeof list, kv(r, "fpga"));
    char *save;
    for (char *v = strtok_r(list, ",", &save); v && info->FpgaCount < 4; v = strtok_r(NULL, ",", &save))
        info->FpgaVersion[info->FpgaCount++] = atoi(v);
    time_t now = time(NULL);
    fill_time(&info->systemTime, now, 0);
    fill_time(&info->localTime, now, 1);
    copy_str(info->timeZone, 64, kv(r, "time_zone"));
    info->uptimeSec = (uint32_t)kv_int(r, "uptime");
    fill_factory(r, &info->FactoryParams);
    copy_str(list, sizeof list, kv(r, "interfaces"));
    for (char *name = strtok_r(list, ",", &save); name && info->Interfaces_count < MAX_ITF; name = strtok_r(NULL, ",", &save)) {
        Interfaces_T *i = &info->Interfaces[info->Interfaces_count++];
#define ITF(field) (snprintf(key, sizeof key, "%s." field, name), kv(r, key))
        copy_str(i->name, sizeof i->name, name);
        i->is_dhcp = atoi(ITF("dhcp"));
        copy_str(i->mac_addr, sizeof i->mac_addr, ITF("mac"));
        copy_str(i->ip_addr, sizeof i->ip_addr, ITF("ip"));
        copy_str(i->netmask, sizeof i->netmask, ITF("netmask"));
        copy_str(i->gateway, sizeof i->gateway, ITF("gateway"));
        i->is_wifi_config_set = atoi(ITF("wifi"));
        copy_str(i->wifi_ssid, sizeof i->wifi_ssid, ITF("ssid"));
        copy_str(i->wifi_passphrase, sizeof i->wifi_passphrase, ITF("passphrase"));
        i->wifi_mode = atoi(ITF("wifi_mode"));
        i->wifi_channel = atoi(ITF("wifi_channel"));
#undef ITF
    }
}

/* ---- connections ---- */

typedef struct { int fd; int timeout_ms; } Client;

static int tcp_connect(const char *localIP, const char *ip, int port, int timeout_ms)
{
    struct sockaddr_in sa = { 0 };
    sa.sin_family = AF_INET;
    sa.sin_port = htons((uint16_t)port);
    if (!ip || inet_pton(AF_INET, ip, &sa.sin_addr) != 1) return -1;
    int fd = socket(AF_INET, SOCK_STREAM, 0);
    if (fd < 0) return -1;
    struct sockaddr_in local = { 0 };
    local.sin_family = AF_INET;
    if (localIP && inet_pton(AF_INET, localIP, &local.sin_addr) == 1 && local.sin_addr.s_addr != INADDR_ANY)
        bind(fd, (struct sockaddr *)&local, sizeof local);
    int flags = fcntl(fd, F_GETFL, 0);
    fcntl(fd, F_SETFL, flags | O_NONBLOCK);
    int rc = connect(fd, (struct sockaddr *)&sa, sizeof sa);
    if (rc != 0 && errno == EINPROGRESS) {
        int err = 0;
        socklen_t len = sizeof err;
        if (wait_for(fd, POLLOUT, timeout_ms > 0 ? timeout_ms : 3000) == 1 && getsockopt(fd, SOL_SOCKET, SO_ERROR, &err, &len) == 0 && err == 0)
            rc = 0;
    }
    fcntl(fd, F_SETFL, flags);
    if (rc != 0) { close(fd); return -1; }
    return fd;
}

static Client *open_client(const char *localIP, const char *ip, int port, int timeout_ms)
{
    int fd = tcp_connect(localIP, ip, port, timeout_ms);
    if (fd < 0) return NULL;
    Client *c = calloc(1, sizeof(Client));
    c->fd = fd;
    c->timeout_ms = timeout_ms > 0 ? timeout_ms : 3000;
    return c;
}

/* Sends a request and reads the reply; returns the device's result (or RC_NETWORK). */
static int request(Client *c, const Text *req, const void *data, int data_size, Reply *r, int32_t *camera_error)
{
    if (camera_error) *camera_error = 0;
    if (!c) { if (camera_error) *camera_error = ML_ERR_NETWORK; return RC_NETWORK; }
    if (!write_all(c->fd, req->p, req->len) || (data_size > 0 && !write_all(c->fd, data, data_size)) ||
        !read_reply(c->fd, r, c->timeout_ms)) {
        if (camera_error) *camera_error = ML_ERR_NETWORK;
        return RC_NETWORK;
    }
    if (camera_error) *camera_error = kv_int(r, "camera_error");
    return kv_int(r, "result");
}

void *MidedorClient_OpenTCP(const char *localIP, const char *remoteIP, int remotePort, int timeout_ms, uint32_t keepAlive)
{
    (void)keepAlive;
    return open_client(localIP, remoteIP, remotePort, timeout_ms);
}

void *MidedorClient_OpenUDP(const char *localIP, const char *remoteIP, int remotePort, int timeout_ms, uint32_t keepAlive)
{
    (void)keepAlive;
    return open_client(localIP, remoteIP, remotePort, timeout_ms);
}

int32_t MidedorClient_Close(void **client)
{
    if (!client || !*client) return RC_ERROR;
    Client *c = *client;
    close(c->fd);
    free(c);
    *client = NULL;
    return RC_OK;
}

int32_t MidedorClient_Reboot(void *client, int32_t safeboot, int32_t commit, int32_t *camera_error)
{
    Text t = { 0 };
    Reply r = { 0 };
    put(&t, "REBOOT\nsafeboot=%d\ncommit=%d\n\n", safeboot, commit);
    int rc = request(client, &t, NULL, 0, &r, camera_error);
    free(t.p);
    free_reply(&r);
    return rc;
}

int32_t MidedorClient_GetDeviceInfo(void *client, DiscoveryDev_T *device, DeviceInfo_T *info, int32_t *camera_error)
{
    Text t = { 0 };
    Reply r = { 0 };
    put(&t, "INFO\n\n");
    int rc = request(client, &t, NULL, 0, &r, camera_error);
    if (rc == RC_OK) {
        fill_device(&r, device);
        fill_info(&r, info);
    }
    free(t.p);
    free_reply(&r);
    return rc;
}

int32_t MidedorClient_SetInterface(void *client, const Interfaces_T *i, int32_t *camera_error)
{
    Text t = { 0 };
    Reply r = { 0 };
    put(&t, "SET_INTERFACE\nname=%.64s\ndhcp=%d\nmac=%.20s\nip=%.16s\nnetmask=%.16s\ngateway=%.16s\nwifi=%d\nssid=%.32s\npassphrase=%.64s\nwifi_mode=%d\nwifi_channel=%d\n\n",
        i->name, i->is_dhcp, i->mac_addr, i->ip_addr, i->netmask, i->gateway, i->is_wifi_config_set,
        i->wifi_ssid, i->wifi_passphrase, i->wifi_mode, i->wifi_channel);
    int rc = request(client, &t, NULL, 0, &r, camera_error);
    free(t.p);
    free_reply(&r);
    return rc;
}

int32_t MidedorClient_SetFactoryParameter(void *client, const DeviceFactoryParam_T *f, int32_t *camera_error)
{
    Text t = { 0 };
    Reply r = { 0 };
    put(&t, "SET_FACTORY\nfactory.DeviceSerial=%d\nfactory.DeviceCode=%.16s\nfactory.BoardCode=%d\nfactory.BoardRevision=%d\n"
        "factory.BoardSerial=%d\nfactory.SubBoardCode=%d\nfactory.SubBoardRevision=%d\nfactory.SubBoardSerial=%d\nfactory.HeadNumber=%d\n",
        f->DeviceSerial, f->DeviceCode, f->BoardCode, f->BoardRevision, f->BoardSerial, f->SubBoardCode,
        f->SubBoardRevision, f->SubBoardSerial, f->HeadNumber);
    for (int n = 0; n < 8; n++) {
        const DeviceFactoryHeadParm_T *h = &f->HeadInfo[n];
        put(&t, "factory.Head%d.HeadType=%.16s\nfactory.Head%d.Width=%d\nfactory.Head%d.Height=%d\nfactory.Head%d.NativePixelFormat=%d\n"
            "factory.Head%d.PixelFormat=%d\nfactory.Head%d.FocalLenght_decmm=%d\nfactory.Head%d.BestFocus_mm=%d\n"
            "factory.Head%d.FNumber_dec=%d\nfactory.Head%d.SensorCode=%d\n",
            n, h->HeadType, n, h->Width, n, h->Height, n, h->NativePixelFormat, n, h->PixelFormat,
            n, h->FocalLenght_decmm, n, h->BestFocus_mm, n, h->FNumber_dec, n, h->SensorCode);
    }
    put(&t, "\n");
    int rc = request(client, &t, NULL, 0, &r, camera_error);
    free(t.p);
    free_reply(&r);
    return rc;
}

/* ---- discovery ---- */

static const char *discovery_address(void)
{
    const char *a = getenv("MIDEDOR_DISCOVERY_ADDRESS");
    return a && *a ? a : "255.255.255.255";
}

static int udp_socket(const char *localIP)
{
    int fd = socket(AF_INET, SOCK_DGRAM, 0);
    if (fd < 0) return -1;
    int one = 1;
    setsockopt(fd, SOL_SOCKET, SO_BROADCAST, &one, sizeof one);
    struct sockaddr_in local = { 0 };
    local.sin_family = AF_INET;
    if (localIP) inet_pton(AF_INET, localIP, &local.sin_addr);
    if (bind(fd, (struct sockaddr *)&local, sizeof local) != 0) { close(fd); return -1; }
    return fd;
}

static int send_datagram(int fd, int port, const char *text)
{
    struct sockaddr_in to = { 0 };
    to.sin_family = AF_INET;
    to.sin_port = htons((uint16_t)port);
    if (inet_pton(AF_INET, discovery_address(), &to.sin_addr) != 1) return 0;
    return sendto(fd, text, strlen(text), 0, (struct sockaddr *)&to, sizeof to) >= 0;
}


static int passes(const DiscoveryDev_T *d, const Reply *r, const DiscoveyFilter_T *filters, int count)
{
    for (int i = 0; i < count; i++) {
        const DiscoveyFilter_T *f = &filters[i];
        if (f->filter == FILTER_APP_NAME) {
            int any = 0;
            for (int a = 0; a < d->ApplicationCount; a++)
                if (strstr(d->ApplicationName[a].ApplicationName, f->string_value)) any = 1;
            if (!any) return 0;
        } else if (f->filter == FILTER_DEVICE_CODE) {
            if (strcmp(d->DeviceCode, f->string_value) != 0) return 0;
        } else if (f->filter == FILTER_BOARD_CODE) {
            if (kv_int(r, "factory.BoardCode") != f->long_value) return 0;
        } else if (f->filter == FILTER_LOOPBACK) {
            if (!f->long_value && strncmp(d->IP_addr, "127.", 4) == 0) return 0;
        }
    }
    return 1;
}

int32_t MidedorClient_Discovery(const char *localIP, int32_t remotePort, int32_t timeout_ms, DiscoveryDev_T *devices,
                                int32_t devices_size, int32_t *devices_found, const DiscoveyFilter_T *filters, int32_t filters_used)
{
    *devices_found = 0;
    int fd = udp_socket(localIP);
    if (fd < 0) return RC_NETWORK;
    if (!send_datagram(fd, remotePort, "DISCOVER\n\n")) { close(fd); return RC_NETWORK; }
    long end = now_ms() + (timeout_ms > 0 ? timeout_ms : DEFAULT_DISCOVERY_MS);
    char buf[65536];
    for (long left; (left = end - now_ms()) > 0;) {
        if (wait_for(fd, POLLIN, (int)left) <= 0) break;
        ssize_t n = recv(fd, buf, sizeof buf - 1, 0);
        if (n <= 0) continue;
        buf[n] = 0;
        Reply r = { buf, NULL, 0 };
        DiscoveryDev_T d;
        fill_device(&r, &d);
        if (!passes(&d, &r, filters, filters_used)) continue;
        if (*devices_found < devices_size) devices[*devices_found] = d;
        (*devices_found)++;
    }
    close(fd);
    return RC_OK;
}

/* Opens the device with this MAC address, found by a discovery. */
void *MidedorClient_OpenSingleMAC(const char *localIP, int remotePort, const char *mac, int timeout_ms)
{
    DiscoveryDev_T found[32];
    int32_t count = 0;
    if (!mac || MidedorClient_Discovery(localIP, remotePort, DEFAULT_DISCOVERY_MS, found, 32, &count, NULL, 0) != RC_OK)
        return NULL;
    for (int i = 0; i < count && i < 32; i++)
        if (strcasecmp(found[i].MAC_addr, mac) == 0)
            return open_client(localIP, found[i].IP_addr, remotePort, timeout_ms);
    return NULL;
}

int32_t MidedorClient_NotifyAppStatus(int32_t remotePort, const char *name, const char *shortName, int32_t status)
{
    char text[1024];
    snprintf(text, sizeof text, "NOTIFY\napp=%s\nshort=%s\napp_status=%d\n\n", name ? name : "", shortName ? shortName : "", status);
    int fd = udp_socket(NULL);
    if (fd < 0) return RC_NETWORK;
    int ok = send_datagram(fd, remotePort, text);
    close(fd);
    return ok ? RC_OK : RC_NETWORK;
}

/* ---- firmware update ---- */

typedef struct {
    pthread_t thread;
    pthread_mutex_t lock;
    Client *client;
    char *file;
    int size, keep;
    UpdateInfo_T info;
    int fresh, finished, reported_end;
} Update;

static void update_set(Update *u, int status, int progress, const char *text, int error, const char *error_text)
{
    pthread_mutex_lock(&u->lock);
    u->info.status = status;
    if (progress > u->info.progress_value) u->info.progress_value = progress;
    copy_str(u->info.progress_string, sizeof u->info.progress_string, text);
    u->info.error = error;
    copy_str(u->info.error_description, sizeof u->info.error_description, error_text);
    u->fresh = 1;
    pthread_mutex_unlock(&u->lock);
}

/* Sends the file, then relays the device's progress messages until it reports the end. */
static void *update_run(void *arg)
{
    Update *u = arg;
    Text t = { 0 };
    put(&t, "UPDATE\nkeep=%d\ndata_size=%d\n\n", u->keep, u->size);
    update_set(u, RES_UPLOAD, 0, "uploading", 0, "");
    int ok = write_all(u->client->fd, t.p, t.len) && (u->size == 0 || write_all(u->client->fd, u->file, u->size));
    free(t.p);
    pthread_mutex_lock(&u->lock);
    u->info.uploaded_size = ok ? u->size : 0;
    u->info.packet_size = ok ? u->size : 0;
    pthread_mutex_unlock(&u->lock);
    while (ok) {
        Reply r = { 0 };
        if (!read_reply(u->client->fd, &r, 30000)) { ok = 0; break; }
        int status = kv_int(&r, "status");
        char text[256];
        copy_str(text, sizeof text, kv(&r, "text"));
        update_set(u, status, kv_int(&r, "progress"), text, kv_int(&r, "error"), kv(&r, "error_description"));
        free_reply(&r);
        if (status == RES_DONE || status == RES_FAILED) break;
    }
    if (!ok) update_set(u, RES_FAILED, 0, "", ML_ERR_NETWORK, "connection to the device lost");
    pthread_mutex_lock(&u->lock);
    u->finished = 1;
    pthread_mutex_unlock(&u->lock);
    return NULL;
}

static void *update_start(const char *localIP, const char *remoteIP, int32_t port, int32_t timeout_ms,
                          const void *gpg, int32_t size, int keep)
{
    if (size < 0 || (size > 0 && !gpg)) return NULL;
    Client *c = open_client(localIP, remoteIP, port, timeout_ms);
    if (!c) return NULL;
    Update *u = calloc(1, sizeof(Update));
    u->client = c;
    u->size = size;
    u->keep = keep;
    u->file = malloc(size > 0 ? size : 1);
    if (size > 0) memcpy(u->file, gpg, size);
    u->info.struct_size = sizeof u->info;
    pthread_mutex_init(&u->lock, NULL);
    pthread_create(&u->thread, NULL, update_run, u);
    return u;
}

void *MidedorClientUpdate_Start(const char *localIP, const char *remoteIP, int32_t port, int32_t timeout_ms,
                                const char *workdir, const void *gpg, int32_t size)
{
    (void)workdir;
    return update_start(localIP, remoteIP, port, timeout_ms, gpg, size, 1);
}

void *MidedorClientUpdate_Start2(const char *localIP, const char *remoteIP, int32_t port, int32_t timeout_ms,
                                 const char *workdir, const void *gpg, int32_t size, int32_t keep)
{
    (void)workdir;
    return update_start(localIP, remoteIP, port, timeout_ms, gpg, size, keep);
}

/* 0 with the current progress (its text only when new), then 51 once the update has ended. */
int32_t MidedorClientUpdate_GetProgress(void *handle, UpdateInfo_T *info)
{
    Update *u = handle;
    if (!u) return RC_ERROR;
    pthread_mutex_lock(&u->lock);
    int rc = RC_OK;
    if (u->finished && !u->fresh) rc = FW_UPDATE_COMPLETED;
    else {
        *info = u->info;
        if (!u->fresh) info->progress_string[0] = 0;
        u->fresh = 0;
    }
    pthread_mutex_unlock(&u->lock);
    return rc;
}

int32_t MidedorClientUpdate_Destroy(void **handle)
{
    if (!handle || !*handle) return RC_ERROR;
    Update *u = *handle;
    pthread_join(u->thread, NULL);
    MidedorClient_Close((void **)&u->client);
    pthread_mutex_destroy(&u->lock);
    free(u->file);
    free(u);
    *handle = NULL;
    return RC_OK;
}
