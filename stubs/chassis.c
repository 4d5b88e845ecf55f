/*
 * Stand-in for an LXI chassis holding Pi743 cards, for machines without one: a server on the
 * loopback address that reads the requests of the library's MessageStream (its format is stated
 * at the top of src/Communication/MessageStream.cs), applies each to the simulated cards of the
 * driver stand-in (pi743.c, linked in) and replies with the status and the values in the order
 * that PsuDeviceManager reads them; a reply whose status is not 0 ends after the status. It also
 * answers LxiManagement's access request, which names a card by its one-based position: the chassis
 * opens a driver session on it for that client, and takes the position as the session's handle
 * until Close. Numbers are sent as this (little-endian) host holds them.
 *
 * Usage: lxi-chassis [port]   (default 9743, DeviceManager.DefaultRpcPort; 0 takes a free port)
 * It prints "listening on 127.0.0.1:<port>", then "connected" and "disconnected" for each client.
 */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define ERR_DRIVER (-1074001657)
#define ACCESS_REQUEST 1u /* LxiManagement.ChangeCardAccess */
#define MAX_ELEMENTS 65536u
#define POSITIONS 17 /* card positions 1 to 16 (pi743.c's MAX_CARDS); driver handles start at 256 */

/* The identifiers of Interop/FunctionId.cs, in the same order. */
enum {
    ClearOverCurrentStatus = 196608, ClearTriggerStatus, Close, ErrorMessage, GetAddressCounter,
    GetClockDivider, GetMeasuredOutputCurrent, GetMeasuredOutputVoltage, GetOutputAll,
    GetOutputConnection, GetOutputCurrentLimit, GetOutputVoltage, GetOverCurrentStatus,
    GetPowerSupplyStatus, GetTrigger, GetTriggerCurrent, GetTriggerStatus, GetTriggerVoltage, Init,
    MemoryTest, ReadCapturedCurrent, ReadCapturedVoltage, ReadCurrentCalValues, ReadID,
    ReadMaximumPower, ReadVoltageCalValues, Reset, SelfTest, SetAddressCounter, SetClockDivider,
    SetOutputAll, SetOutputConnection, SetOutputCurrentLimit, SetOutputVoltage, SetPowerSupplyStatus,
    SetSoftwareTrigger, SetTrigger, SetTriggerCurrent, SetTriggerVoltage, StoreCurrentCalValues,
    StoreVoltageCalValues, WriteMaximumPower, FindInstruments, FindInstrumentsRsrc, IsStabilized,
    WaitForStabilized, WriteId, WriteMemory, ReadAdc, ReadCurrentDac, ReadEeprom, ReadOutputDac,
    ReadRegister, WriteCurrentDac, WriteEeprom, WriteOutputDac, WriteRegister
};

