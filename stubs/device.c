/*
 * Stand-in, not the maker's code: a simulated SFC5xxx mass flow controller on the simulated bus
 * of the ShdlcDriver.dll stand-in (see README, "Stand-ins"). Its factory state, reset, the raw
 * SHDLC commands it answers (0x30, 0x50, 0x52, 0x53, 0x60, 0x67, 0x6C) and the signals it
 * computes from its state: the flow follows the setpoint, the temperature the gas and the flow,
 * the thermal conductivity the medium, the temperature and the flow.
 */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#include "sim.h"

/* settings that raw frames write with one sub-command and read with another */
static const struct {
    uint8_t cmd, set_sub, get_sub, unit, max;
} raw_settings[RAW_SETTINGS] = {
    {0x50, 0x13, 0x93, 8, 248}, /* mcb.data.pi.lut: (input, output) float pairs */
    {0x50, 0x16, 0x96, 8, 248}, /* mcb.data.valve.lut */
    {0x50, 0x17, 0x97, 4, 252}, /* mcb.data.setpoint.delay.firCoefficients */
    {0x50, 0x1A, 0x9A, 1, 1},   /* mcb.data.sensorSelectedForControlling */
    {0x60, 0x05, 0x06, 4, 4},   /* valve.induction.tau */
    {0x60, 0x07, 0x08, 4, 4},   /* valve.nominal.resistance */
    {0x67, 0x01, 0x81, 1, 1},   /* pressureSensor */
    {0x67, 0x04, 0x84, 1, 1},   /* flowSensorsSelectionMask */
    {0x6C, 0x06, 0x00, 4, 4},   /* signalTest.valve.setPwmFrequency (write only) */
};

static const float default_coeffs[] = {0.8f, 0.1f, 0.0f};

uint8_t device_default_coefficients(float *aCoefficients)
{
    memcpy(aCoefficients, default_coeffs, sizeof default_coeffs);
    return sizeof default_coeffs / sizeof default_coeffs[0];
}

static void factory_calib(struct calib *c, const char *aMedium, uint32_t aId, int8_t aPrefix, float aFullscale)
{
    memset(c, 0, sizeof *c);
    c->magic = CALIB_MAGIC;
    c->valid = 1;
    strcpy(c->description, aMedium);
    c->medium_id = aId;
    c->prefix = aPrefix;
    c->unit = 0;     /* norm liter */
    c->timebase = 2; /* per minute */
    c->fullscale = aFullscale;
    strcpy(c->initial.company, "Melmevan");
    strcpy(c->initial.operator_name, "factory");
    c->initial.year = 2026;
    c->initial.month = 1;
    c->initial.day = 15;
    c->initial.hour = 10;
    c->initial.minute = 30;
    c->initial.temperature = 20.0f;
    c->initial.inlet_pressure = 2.0f;
    c->initial.diff_pressure = 1.0f;
    c->initial.real_gas = 1;
    c->initial.accuracy_setpoint = 1.0f;
    c->initial.accuracy_fullscale = 0.1f;
    c->tc_ref_temp = 20.0f;
    c->tc_coeff_count = 8;
    c->tc_coeffs[0] = 1.0f;
}

uint32_t device_flash_offset(uint32_t aLocation)
{
    return (aLocation + 2) * CALIB_AREA;
}

/* returns 1 for a record written with valid data, 0 for an empty record, -1 for erased flash */
int device_read_calib(const struct device *d, uint32_t aOffset, struct calib *c)
{
    memcpy(c, d->flash + aOffset, sizeof *c);
    if (c->magic != CALIB_MAGIC) {
        memset(c, 0, sizeof *c);
        return -1;
    }
    return c->valid ? 1 : 0;
}

void device_write_calib(struct device *d, uint32_t aOffset, const struct calib *c)
{
    memcpy(d->flash + aOffset, c, sizeof *c);
}

uint8_t *device_memory(struct device *d, uint8_t aType, uint32_t *aSize)
{
    switch (aType) {
    case 0x81: *aSize = EEPROM_SIZE; return d->eeprom;
    case 0x84: *aSize = FLASH_SIZE; return d->flash;
    case 0x90: *aSize = MCU_SIZE; return d->mcu;
    default: *aSize = 0; return NULL;
    }
}

void device_clear_buffers(struct device *d)
{
    d->value_buffer.since = d->signal_buffer.since = sim_now();
    d->value_buffer.lost = d->signal_buffer.lost = 0;
}

