/*
 * Stand-in for the native CommunicationMaster library that Ralvinex.NTCP imports as
 * "CommunicationMaster.dll" (built here as libCommunicationMaster.so).
 * Only the entry points Ralvinex.NTCP declares, with its C# signatures (Cdecl, strings as UTF-8, bool as int).
 *
 * A message is kept in its wire form, one growable block:
 *   header  int32 total size, int32 command code, uint32 var-field mask, uint32 var fields[6]
 *   fields  int32 code, int32 type, int32 size, data padded to 4 bytes
 * A code may be added many times; getters read the index-th field with that code.
 * Sub-buffer fields hold a whole message in that same form. Image fields hold a 16-byte header
 * (width, height, bytes per pixel, step) and then the pixels.
 * Transport: TCP, one connection per socket; a message travels as its block. An events socket
 * first sends a subscription message (command 0, field 1 = the filter: command codes separated by
 * commas, empty for all) and then receives the messages the device publishes.
 */
#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

enum { OK = 0, ERR_GENERIC = 1, ERR_NULL_POINTER = 2, ERR_MALLOC = 3, ERR_INVALID_PARAMETER = 5,
       ERR_PARAMETER_CODE_NOT_FOUND = 8, ERR_BUFFER_TOO_SMALL = 10, ERR_SOCKET_GENERIC = 14,
       ERR_SOCKET_TIMEOUT = 15, ERR_SOCKET_CLOSED = 16, ERR_INVALID_IP = 18 };
enum { T_LONG = 1, T_LONG64, T_FLOAT, T_DOUBLE, T_STRING, T_BUFFER, T_IMAGE, T_SUBBUFFER };

#define HEADER_SIZE 36
#define VAR_FIRST 0x0A00
#define VAR_COUNT 6
#define FIELD_HEADER 12

typedef struct {
    unsigned char *data;
    int len, cap;
    int recv_limit;
} Message;

typedef struct {
    char address[64];
    uint16_t port;
} Host;

typedef struct {
    int fd;
    char filter[1024];
} Socket;

static int rd32(const unsigned char *p) { int v; memcpy(&v, p, 4); return v; }
static void wr32(unsigned char *p, int v) { memcpy(p, &v, 4); }

static int msg_reserve(Message *m, int more)
{
    if (m->len + more <= m->cap) return 1;
    int cap = m->cap * 2;
    if (cap < m->len + more) cap = m->len + more;
    unsigned char *d = realloc(m->data, cap);
    if (!d) return 0;
    m->data = d;
    m->cap = cap;
    return 1;
}

static Message *msg_new(int size)
{
    Message *m = calloc(1, sizeof(Message));
    if (!m) return NULL;
    m->cap = size > HEADER_SIZE ? size : 1024;
    m->data = calloc(1, m->cap);
    if (!m->data) { free(m); return NULL; }
    m->len = HEADER_SIZE;
    m->recv_limit = size;
    wr32(m->data, HEADER_SIZE);
    return m;
}

/* Appends a field with the given payload (head, then body) and returns a pointer to its data. */
static unsigned char *add_field(Message *m, int code, int type, const void *head, int head_size,
                                const void *body, int body_size)
{
    if (!m) return NULL;
    int size = head_size + body_size;
    int padded = (size + 3) & ~3;
    if (!msg_reserve(m, FIELD_HEADER + padded)) return NULL;
    unsigned char *p = m->data + m->len;
    wr32(p, code);
    wr32(p + 4, type);
    wr32(p + 8, size);
    if (head_size) memcpy(p + FIELD_HEADER, head, head_size);
    if (body_size) {
        if (body) memcpy(p + FIELD_HEADER + head_size, body, body_size);
        else memset(p + FIELD_HEADER + head_size, 0, body_size);
    }
    memset(p + FIELD_HEADER + size, 0, padded - size);
    m->len += FIELD_HEADER + padded;
    wr32(m->data, m->len);
    return p + FIELD_HEADER;
}