/* The driver stand-in's entry points (pi743.c). */
int32_t pi743_ClearOverCurrentStatus(uint32_t), pi743_ClearTriggerStatus(uint32_t), pi743_close(uint32_t);
int32_t pi743_Reset(uint32_t), pi743_SetSoftwareTrigger(uint32_t);
int32_t pi743_GetAddressCounter(uint32_t, uint32_t *), pi743_GetClockDivider(uint32_t, uint32_t *);
int32_t pi743_GetOutputConnection(uint32_t, uint32_t *), pi743_GetOverCurrentStatus(uint32_t, uint32_t *);
int32_t pi743_GetPowerSupplyStatus(uint32_t, uint32_t *), pi743_GetTriggerStatus(uint32_t, uint32_t *);
int32_t pi743_ReadID(uint32_t, uint32_t *), pi743_ReadCurrentDac(uint32_t, uint32_t *), pi743_ReadOutputDac(uint32_t, uint32_t *);
int32_t pi743_GetMeasuredOutputCurrent(uint32_t, double *), pi743_GetMeasuredOutputVoltage(uint32_t, double *);
int32_t pi743_GetOutputCurrentLimit(uint32_t, double *), pi743_GetOutputVoltage(uint32_t, double *);
int32_t pi743_GetTriggerCurrent(uint32_t, double *), pi743_GetTriggerVoltage(uint32_t, double *);
int32_t pi743_ReadMaximumPower(uint32_t, double *);
int32_t pi743_SetAddressCounter(uint32_t, uint32_t), pi743_SetClockDivider(uint32_t, uint32_t);
int32_t pi743_SetOutputConnection(uint32_t, uint32_t), pi743_SetPowerSupplyStatus(uint32_t, uint32_t);
int32_t pi743_WaitForStabilized(uint32_t, uint32_t), pi743_WriteID(uint32_t, uint32_t);
int32_t pi743_WriteCurrentDac(uint32_t, uint32_t), pi743_WriteOutputDac(uint32_t, uint32_t);
int32_t pi743_SetOutputCurrentLimit(uint32_t, double), pi743_SetOutputVoltage(uint32_t, double);
int32_t pi743_SetTriggerCurrent(uint32_t, double), pi743_SetTriggerVoltage(uint32_t, double);
int32_t pi743_WriteMaximumPower(uint32_t, double);
int32_t pi743_GetOutputAll(uint32_t, double *, double *, double *, uint32_t *);
int32_t pi743_SetOutputAll(uint32_t, double, double, double, uint32_t);
int32_t pi743_GetTrigger(uint32_t, uint32_t *, uint32_t *, uint32_t *, uint32_t *);
int32_t pi743_SetTrigger(uint32_t, uint32_t, uint32_t, uint32_t, uint32_t);
int32_t pi743_ReadCurrentCalValues(uint32_t, double *, double *, uint32_t *, uint32_t *);
int32_t pi743_ReadVoltageCalValues(uint32_t, double *, double *, uint32_t *, uint32_t *);
int32_t pi743_StoreCurrentCalValues(uint32_t, double, double, uint32_t, uint32_t);
int32_t pi743_StoreVoltageCalValues(uint32_t, double, double, uint32_t, uint32_t);
int32_t pi743_init(const char *, uint16_t, uint16_t, int32_t *);
int32_t pi743_MemoryTest(uint32_t, uint32_t, uint32_t *, uint32_t *, uint32_t *, uint32_t *);
int32_t pi743_ReadCapturedCurrent(uint32_t, double *, uint32_t), pi743_ReadCapturedVoltage(uint32_t, double *, uint32_t);
int32_t pi743_self_test(uint32_t, int32_t *, char *);
int32_t pi743_FindInstruments(uint32_t *, uint32_t *, uint32_t *);
int32_t pi743_IsStabilized(uint32_t, int32_t *);
int32_t pi743_WriteMemory(uint32_t, const uint32_t *, uint32_t);
int32_t pi743_ReadAdc(uint32_t, uint32_t, uint32_t, uint32_t *);
int32_t pi743_ReadEeprom(uint32_t, uint32_t, uint32_t *), pi743_ReadRegister(uint32_t, uint32_t, uint32_t *);
int32_t pi743_WriteEeprom(uint32_t, uint32_t, uint32_t), pi743_WriteRegister(uint32_t, uint32_t, uint32_t);

typedef struct { const uint8_t *p, *end; } reader_t;
typedef struct { uint8_t *data; size_t len, cap; } writer_t;

static pthread_mutex_t cards_lock = PTHREAD_MUTEX_INITIALIZER;

static void take(reader_t *r, void *v, size_t n)
{
    memset(v, 0, n);
    if ((size_t)(r->end - r->p) >= n) {
        memcpy(v, r->p, n);
        r->p += n;
    }
}

static uint32_t get_u32(reader_t *r) { uint32_t v; take(r, &v, 4); return v; }
static double get_d(reader_t *r) { double v; take(r, &v, 8); return v; }
static uint8_t get_b(reader_t *r) { uint8_t v; take(r, &v, 1); return v; }

static void put(writer_t *w, const void *v, size_t n)
{
    if (w->len + n > w->cap) {
        w->cap = 2 * (w->len + n);
        w->data = realloc(w->data, w->cap);
    }
    memcpy(w->data + w->len, v, n);
    w->len += n;
}

static void put_u32(writer_t *w, uint32_t v) { put(w, &v, 4); }
static void put_d(writer_t *w, double v) { put(w, &v, 8); }
static void put_b(writer_t *w, int v) { uint8_t b = v != 0; put(w, &b, 1); }
static void put_array(writer_t *w, const void *v, uint32_t count, size_t size) { put_u32(w, count); put(w, v, count * size); }