void device_factory_settings(struct device *d)
{
    d->reply_delay = 0;
    d->access_level = 0;
    d->volatile_info = 0;
    d->setpoint = 0.0f;
    d->setpoint_persist = 0;
    d->setpoint_source = 0;
    d->volatile_source_set = 0;
    d->gen_waveform = 0;
    d->gen_low = 0.0f;
    d->gen_high = 0.0f;
    d->gen_high_ms = 1000.0f;
    d->gen_low_ms = 1000.0f;
    d->selected = 0;
    d->current = d->sensor_fields[0];
    d->slowdown = 0;
    d->channels[0] = 1; /* measured flow */
    d->channels[1] = 2; /* setpoint */
    d->channels[2] = 3; /* sensor temperature */
    d->channels[3] = 0; /* disabled */
    d->user_prefix = d->current.prefix;
    d->user_unit = d->current.unit;
    d->user_timebase = d->current.timebase;
    const float amp[6] = {10.0f, 100000.0f, 10000.0f, 20000.0f, 40000.0f, 80000.0f};
    memcpy(d->amp_config, amp, sizeof amp);
    d->amp_sel[0] = 1;
    d->amp_sel[1] = 0;
    d->amp_sel[2] = 0;
    d->amp_soft_gain = 1.0f;
    d->valve_source = 0;
    d->valve_user_value = 0.0f;
    d->device_type = 0x01;
    d->use_address_switches = 0;
    d->devicenet_mac_id = 63;
    d->devicenet_baud = 125;
    d->devicenet_prod = 1;
    d->devicenet_cons = 2;
    d->user_gain = 1.0f;
    d->coeff_count = device_default_coefficients(d->coeffs);
    d->use_pressure_gain = 0;
    d->use_gas_temp_comp = 0;
    d->inlet_pressure = 2.0f;
    d->inlet_gas_temperature = 20.0f;
    for (int i = 0; i < RAW_SETTINGS; i++) {
        d->raw[i].len = raw_settings[i].unit == raw_settings[i].max ? raw_settings[i].max : 0;
        memset(d->raw[i].data, 0, sizeof d->raw[i].data);
    }
    device_reset(d);
}

void device_reset(struct device *d)
{
    d->started = sim_now();
    if (!d->setpoint_persist)
        d->setpoint = 0.0f;
    d->access_level = 0;
    d->error_state = 0;
    d->last_error = 0;
    d->volatile_source_set = 0;
    d->broadcast_pending = 0;
    device_clear_buffers(d);
}

void device_create(struct device *d, uint8_t aAddress, uint8_t aFwMajor, uint8_t aFwMinor, unsigned aSerial)
{
    memset(d, 0, sizeof *d);
    d->present = 1;
    d->address = aAddress;
    d->baud = 115200;
    d->fw_major = aFwMajor;
    d->fw_minor = aFwMinor;
    strcpy(d->info[0], "00050000");
    strcpy(d->info[1], "SFC5400");
    strcpy(d->info[2], "SFC5400-SIM");
    snprintf(d->info[3], sizeof d->info[3], "SIM%08u", aSerial);
    memset(d->eeprom, 0xFF, sizeof d->eeprom);
    memset(d->mcu, 0xFF, sizeof d->mcu);
    memset(d->user_mem, 0xFF, sizeof d->user_mem);
    d->flash = malloc(FLASH_SIZE);
    memset(d->flash, 0xFF, FLASH_SIZE);
    factory_calib(&d->sensor_fields[0], "Air", 1, -3, 100.0f);
    factory_calib(&d->sensor_fields[1], "N2", 2, -3, 200.0f);
    factory_calib(&d->sensor_fields[2], "Ar", 3, 0, 2.0f);
    factory_calib(&d->sensor_fields[3], "CO2", 4, 0, 1.0f);
    for (uint32_t i = 0; i < SENSOR_FIELDS; i++) {
        d->current = d->sensor_fields[i];
        d->sensor_fields[i].tc_ref = device_raw_thermal_conductivity(d, 1, 1);
        d->sensor_link[i] = -1;
    }
    /* flash locations 0 and 1 hold the calibrations of sensor fields 0 and 1, with backups */
    for (uint32_t i = 0; i < 2; i++) {
        device_write_calib(d, device_flash_offset(i), &d->sensor_fields[i]);
        device_write_calib(d, device_flash_offset(i) + CALIB_HALF, &d->sensor_fields[i]);
        d->sensor_link[i] = (int32_t)i;
    }
    device_factory_settings(d);
}

float device_flow(const struct device *d)
{
    return d->setpoint;
}

static float temperature_at(const struct device *d, float aFlow)
{
    return d->inlet_gas_temperature + 1.5f * aFlow;
}

float device_temperature(const struct device *d)
{
    return temperature_at(d, device_flow(d));
}

static uint16_t clamp16(double aValue)
{
    if (aValue < 0.0)
        return 0;
    if (aValue > 65535.0)
        return 65535;
    return (uint16_t)lround(aValue);
}