/* Finds the index-th field with this code; returns its data, type and size. */
static unsigned char *find_field(Message *m, int code, int index, int *type, int *size)
{
    if (!m || index < 0) return NULL;
    int pos = HEADER_SIZE;
    while (pos + FIELD_HEADER <= m->len) {
        unsigned char *p = m->data + pos;
        int c = rd32(p), t = rd32(p + 4), s = rd32(p + 8);
        if (s < 0 || pos + FIELD_HEADER + s > m->len) return NULL;
        if (c == code && index-- == 0) {
            *type = t;
            *size = s;
            return p + FIELD_HEADER;
        }
        pos += FIELD_HEADER + ((s + 3) & ~3);
    }
    return NULL;
}

/* ---- buffers ---- */

void *NTCP_allocBuffer(int size) { return msg_new(size); }
void *NTCP_allocSubBuffer(int size) { return msg_new(size); }

void *NTCP_createSubBuffer(void *parent, const void *data, int size)
{
    (void)parent;
    if (!data || size < HEADER_SIZE) return NULL;
    Message *m = msg_new(size);
    if (!m) return NULL;
    memcpy(m->data, data, size);
    m->len = size;
    wr32(m->data, size);
    return m;
}

int NTCP_freeBuffer(void *buffer)
{
    Message *m = buffer;
    if (!m) return ERR_NULL_POINTER;
    free(m->data);
    free(m);
    return OK;
}

int NTCP_setRecvBuffr(void *buffer, int size)
{
    Message *m = buffer;
    if (!m) return ERR_NULL_POINTER;
    m->recv_limit = size;
    return OK;
}

int NTCP_setLong(void *b, int code, int32_t v) { return add_field(b, code, T_LONG, &v, 4, NULL, 0) ? OK : ERR_NULL_POINTER; }
int NTCP_setLong64(void *b, int code, int64_t v) { return add_field(b, code, T_LONG64, &v, 8, NULL, 0) ? OK : ERR_NULL_POINTER; }
int NTCP_setFloat(void *b, int code, float v) { return add_field(b, code, T_FLOAT, &v, 4, NULL, 0) ? OK : ERR_NULL_POINTER; }
int NTCP_setDouble(void *b, int code, double v) { return add_field(b, code, T_DOUBLE, &v, 8, NULL, 0) ? OK : ERR_NULL_POINTER; }

int NTCP_setString(void *b, int code, const char *v)
{
    if (!v) v = "";
    return add_field(b, code, T_STRING, v, (int)strlen(v), NULL, 0) ? OK : ERR_NULL_POINTER;
}

int NTCP_setBuffer(void *b, int code, const void *v, int size)
{
    if (size < 0 || (size > 0 && !v)) return ERR_INVALID_PARAMETER;
    return add_field(b, code, T_BUFFER, v, size, NULL, 0) ? OK : ERR_NULL_POINTER;
}

/* The sub-buffer is copied: its caller frees it right after. */
int NTCP_setSubBuffer(void *b, int code, void *sub)
{
    Message *s = sub;
    if (!s) return ERR_NULL_POINTER;
    return add_field(b, code, T_SUBBUFFER, s->data, s->len, NULL, 0) ? OK : ERR_NULL_POINTER;
}

int NTCP_setImage(void *b, int code, int width, int height, int bpp, const void *data)
{
    if (width < 0 || height < 0 || bpp < 0) return ERR_INVALID_PARAMETER;
    int32_t head[4] = { width, height, bpp, width * bpp };
    return add_field(b, code, T_IMAGE, head, 16, data, height * width * bpp) ? OK : ERR_NULL_POINTER;
}

int NTCP_setError(void *buffer, int error)
{
    Message *m = buffer;
    if (!m) return ERR_NULL_POINTER;
    wr32(m->data + 8, rd32(m->data + 8) | 4);
    wr32(m->data + 12 + 2 * 4, error);
    return OK;
}