static void put_string(writer_t *w, const char *s, uint32_t max)
{
    uint32_t n = strlen(s);
    put_array(w, s, n < max ? n : max, 1);
}

#define NONE(fn) st = fn(h)
#define SET(fn, get) st = fn(h, get(r))
#define GET(fn, var, putter) st = fn(h, &var); putter(w, var)

/* Opens a driver session on the card at a one-based position. */
static int32_t reserve(uint32_t position, uint32_t *session)
{
    uint32_t buses[POSITIONS], devices[POSITIONS], count;
    char resource[64];

    pi743_FindInstruments(buses, devices, &count);
    if (position < 1 || position > count)
        return ERR_DRIVER;
    sprintf(resource, "PXI%u::%u::INSTR", buses[position - 1], devices[position - 1]);
    return pi743_init(resource, 0, 0, (int32_t *)session);
}

/* Applies one request to the cards and writes the reply; reserved holds the client's sessions by
 * card position. */
static void handle(reader_t *r, writer_t *w, uint32_t *reserved)
{
    uint32_t f = get_u32(r), h = 0, position = 0, u[4] = {0}, n;
    double d[4] = {0};
    int32_t st = ERR_DRIVER, i32 = 0;
    char text[256];
    void *a[3] = {0};

    put_u32(w, 0);
    if (f != ACCESS_REQUEST && f != Init && f != FindInstruments && f != FindInstrumentsRsrc)
        h = get_u32(r);
    if (h < POSITIONS)
        position = h, h = reserved[h];
    pthread_mutex_lock(&cards_lock);
    switch (f) {
    case ACCESS_REQUEST: /* card type, position, access: any access is granted */
        get_u32(r);
        position = get_u32(r);
        st = position >= POSITIONS ? ERR_DRIVER : reserved[position] ? 0 : reserve(position, &reserved[position]);
        break;
    case ClearOverCurrentStatus: NONE(pi743_ClearOverCurrentStatus); break;
    case ClearTriggerStatus: NONE(pi743_ClearTriggerStatus); break;
    case Close: NONE(pi743_close); reserved[position] = 0; break;
    case Reset: NONE(pi743_Reset); break;
    case SetSoftwareTrigger: NONE(pi743_SetSoftwareTrigger); break;
    case GetAddressCounter: GET(pi743_GetAddressCounter, u[0], put_u32); break;
    case GetClockDivider: GET(pi743_GetClockDivider, u[0], put_u32); break;
    case GetOutputConnection: GET(pi743_GetOutputConnection, u[0], put_u32); break;
    case GetOverCurrentStatus: GET(pi743_GetOverCurrentStatus, u[0], put_u32); break;
    case GetPowerSupplyStatus: GET(pi743_GetPowerSupplyStatus, u[0], put_u32); break;
    case GetTriggerStatus: GET(pi743_GetTriggerStatus, u[0], put_u32); break;
    case ReadID: GET(pi743_ReadID, u[0], put_u32); break;
    case ReadCurrentDac: GET(pi743_ReadCurrentDac, u[0], put_u32); break;
    case ReadOutputDac: GET(pi743_ReadOutputDac, u[0], put_u32); break;
    case GetMeasuredOutputCurrent: GET(pi743_GetMeasuredOutputCurrent, d[0], put_d); break;
    case GetMeasuredOutputVoltage: GET(pi743_GetMeasuredOutputVoltage, d[0], put_d); break;
    case GetOutputCurrentLimit: GET(pi743_GetOutputCurrentLimit, d[0], put_d); break;
    case GetOutputVoltage: GET(pi743_GetOutputVoltage, d[0], put_d); break;
    case GetTriggerCurrent: GET(pi743_GetTriggerCurrent, d[0], put_d); break;
    case GetTriggerVoltage: GET(pi743_GetTriggerVoltage, d[0], put_d); break;
    case ReadMaximumPower: GET(pi743_ReadMaximumPower, d[0], put_d); break;
    case IsStabilized: GET(pi743_IsStabilized, i32, put_b); break;
    case SetAddressCounter: SET(pi743_SetAddressCounter, get_u32); break;
    case SetClockDivider: SET(pi743_SetClockDivider, get_u32); break;
    case SetOutputConnection: SET(pi743_SetOutputConnection, get_u32); break;
    case SetPowerSupplyStatus: SET(pi743_SetPowerSupplyStatus, get_u32); break;
    case WaitForStabilized: SET(pi743_WaitForStabilized, get_u32); break;
    case WriteId: SET(pi743_WriteID, get_u32); break;
    case WriteCurrentDac: SET(pi743_WriteCurrentDac, get_u32); break;
    case WriteOutputDac: SET(pi743_WriteOutputDac, get_u32); break;
    case SetOutputCurrentLimit: SET(pi743_SetOutputCurrentLimit, get_d); break;
    case SetOutputVoltage: SET(pi743_SetOutputVoltage, get_d); break;
    case SetTriggerCurrent: SET(pi743_SetTriggerCurrent, get_d); break;
    case SetTriggerVoltage: SET(pi743_SetTriggerVoltage, get_d); break;
    case WriteMaximumPower: SET(pi743_WriteMaximumPower, get_d); break;
    case GetOutputAll:
        st = pi743_GetOutputAll(h, &d[0], &d[1], &d[2], &u[0]);
        put_d(w, d[0]), put_d(w, d[1]), put_d(w, d[2]), put_u32(w, u[0]);
        break;
    case SetOutputAll:
        d[0] = get_d(r), d[1] = get_d(r), d[2] = get_d(r);
        st = pi743_SetOutputAll(h, d[0], d[1], d[2], get_u32(r));
        break;
    case GetTrigger:
        st = pi743_GetTrigger(h, &u[0], &u[1], &u[2], &u[3]);
        for (int i = 0; i < 4; i++) put_u32(w, u[i]);
        break;
    case SetTrigger:
        for (int i = 0; i < 4; i++) u[i] = get_u32(r);
        st = pi743_SetTrigger(h, u[0], u[1], u[2], u[3]);
        break;
    case ReadCurrentCalValues:
    case ReadVoltageCalValues:
        st = (f == ReadCurrentCalValues ? pi743_ReadCurrentCalValues : pi743_ReadVoltageCalValues)(h, &d[0], &d[1], &u[0], &u[1]);
        put_d(w, d[0]), put_d(w, d[1]), put_u32(w, u[0]), put_u32(w, u[1]);
        break;
    case StoreCurrentCalValues:
    case StoreVoltageCalValues:
        d[0] = get_d(r), d[1] = get_d(r), u[0] = get_u32(r), u[1] = get_u32(r);
        st = (f == StoreCurrentCalValues ? pi743_StoreCurrentCalValues : pi743_StoreVoltageCalValues)(h, d[0], d[1], u[0], u[1]);
        break;
    case ReadAdc:
        u[0] = get_u32(r), u[1] = get_u32(r);
        st = pi743_ReadAdc(h, u[0], u[1], &u[2]);
        put_u32(w, u[2]);
        break;
    case ReadEeprom:
    case ReadRegister:
        st = (f == ReadEeprom ? pi743_ReadEeprom : pi743_ReadRegister)(h, get_u32(r), &u[0]);
        put_u32(w, u[0]);
        break;
    case WriteEeprom:
    case WriteRegister:
        u[0] = get_u32(r), u[1] = get_u32(r);
        st = (f == WriteEeprom ? pi743_WriteEeprom : pi743_WriteRegister)(h, u[0], u[1]);
        break;
    case Init:
        n = get_u32(r);
        if (n < sizeof text && (size_t)(r->end - r->p) >= n) {
            take(r, text, n);
            text[n] = 0;
            u[0] = get_b(r), u[1] = get_b(r);
            st = pi743_init(text, u[0], u[1], &i32);
            put_u32(w, (uint32_t)i32);
        }
        break;
    case SelfTest:
        n = get_u32(r);
        text[0] = 0;
        st = pi743_self_test(h, &i32, text);
        put_b(w, i32 == 0);
        put_string(w, text, n);
        break;
    case ReadCapturedCurrent:
    case ReadCapturedVoltage:
        n = get_u32(r);
        if (n > MAX_ELEMENTS) break;
        a[0] = calloc(n + 1, sizeof(double));
        st = (f == ReadCapturedCurrent ? pi743_ReadCapturedCurrent : pi743_ReadCapturedVoltage)(h, a[0], n);
        put_array(w, a[0], n, sizeof(double));
        break;
    case MemoryTest:
        n = get_u32(r);
        if (n > MAX_ELEMENTS) break;
        for (int i = 0; i < 3; i++) a[i] = calloc(n + 1, sizeof(uint32_t));
        st = pi743_MemoryTest(h, n, a[0], a[1], a[2], &u[0]);
        for (int i = 0; i < 3; i++) put_array(w, a[i], n, sizeof(uint32_t));
        put_u32(w, u[0]);
        break;
    case WriteMemory:
        n = get_u32(r);
        if ((size_t)(r->end - r->p) / 4 < n) break;
        a[0] = calloc(n + 1, sizeof(uint32_t));
        take(r, a[0], n * sizeof(uint32_t));
        st = pi743_WriteMemory(h, a[0], n);
        break;
    case FindInstruments:
        u[1] = get_u32(r), u[2] = get_u32(r);
        a[0] = calloc(MAX_ELEMENTS, sizeof(uint32_t)), a[1] = calloc(MAX_ELEMENTS, sizeof(uint32_t));
        st = pi743_FindInstruments(a[0], a[1], &u[0]);
        put_array(w, a[0], u[0] < u[1] ? u[0] : u[1], sizeof(uint32_t));
        put_array(w, a[1], u[0] < u[2] ? u[0] : u[2], sizeof(uint32_t));
        put_u32(w, u[0]);
        break;
    }
    pthread_mutex_unlock(&cards_lock);
    for (int i = 0; i < 3; i++) free(a[i]);
    memcpy(w->data, &st, 4);
    if (st != 0)
        w->len = 4;
}