/* the low flow sensor has a tenth of the range of the high flow sensor */
uint16_t device_raw_flow(const struct device *d, uint8_t aSensor)
{
    double flow = device_flow(d) * (aSensor ? 10.0 : 1.0);
    return clamp16(32768.0 + flow * 24576.0);
}

/* the medium sets the base, the sensor temperature and the flow (which cools the sensor) change it;
   with temperature compensation the value is taken at the reference temperature */
uint16_t device_raw_thermal_conductivity(const struct device *d, int aClosedValve, int aTempComp)
{
    double flow = aClosedValve ? 0.0 : device_flow(d);
    double base = 16000.0 + (d->current.medium_id % 64) * 250.0;
    double temperature = aTempComp ? d->current.tc_ref_temp : temperature_at(d, (float)flow);
    return clamp16(base * (1.0 + 0.003 * (temperature - 20.0)) * (1.0 - 0.1 * flow));
}

static double seconds_of(uint8_t aTimebase)
{
    switch (aTimebase) {
    case 2: return 60.0;
    case 3: return 3600.0;
    default: return 1.0;
    }
}

/* factor from normalized values to the representation: 0 normalized, 1 physical, 3 user defined */
int device_scale(const struct device *d, uint8_t aRepresentation, float *aFactor)
{
    const struct calib *c = &d->current;
    switch (aRepresentation) {
    case 0:
        *aFactor = 1.0f;
        return ST_OK;
    case 1:
        *aFactor = c->fullscale;
        return ST_OK;
    case 3:
        *aFactor = (float)(c->fullscale * pow(10.0, c->prefix - d->user_prefix) * seconds_of(d->user_timebase) /
                           seconds_of(c->timebase));
        return ST_OK;
    default:
        return ST_RANGE;
    }
}

static uint32_t get_u32(const uint8_t *p)
{
    return (uint32_t)p[0] << 24 | (uint32_t)p[1] << 16 | (uint32_t)p[2] << 8 | p[3];
}

static void put_u16(uint8_t *p, uint16_t v)
{
    p[0] = (uint8_t)(v >> 8);
    p[1] = (uint8_t)v;
}

static void put_float(uint8_t *p, float f)
{
    uint32_t v;
    memcpy(&v, &f, 4);
    p[0] = (uint8_t)(v >> 24);
    p[1] = (uint8_t)(v >> 16);
    p[2] = (uint8_t)(v >> 8);
    p[3] = (uint8_t)v;
}

static float get_float(const uint8_t *p)
{
    uint32_t v = get_u32(p);
    float f;
    memcpy(&f, &v, 4);
    return f;
}

/* 0x30: sensor signals */
static uint8_t sensor_command(struct device *d, const uint8_t *tx, uint8_t len, uint8_t *rx, uint8_t *rxLen)
{
    if (len < 2)
        return ST_DATA_SIZE;
    switch (tx[0]) {
    case 0x00: /* raw flow of a sensor */
    case 0x08: /* raw temperature of a sensor */
    case 0x10: /* temperature in degrees Celsius of a sensor */
        if (len != 2)
            return ST_DATA_SIZE;
        if (tx[1] > 1)
            return ST_RANGE;
        if (tx[0] == 0x10) {
            put_float(rx, device_temperature(d));
            *rxLen = 4;
        } else {
            put_u16(rx, tx[0] == 0x00 ? device_raw_flow(d, tx[1]) : clamp16((device_temperature(d) + 100.0) * 100.0));
            *rxLen = 2;
        }
        return ST_OK;
    case 0x01: /* thermal conductivity: temperature compensation [, sensor] */
    case 0x02: /* the same with closed valve */
        if (len > 3)
            return ST_DATA_SIZE;
        if (tx[1] > 1 || (len == 3 && tx[2] > 1))
            return ST_RANGE;
        put_u16(rx, device_raw_thermal_conductivity(d, tx[0] == 0x02, tx[1]));
        *rxLen = 2;
        return ST_OK;
    default:
        return ST_UNKNOWN_CMD;
    }
}

/* 0x50 thermal conductivity settings of the current calibration: 0x18/0x98 reference temperature, 0x19/0x99 coefficients */
static uint8_t thermal_setup(struct device *d, const uint8_t *tx, uint8_t len, uint8_t *rx, uint8_t *rxLen)
{
    struct calib *c = &d->current;
    switch (tx[0]) {
    case 0x18:
        if (len != 5)
            return ST_DATA_SIZE;
        c->tc_ref_temp = get_float(tx + 1);
        return ST_OK;
    case 0x98:
        put_float(rx, c->tc_ref_temp);
        *rxLen = 4;
        return ST_OK;
    case 0x19:
        if ((len - 1) % 4 != 0 || (len - 1) / 4 > TC_COEFFS)
            return ST_DATA_SIZE;
        c->tc_coeff_count = (uint32_t)(len - 1) / 4;
        for (uint32_t i = 0; i < c->tc_coeff_count; i++)
            c->tc_coeffs[i] = get_float(tx + 1 + 4 * i);
        return ST_OK;
    case 0x99:
        for (uint32_t i = 0; i < c->tc_coeff_count; i++)
            put_float(rx + 4 * i, c->tc_coeffs[i]);
        *rxLen = (uint8_t)(4 * c->tc_coeff_count);
        return ST_OK;
    default:
        return ST_UNKNOWN_CMD;
    }
}

