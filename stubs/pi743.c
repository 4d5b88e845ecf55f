/*
 * Stand-in for the native driver pi743.dll, for machines without the card: a plain simulation of
 * the cards in memory, exporting the entry points that Interop/NativeMethods.cs declares. Built
 * as libpi743.so, which Mono loads for pi743.dll; the LXI chassis stand-in (chassis.c) links the
 * same file. Cards: one at bus 3, device 15, unless PI743_CARDS lists others ("3:15,4:9"). init
 * opens a session on a card, whose handle (256 and up) close ends. The output drives a fixed 10 ohm
 * load.
 */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERR_HANDLE (-1074001662)
#define ERR_RESOURCE (-1074001655)
#define ERR_PARAMETER(n) (-521984 + (n))

#define MAX_CARDS 16
#define SESSION_BASE 256
#define MAX_SESSIONS 4096
#define MAX_VOLTAGE 50.0
#define MAX_CURRENT 2.0
#define MAX_POWER 50.0
#define LOAD_OHMS 10.0
#define CAPTURE_SIZE 8192
#define REGISTERS 64
#define EEPROM_SIZE 256
#define MEMORY_SIZE 4096
#define DAC_MAX 0xFFFFu
#define SOURCE_SOFTWARE 2u

/* What Reset and a power-on set back. */
typedef struct {
    double voltage, current, power, trigger_voltage, trigger_current;
    uint32_t connection, converter, overcurrent;
    uint32_t source, action, level, mode, trigger_status, address, divider, output_dac, current_dac;
    uint32_t registers[REGISTERS];
    double captured_voltage[CAPTURE_SIZE], captured_current[CAPTURE_SIZE];
} settings_t;

typedef struct {
    uint32_t bus, device, id;
    double voltage_cal[2], current_cal[2];
    uint32_t voltage_codes[2], current_codes[2];
    uint32_t eeprom[EEPROM_SIZE], memory[MEMORY_SIZE];
    settings_t s;
} card_t;

static card_t cards[MAX_CARDS];
static uint32_t card_count;
static uint32_t sessions[MAX_SESSIONS]; /* the one-based card position of each open session, 0 when free */

static void power_on(card_t *c)
{
    memset(&c->s, 0, sizeof c->s);
    c->s.current = 1.0;
    c->s.power = MAX_POWER;
    c->s.divider = 1;
}

static void add_card(uint32_t bus, uint32_t device)
{
    card_t *c = &cards[card_count++];
    c->bus = bus;
    c->device = device;
    c->id = 1000 * bus + device;
    c->voltage_cal[1] = c->current_cal[1] = 1.0;
    power_on(c);
}

static card_t *find(uint32_t handle)
{
    if (card_count == 0) {
        const char *list = getenv("PI743_CARDS");
        unsigned bus, device;
        int used;
        while (list && card_count < MAX_CARDS && sscanf(list, "%u:%u%n", &bus, &device, &used) == 2) {
            add_card(bus, device);
            list += used;
            list += (*list == ',');
        }
        if (card_count == 0)
            add_card(3, 15);
    }
    handle -= SESSION_BASE;
    return handle < MAX_SESSIONS && sessions[handle] ? &cards[sessions[handle] - 1] : NULL;
}

#define CARD(h) card_t *c = find(h); if (!c) return ERR_HANDLE

/* What the output drives into the load: the current held at its limit. */
static void measure(card_t *c, double *voltage, double *current)
{
    *voltage = *current = 0;
    if (c->s.converter && c->s.connection) {
        *voltage = c->s.voltage;
        *current = *voltage / LOAD_OHMS;
        if (*current > c->s.current) {
            *current = c->s.current;
            *voltage = *current * LOAD_OHMS;
            c->s.overcurrent = 1;
        }
    }
}

static int bad(double value, double max) { return isnan(value) || value < 0 || value > max; }

int32_t pi743_FindInstruments(uint32_t *buses, uint32_t *devices, uint32_t *count)
{
    find(0);
    for (uint32_t i = 0; i < card_count; i++) {
        buses[i] = cards[i].bus;
        devices[i] = cards[i].device;
    }
    *count = card_count;
    return 0;
}

/* Writes each card's resource into the caller's buffers, which the list holds one per card. */
int32_t pi743_FindInstrumentsRscs(char **list)
{
    find(0);
    for (uint32_t i = 0; i < card_count; i++)
        sprintf(list[i], "PXI%u::%u::INSTR", cards[i].bus, cards[i].device);
    return 0;
}