int NTCP_searchCode(void *buffer, int code, int value)
{
    int type, size;
    for (int i = 0;; i++) {
        unsigned char *p = find_field(buffer, code, i, &type, &size);
        if (!p) return -1;
        if (type == T_LONG && rd32(p) == value) return i;
    }
}

int NTCP_getLong(void *b, int code, int index, int32_t *value)
{
    int type, size;
    unsigned char *p = find_field(b, code, index, &type, &size);
    if (!p) return ERR_PARAMETER_CODE_NOT_FOUND;
    if (type == T_LONG) { memcpy(value, p, 4); return OK; }
    if (type == T_LONG64) { int64_t v; memcpy(&v, p, 8); *value = (int32_t)v; return OK; }
    return ERR_INVALID_PARAMETER;
}

int NTCP_getLong64(void *b, int code, int index, int64_t *value)
{
    int type, size;
    unsigned char *p = find_field(b, code, index, &type, &size);
    if (!p) return ERR_PARAMETER_CODE_NOT_FOUND;
    if (type == T_LONG64) { memcpy(value, p, 8); return OK; }
    if (type == T_LONG) { *value = rd32(p); return OK; }
    return ERR_INVALID_PARAMETER;
}

int NTCP_getFloat(void *b, int code, int index, float *value)
{
    int type, size;
    unsigned char *p = find_field(b, code, index, &type, &size);
    if (!p) return ERR_PARAMETER_CODE_NOT_FOUND;
    if (type == T_FLOAT) { memcpy(value, p, 4); return OK; }
    if (type == T_DOUBLE) { double v; memcpy(&v, p, 8); *value = (float)v; return OK; }
    return ERR_INVALID_PARAMETER;
}

int NTCP_getDouble(void *b, int code, int index, double *value)
{
    int type, size;
    unsigned char *p = find_field(b, code, index, &type, &size);
    if (!p) return ERR_PARAMETER_CODE_NOT_FOUND;
    if (type == T_DOUBLE) { memcpy(value, p, 8); return OK; }
    if (type == T_FLOAT) { float v; memcpy(&v, p, 4); *value = v; return OK; }
    return ERR_INVALID_PARAMETER;
}

/* Copies the text and its terminator; a buffer too small gives minus the size needed. */
int NTCP_getString(void *b, int code, int index, char *value, int size)
{
    int type, len;
    unsigned char *p = find_field(b, code, index, &type, &len);
    if (!p) return ERR_PARAMETER_CODE_NOT_FOUND;
    if (type != T_STRING && type != T_BUFFER) return ERR_INVALID_PARAMETER;
    if (!value || size < len + 1) return -(len + 1);
    memcpy(value, p, len);
    value[len] = 0;
    return OK;
}

int NTCP_getBuffer(void *b, int code, int index, void *data, int size, int *written)
{
    int type, len;
    unsigned char *p = find_field(b, code, index, &type, &len);
    *written = 0;
    if (!p) return ERR_PARAMETER_CODE_NOT_FOUND;
    int n = len < size ? len : size;
    if (n > 0) memcpy(data, p, n);
    *written = n;
    return OK;
}

/* The pointer stays valid until the message is freed or written to. */
int NTCP_getBufferPtr(void *b, int code, int index, void **data, int *written)
{
    int type, len;
    unsigned char *p = find_field(b, code, index, &type, &len);
    *data = NULL;
    *written = 0;
    if (!p) return ERR_PARAMETER_CODE_NOT_FOUND;
    *data = p;
    *written = len;
    return OK;
}

int NTCP_getCommandCode(void *buffer, int *command)
{
    Message *m = buffer;
    if (!m) return ERR_NULL_POINTER;
    *command = rd32(m->data + 4);
    return OK;
}

/* The application is the high half of the command code (0x3 for the Nautilus commands). */
int NTCP_getApplicationCode(void *buffer, int *application)
{
    Message *m = buffer;
    if (!m) return ERR_NULL_POINTER;
    *application = (int)((uint32_t)rd32(m->data + 4) >> 16);
    return OK;
}