/* 0x53: calibration backups, the second half of a flash location */
static uint8_t backup_command(struct device *d, const uint8_t *tx, uint8_t len, uint8_t *rx, uint8_t *rxLen)
{
    uint8_t sub = tx[0];
    uint32_t expected = sub == 0x00 ? 13 : 5;
    if ((sub != 0x00 && sub != 0x80 && sub != 0x81))
        return ST_UNKNOWN_CMD;
    if (len != expected)
        return ST_DATA_SIZE;
    uint32_t location = get_u32(tx + expected - 4);
    if (location >= FLASH_LOCATIONS)
        return ST_RANGE;
    uint32_t offset = device_flash_offset(location);
    struct calib record;
    if (sub == 0x00) { /* create: copy the calibration, or an empty record where it isn't valid */
        if (device_read_calib(d, offset, &record) != 1) {
            memset(&record, 0, sizeof record);
            record.magic = CALIB_MAGIC;
        }
        device_write_calib(d, offset + CALIB_HALF, &record);
        return ST_OK;
    }
    int state = device_read_calib(d, offset + CALIB_HALF, &record);
    if (sub == 0x81) { /* 0: no backup, 1: backup with valid data, 2: empty backup */
        rx[0] = state < 0 ? 0 : state == 1 ? 1 : 2;
        *rxLen = 1;
        return ST_OK;
    }
    if (state < 0)
        return ST_NOT_NOW;
    memset(d->flash + offset, 0xFF, CALIB_HALF);
    if (state == 1)
        device_write_calib(d, offset, &record);
    return ST_OK;
}

uint8_t device_command(struct device *d, uint8_t aCmd, const uint8_t *aTx, uint8_t aTxLen, uint8_t *aRx, uint8_t *aRxLen)
{
    *aRxLen = 0;
    if (aCmd != 0x30 && aCmd != 0x50 && aCmd != 0x52 && aCmd != 0x53 && aCmd != 0x60 && aCmd != 0x67 && aCmd != 0x6C)
        return ST_UNKNOWN_CMD;
    if (aTxLen < 1)
        return ST_DATA_SIZE;
    if (aCmd == 0x30)
        return sensor_command(d, aTx, aTxLen, aRx, aRxLen);
    if (aCmd == 0x53)
        return backup_command(d, aTx, aTxLen, aRx, aRxLen);
    if (aCmd == 0x52) { /* thermal conductivity reference calibration [, force closed valve] */
        if (aTx[0] != 0x00)
            return ST_UNKNOWN_CMD;
        if (aTxLen != 2)
            return ST_DATA_SIZE;
        d->current.tc_ref = device_raw_thermal_conductivity(d, aTx[1] != 0, 0);
        d->current.tc_ref_temp = aTx[1] ? temperature_at(d, 0.0f) : device_temperature(d);
        put_u16(aRx, d->current.tc_ref);
        put_float(aRx + 2, d->current.tc_ref_temp);
        *aRxLen = 6;
        return ST_OK;
    }
    if (aCmd == 0x50 && (aTx[0] & 0x7F) >= 0x18 && (aTx[0] & 0x7F) <= 0x19)
        return thermal_setup(d, aTx, aTxLen, aRx, aRxLen);
    for (int i = 0; i < RAW_SETTINGS; i++) {
        if (raw_settings[i].cmd != aCmd)
            continue;
        struct raw_value *value = &d->raw[i];
        if (aTx[0] == raw_settings[i].set_sub) {
            uint8_t size = aTxLen - 1;
            if (size % raw_settings[i].unit != 0 || size > raw_settings[i].max ||
                (raw_settings[i].unit == raw_settings[i].max && size != raw_settings[i].max))
                return ST_DATA_SIZE;
            value->len = size;
            memcpy(value->data, aTx + 1, size);
            return ST_OK;
        }
        if (raw_settings[i].get_sub != 0 && aTx[0] == raw_settings[i].get_sub) {
            if (aTxLen != 1)
                return ST_DATA_SIZE;
            memcpy(aRx, value->data, value->len);
            *aRxLen = value->len;
            return ST_OK;
        }
    }
    return ST_UNKNOWN_CMD;
}