int32_t pi743_init(const char *resource, uint16_t id_query, uint16_t reset, int32_t *handle)
{
    unsigned bus, device;
    char rest[8] = "";
    find(0);
    if (sscanf(resource, "PXI%u::%u::%7s", &bus, &device, rest) == 3 && strcmp(rest, "INSTR") == 0)
        for (uint32_t i = 0; i < card_count; i++)
            for (uint32_t s = 0; cards[i].bus == bus && cards[i].device == device && s < MAX_SESSIONS; s++)
                if (!sessions[s]) {
                    if (reset)
                        power_on(&cards[i]);
                    sessions[s] = i + 1;
                    *handle = (int32_t)(SESSION_BASE + s);
                    return 0;
                }
    return ERR_RESOURCE;
}

int32_t pi743_close(uint32_t h) { CARD(h); sessions[h - SESSION_BASE] = 0; return 0; }
int32_t pi743_Reset(uint32_t h) { CARD(h); power_on(c); return 0; }

int32_t pi743_self_test(uint32_t h, int32_t *result, char *message)
{
    CARD(h);
    *result = 0;
    if (message)
        strcpy(message, "Passed");
    return 0;
}

/* Output */
int32_t pi743_SetOutputVoltage(uint32_t h, double v) { CARD(h); if (bad(v, MAX_VOLTAGE)) return ERR_PARAMETER(2); c->s.voltage = v; return 0; }
int32_t pi743_GetOutputVoltage(uint32_t h, double *v) { CARD(h); *v = c->s.voltage; return 0; }
int32_t pi743_SetOutputCurrentLimit(uint32_t h, double i) { CARD(h); if (bad(i, MAX_CURRENT)) return ERR_PARAMETER(2); c->s.current = i; return 0; }
int32_t pi743_GetOutputCurrentLimit(uint32_t h, double *i) { CARD(h); *i = c->s.current; return 0; }
int32_t pi743_WriteMaximumPower(uint32_t h, double p) { CARD(h); if (bad(p, MAX_POWER)) return ERR_PARAMETER(2); c->s.power = p; return 0; }
int32_t pi743_ReadMaximumPower(uint32_t h, double *p) { CARD(h); *p = c->s.power; return 0; }
int32_t pi743_SetOutputConnection(uint32_t h, uint32_t con) { CARD(h); if (con > 2) return ERR_PARAMETER(2); c->s.connection = con; return 0; }
int32_t pi743_GetOutputConnection(uint32_t h, uint32_t *con) { CARD(h); *con = c->s.connection; return 0; }
int32_t pi743_SetPowerSupplyStatus(uint32_t h, uint32_t st) { CARD(h); if (st > 1) return ERR_PARAMETER(2); c->s.converter = st; return 0; }
int32_t pi743_GetPowerSupplyStatus(uint32_t h, uint32_t *st) { CARD(h); *st = c->s.converter; return 0; }

int32_t pi743_SetOutputAll(uint32_t h, double v, double i, double p, uint32_t con)
{
    CARD(h);
    if (bad(v, MAX_VOLTAGE)) return ERR_PARAMETER(2);
    if (bad(i, MAX_CURRENT)) return ERR_PARAMETER(3);
    if (bad(p, MAX_POWER)) return ERR_PARAMETER(4);
    if (con > 2) return ERR_PARAMETER(5);
    c->s.voltage = v;
    c->s.current = i;
    c->s.power = p;
    c->s.connection = con;
    return 0;
}

int32_t pi743_GetOutputAll(uint32_t h, double *v, double *i, double *p, uint32_t *con)
{
    CARD(h);
    *v = c->s.voltage;
    *i = c->s.current;
    *p = c->s.power;
    *con = c->s.connection;
    return 0;
}

int32_t pi743_GetMeasuredOutputVoltage(uint32_t h, double *v) { double i; CARD(h); measure(c, v, &i); return 0; }
int32_t pi743_GetMeasuredOutputCurrent(uint32_t h, double *i) { double v; CARD(h); measure(c, &v, i); return 0; }
int32_t pi743_GetOverCurrentStatus(uint32_t h, uint32_t *st) { double v, i; CARD(h); measure(c, &v, &i); *st = c->s.overcurrent; return 0; }
int32_t pi743_ClearOverCurrentStatus(uint32_t h) { CARD(h); c->s.overcurrent = 0; return 0; }
int32_t pi743_IsStabilized(uint32_t h, int32_t *settled) { CARD(h); *settled = 1; return 0; }
int32_t pi743_WaitForStabilized(uint32_t h, uint32_t timeout) { CARD(h); return 0; }