static int io(int fd, void *buf, size_t n, int writing)
{
    for (size_t done = 0; done < n;) {
        ssize_t k = writing ? write(fd, (char *)buf + done, n - done) : read(fd, (char *)buf + done, n - done);
        if (k <= 0)
            return -1;
        done += k;
    }
    return 0;
}

static void *serve(void *arg)
{
    int fd = (int)(intptr_t)arg;
    uint32_t length, reserved[POSITIONS] = {0};
    writer_t w = {0};

    printf("connected\n");
    fflush(stdout);
    while (io(fd, &length, 4, 0) == 0 && length <= 16 * MAX_ELEMENTS) {
        uint8_t *body = malloc(length + 1);
        if (io(fd, body, length, 0) != 0) {
            free(body);
            break;
        }
        reader_t r = {body, body + length};
        w.len = 0;
        handle(&r, &w, reserved);
        free(body);
        length = w.len;
        if (io(fd, &length, 4, 1) != 0 || io(fd, w.data, w.len, 1) != 0)
            break;
    }
    pthread_mutex_lock(&cards_lock);
    for (int i = 1; i < POSITIONS; i++)
        pi743_close(reserved[i]);
    pthread_mutex_unlock(&cards_lock);
    free(w.data);
    close(fd);
    printf("disconnected\n");
    fflush(stdout);
    return NULL;
}

int main(int argc, char **argv)
{
    struct sockaddr_in addr = {.sin_family = AF_INET, .sin_addr.s_addr = htonl(INADDR_LOOPBACK)};
    socklen_t size = sizeof addr;
    int one = 1, server = socket(AF_INET, SOCK_STREAM, 0);
    pthread_t thread;

    addr.sin_port = htons(argc > 1 ? atoi(argv[1]) : 9743);
    setsockopt(server, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    if (bind(server, (struct sockaddr *)&addr, sizeof addr) != 0 || listen(server, 8) != 0) {
        perror("lxi-chassis");
        return 1;
    }
    getsockname(server, (struct sockaddr *)&addr, &size);
    printf("listening on 127.0.0.1:%d\n", ntohs(addr.sin_port));
    fflush(stdout);
    for (;;) {
        int client = accept(server, NULL, NULL);
        if (client >= 0 && pthread_create(&thread, NULL, serve, (void *)(intptr_t)client) == 0)
            pthread_detach(thread);
    }
}