int NTCP_setCommandCode(void *buffer, int command)
{
    Message *m = buffer;
    if (!m) return ERR_NULL_POINTER;
    wr32(m->data + 4, command);
    return OK;
}

int NTCP_setFieldID(void *buffer, int id, uint32_t value)
{
    Message *m = buffer;
    if (!m) return ERR_NULL_POINTER;
    if (id < VAR_FIRST || id >= VAR_FIRST + VAR_COUNT) return ERR_INVALID_PARAMETER;
    int i = id - VAR_FIRST;
    wr32(m->data + 8, rd32(m->data + 8) | (1 << i));
    wr32(m->data + 12 + 4 * i, (int)value);
    return OK;
}

int NTCP_getFieldID(void *buffer, int id, uint32_t *value)
{
    Message *m = buffer;
    if (!m) return ERR_NULL_POINTER;
    if (id < VAR_FIRST || id >= VAR_FIRST + VAR_COUNT) return ERR_INVALID_PARAMETER;
    int i = id - VAR_FIRST;
    if (!(rd32(m->data + 8) & (1 << i))) return ERR_PARAMETER_CODE_NOT_FOUND;
    *value = (uint32_t)rd32(m->data + 12 + 4 * i);
    return OK;
}

int NTCP_logMessage(const char *message)
{
    fprintf(stderr, "NTCP: %s\n", message ? message : "");
    return OK;
}

/* ---- transport ---- */

static Host *host_new(const char *address, uint16_t port)
{
    struct in_addr a;
    if (!address || inet_pton(AF_INET, address, &a) != 1) return NULL;
    Host *h = calloc(1, sizeof(Host));
    if (!h) return NULL;
    snprintf(h->address, sizeof h->address, "%s", address);
    h->port = port;
    return h;
}

void *NTCP_clientConnect(const char *address, uint16_t port) { return host_new(address, port); }
void *NTCP_eventsConnect(const char *address, uint16_t port) { return host_new(address, port); }

int NTCP_disconnect(void *host)
{
    free(host);
    return OK;
}

void NTCP_serverStop(void) {}

static int write_all(int fd, const unsigned char *p, int n)
{
    while (n > 0) {
        ssize_t w = send(fd, p, n, MSG_NOSIGNAL);
        if (w < 0 && errno == EINTR) continue;
        if (w <= 0) return 0;
        p += w;
        n -= (int)w;
    }
    return 1;
}

/* Reads n bytes, waiting at most timeout_ms for each piece; returns OK, timeout or closed. */
static int read_all(int fd, unsigned char *p, int n, int timeout_ms)
{
    while (n > 0) {
        struct pollfd pfd = { fd, POLLIN, 0 };
        int r = poll(&pfd, 1, timeout_ms < 0 ? -1 : timeout_ms);
        if (r < 0 && errno == EINTR) continue;
        if (r == 0) return ERR_SOCKET_TIMEOUT;
        if (r < 0) return ERR_SOCKET_CLOSED;
        ssize_t got = recv(fd, p, n, 0);
        if (got < 0 && errno == EINTR) continue;
        if (got <= 0) return ERR_SOCKET_CLOSED;
        p += got;
        n -= (int)got;
    }
    return OK;
}

static int send_subscription(Socket *s)
{
    Message *m = msg_new(1024);
    if (!m) return ERR_MALLOC;
    NTCP_setString(m, 1, s->filter);
    int ok = write_all(s->fd, m->data, m->len);
    NTCP_freeBuffer(m);
    return ok ? OK : ERR_SOCKET_CLOSED;
}