/* Triggering and capture */
int32_t pi743_SetTrigger(uint32_t h, uint32_t source, uint32_t action, uint32_t level, uint32_t mode)
{
    CARD(h);
    if (source > 11) return ERR_PARAMETER(2);
    if (action > 5) return ERR_PARAMETER(3);
    if (level > 1) return ERR_PARAMETER(4);
    if (mode > 1) return ERR_PARAMETER(5);
    c->s.source = source;
    c->s.action = action;
    c->s.level = level;
    c->s.mode = mode;
    return 0;
}

int32_t pi743_GetTrigger(uint32_t h, uint32_t *source, uint32_t *action, uint32_t *level, uint32_t *mode)
{
    CARD(h);
    *source = c->s.source;
    *action = c->s.action;
    *level = c->s.level;
    *mode = c->s.mode;
    return 0;
}

/* With the action None, setting a trigger value updates the output too. */
int32_t pi743_SetTriggerVoltage(uint32_t h, double v)
{
    CARD(h);
    if (bad(v, MAX_VOLTAGE)) return ERR_PARAMETER(2);
    c->s.trigger_voltage = v;
    if (c->s.action == 0) c->s.voltage = v;
    return 0;
}

int32_t pi743_SetTriggerCurrent(uint32_t h, double i)
{
    CARD(h);
    if (bad(i, MAX_CURRENT)) return ERR_PARAMETER(2);
    c->s.trigger_current = i;
    if (c->s.action == 0) c->s.current = i;
    return 0;
}

int32_t pi743_GetTriggerVoltage(uint32_t h, double *v) { CARD(h); *v = c->s.trigger_voltage; return 0; }
int32_t pi743_GetTriggerCurrent(uint32_t h, double *i) { CARD(h); *i = c->s.trigger_current; return 0; }
int32_t pi743_GetTriggerStatus(uint32_t h, uint32_t *st) { CARD(h); *st = c->s.trigger_status; return 0; }
int32_t pi743_ClearTriggerStatus(uint32_t h) { CARD(h); c->s.trigger_status = 0; return 0; }

static void capture(card_t *c, double *memory, double value)
{
    memory[c->s.address] = value;
    c->s.address = (c->s.address + 1) % CAPTURE_SIZE;
}

/* Acts only with the software source: updates the output and/or captures, as the action says. */
int32_t pi743_SetSoftwareTrigger(uint32_t h)
{
    double v, i;
    uint32_t action;
    CARD(h);
    if (c->s.source != SOURCE_SOFTWARE)
        return 0;
    action = c->s.action;
    c->s.trigger_status = 1;
    if (action == 1 || action == 4) c->s.voltage = c->s.trigger_voltage;
    if (action == 1 || action == 5) c->s.current = c->s.trigger_current;
    measure(c, &v, &i);
    if (action == 2 || action == 4) capture(c, c->s.captured_voltage, v);
    if (action == 3 || action == 5) capture(c, c->s.captured_current, i);
    return 0;
}

static int32_t read_captured(uint32_t h, int current, double *data, uint32_t count)
{
    CARD(h);
    const double *memory = current ? c->s.captured_current : c->s.captured_voltage;
    if (count > CAPTURE_SIZE) return ERR_PARAMETER(3);
    for (uint32_t n = 0; n < count; n++) {
        data[n] = memory[c->s.address];
        c->s.address = (c->s.address + 1) % CAPTURE_SIZE;
    }
    return 0;
}

int32_t pi743_ReadCapturedVoltage(uint32_t h, double *data, uint32_t count) { return read_captured(h, 0, data, count); }
int32_t pi743_ReadCapturedCurrent(uint32_t h, double *data, uint32_t count) { return read_captured(h, 1, data, count); }
int32_t pi743_SetAddressCounter(uint32_t h, uint32_t a) { CARD(h); if (a >= CAPTURE_SIZE) return ERR_PARAMETER(2); c->s.address = a; return 0; }
int32_t pi743_GetAddressCounter(uint32_t h, uint32_t *a) { CARD(h); *a = c->s.address; return 0; }
int32_t pi743_SetClockDivider(uint32_t h, uint32_t d) { CARD(h); if (d == 0) return ERR_PARAMETER(2); c->s.divider = d; return 0; }
int32_t pi743_GetClockDivider(uint32_t h, uint32_t *d) { CARD(h); *d = c->s.divider; return 0; }

/* Calibration */
static int32_t store_cal(uint32_t h, int current, double offset, double gain, uint32_t offset_code, uint32_t gain_code)
{
    CARD(h);
    double *values = current ? c->current_cal : c->voltage_cal;
    uint32_t *codes = current ? c->current_codes : c->voltage_codes;
    values[0] = offset;
    values[1] = gain;
    codes[0] = offset_code;
    codes[1] = gain_code;
    return 0;
}