static Socket *socket_open(Host *h)
{
    if (!h) return NULL;
    int fd = socket(AF_INET, SOCK_STREAM, 0);
    if (fd < 0) return NULL;
    struct sockaddr_in sa;
    memset(&sa, 0, sizeof sa);
    sa.sin_family = AF_INET;
    sa.sin_port = htons(h->port);
    inet_pton(AF_INET, h->address, &sa.sin_addr);
    if (connect(fd, (struct sockaddr *)&sa, sizeof sa) != 0) {
        close(fd);
        return NULL;
    }
    int one = 1;
    setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
    Socket *s = calloc(1, sizeof(Socket));
    if (!s) { close(fd); return NULL; }
    s->fd = fd;
    return s;
}

void *NTCP_getSocket(void *host, int async)
{
    (void)async;
    return socket_open(host);
}

void *NTCP_getListener(void *host, int queueSize, const char *filter)
{
    (void)queueSize;
    Socket *s = socket_open(host);
    if (!s) return NULL;
    snprintf(s->filter, sizeof s->filter, "%s", filter ? filter : "");
    if (send_subscription(s) != OK) {
        close(s->fd);
        free(s);
        return NULL;
    }
    return s;
}

void NTCP_closeSocket(void *sock)
{
    Socket *s = sock;
    if (!s) return;
    close(s->fd);
    free(s);
}

int NTCP_addFilter(void *sock, const char *filter)
{
    Socket *s = sock;
    if (!s || !filter) return ERR_NULL_POINTER;
    size_t used = strlen(s->filter);
    if (used + strlen(filter) + 2 > sizeof s->filter) return ERR_BUFFER_TOO_SMALL;
    if (used) strcat(s->filter, ",");
    strcat(s->filter, filter);
    return send_subscription(s);
}

int NTCP_removeFilter(void *sock, const char *filter)
{
    Socket *s = sock;
    if (!s || !filter) return ERR_NULL_POINTER;
    char kept[sizeof s->filter] = "";
    char copy[sizeof s->filter];
    snprintf(copy, sizeof copy, "%s", s->filter);
    for (char *save, *tok = strtok_r(copy, ",", &save); tok; tok = strtok_r(NULL, ",", &save)) {
        if (strcmp(tok, filter) == 0) continue;
        if (kept[0]) strcat(kept, ",");
        strcat(kept, tok);
    }
    snprintf(s->filter, sizeof s->filter, "%s", kept);
    return send_subscription(s);
}

int NTCP_setSocketOption(void *sock, int option, int value)
{
    (void)option; (void)value;
    return sock ? OK : ERR_NULL_POINTER;
}

int NTCP_flush(void *sock)
{
    Socket *s = sock;
    if (!s) return ERR_NULL_POINTER;
    unsigned char junk[4096];
    while (recv(s->fd, junk, sizeof junk, MSG_DONTWAIT) > 0) {}
    return OK;
}

int NTCP_send(void *sock, void *buffer)
{
    Socket *s = sock;
    Message *m = buffer;
    if (!s || !m) return ERR_NULL_POINTER;
    return write_all(s->fd, m->data, m->len) ? OK : ERR_SOCKET_CLOSED;
}

/* Waits up to timeout_ms for a message; one larger than the buffer's size is dropped. */
int NTCP_recv(void *sock, void *buffer, int timeout_ms)
{
    Socket *s = sock;
    Message *m = buffer;
    if (!s || !m) return ERR_NULL_POINTER;
    unsigned char head[4];
    int r = read_all(s->fd, head, 4, timeout_ms);
    if (r != OK) return r;
    int total = rd32(head);
    if (total < HEADER_SIZE) return ERR_SOCKET_CLOSED;
    unsigned char *data = malloc(total);
    if (!data) return ERR_MALLOC;
    memcpy(data, head, 4);
    r = read_all(s->fd, data + 4, total - 4, 10000);
    if (r != OK) { free(data); return r == ERR_SOCKET_TIMEOUT ? ERR_SOCKET_CLOSED : r; }
    if (m->recv_limit > 0 && total > m->recv_limit) { free(data); return ERR_BUFFER_TOO_SMALL; }
    free(m->data);
    m->data = data;
    m->len = m->cap = total;
    return OK;
}