static int32_t read_cal(uint32_t h, int current, double *offset, double *gain, uint32_t *offset_code, uint32_t *gain_code)
{
    CARD(h);
    double *values = current ? c->current_cal : c->voltage_cal;
    uint32_t *codes = current ? c->current_codes : c->voltage_codes;
    *offset = values[0];
    *gain = values[1];
    *offset_code = codes[0];
    *gain_code = codes[1];
    return 0;
}

int32_t pi743_StoreVoltageCalValues(uint32_t h, double o, double g, uint32_t oc, uint32_t gc) { return store_cal(h, 0, o, g, oc, gc); }
int32_t pi743_StoreCurrentCalValues(uint32_t h, double o, double g, uint32_t oc, uint32_t gc) { return store_cal(h, 1, o, g, oc, gc); }
int32_t pi743_ReadVoltageCalValues(uint32_t h, double *o, double *g, uint32_t *oc, uint32_t *gc) { return read_cal(h, 0, o, g, oc, gc); }
int32_t pi743_ReadCurrentCalValues(uint32_t h, double *o, double *g, uint32_t *oc, uint32_t *gc) { return read_cal(h, 1, o, g, oc, gc); }
int32_t pi743_WriteOutputDac(uint32_t h, uint32_t d) { CARD(h); if (d > DAC_MAX) return ERR_PARAMETER(2); c->s.output_dac = d; return 0; }
int32_t pi743_ReadOutputDac(uint32_t h, uint32_t *d) { CARD(h); *d = c->s.output_dac; return 0; }
int32_t pi743_WriteCurrentDac(uint32_t h, uint32_t d) { CARD(h); if (d > DAC_MAX) return ERR_PARAMETER(2); c->s.current_dac = d; return 0; }
int32_t pi743_ReadCurrentDac(uint32_t h, uint32_t *d) { CARD(h); *d = c->s.current_dac; return 0; }

/* Selects 0 and 1 loop back the output DAC, 2 and 3 the current DAC. */
int32_t pi743_ReadAdc(uint32_t h, uint32_t select, uint32_t averages, uint32_t *data)
{
    CARD(h);
    if (select > 3) return ERR_PARAMETER(2);
    *data = select < 2 ? c->s.output_dac : c->s.current_dac;
    return 0;
}

/* Low level */
int32_t pi743_ReadID(uint32_t h, uint32_t *id) { CARD(h); *id = c->id; return 0; }
int32_t pi743_WriteID(uint32_t h, uint32_t id) { CARD(h); c->id = id; return 0; }
int32_t pi743_WriteRegister(uint32_t h, uint32_t o, uint32_t d) { CARD(h); if (o >= REGISTERS) return ERR_PARAMETER(2); c->s.registers[o] = d; return 0; }
int32_t pi743_ReadRegister(uint32_t h, uint32_t o, uint32_t *d) { CARD(h); if (o >= REGISTERS) return ERR_PARAMETER(2); *d = c->s.registers[o]; return 0; }
int32_t pi743_WriteEeprom(uint32_t h, uint32_t a, uint32_t d) { CARD(h); if (a >= EEPROM_SIZE) return ERR_PARAMETER(2); c->eeprom[a] = d; return 0; }
int32_t pi743_ReadEeprom(uint32_t h, uint32_t a, uint32_t *d) { CARD(h); if (a >= EEPROM_SIZE) return ERR_PARAMETER(2); *d = c->eeprom[a]; return 0; }

int32_t pi743_WriteMemory(uint32_t h, const uint32_t *data, uint32_t length)
{
    CARD(h);
    if (length > MEMORY_SIZE) return ERR_PARAMETER(3);
    memcpy(c->memory, data, length * sizeof *data);
    return 0;
}

/* Writes a pattern to every word of the memory, reads it back and restores the word. */
int32_t pi743_MemoryTest(uint32_t h, uint32_t log_size, uint32_t *addresses, uint32_t *data, uint32_t *expected, uint32_t *found)
{
    CARD(h);
    *found = 0;
    for (uint32_t a = 0; a < MEMORY_SIZE; a++) {
        volatile uint32_t *word = &c->memory[a];
        uint32_t saved = *word, pattern = 0xA5A5A5A5u ^ a;
        *word = pattern;
        if (*word != pattern) {
            if (*found < log_size) {
                addresses[*found] = a;
                data[*found] = *word;
                expected[*found] = pattern;
            }
            ++*found;
        }
        *word = saved;
    }
    return 0;
}
