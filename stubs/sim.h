/*
 * Stand-in, not the maker's code: the simulated SHDLC bus and SFC5xxx devices shared by the
 * ShdlcDriver.dll and SFC5xxxDriver.dll stand-ins (see README, "Stand-ins").
 *
 * The state lives in ShdlcDriver.dll.so (ShdlcDriver.c, device.c); SFC5xxxDriver.dll.so is linked
 * against it, so both act on the same devices.
 */
#ifndef SIM_H
#define SIM_H

#include <stddef.h>
#include <stdint.h>

/* error codes returned by the driver functions */
#define ERR_OK              0x0000u
#define ERR_PORT_TYPE       0x0101u /* unknown port type */
#define ERR_PORT_CONFIG     0x0102u /* port configuration doesn't parse */
#define ERR_PORT_HANDLE     0x0103u /* unknown or closed port handle */
#define ERR_PORT_IN_USE     0x0104u /* port is already open */
#define ERR_PORT_LOCKED     0x0105u /* port is already locked */
#define ERR_PORT_NOT_LOCKED 0x0106u /* port is not locked */
#define ERR_BUFFER_SIZE     0x0107u /* the answer doesn't fit the caller's buffer */
#define ERR_TIMEOUT         0x0201u /* no device answered */
#define ERR_PARAMETER       0x0202u /* invalid parameter of a driver function */
#define ERR_DEVICE_STATE    0x0300u /* | state: the device answered with a non-zero state */
#define ERR_FW_FILE         0x0501u /* firmware file can't be read */
#define ERR_FW_FORMAT       0x0502u /* firmware file is no valid Intel HEX file */
#define ERR_FW_CHECKSUM     0x0503u /* checksum error in the firmware file */

/* states a device answers with */
#define ST_OK          0x00
#define ST_DATA_SIZE   0x01 /* wrong data size */
#define ST_UNKNOWN_CMD 0x02 /* unknown command or sub-command */
#define ST_NO_ACCESS   0x03 /* access level too low */
#define ST_RANGE       0x04 /* parameter out of range */
#define ST_NOT_NOW     0x05 /* not possible in the device's current state */

#define DEV_STATE(st) (ERR_DEVICE_STATE | (uint32_t)(st))

/* in a driver function of (aPortHandle, aSlaveAdr, ...): d is the addressed device, or the function returns the error */
#define DEVICE_OR_RETURN                                      \
    struct device *d;                                         \
    uint32_t found_ = sim_find(aPortHandle, aSlaveAdr, &d);  \
    if (found_ != ERR_OK)                                     \
        return found_;

#define FLASH_LOCATIONS  8
#define SENSOR_FIELDS    4
#define EEPROM_SIZE      (16 * 1024)
#define FLASH_SIZE       (512 * 1024)
#define MCU_SIZE         768
#define USER_MEM_SIZE    128
#define LIN_POINTS       31
#define CTRL_COEFFS      20
#define TC_COEFFS        16
#define BUFFER_CHANNELS  4
#define BUFFER_CAPACITY  1000
#define RAW_SETTINGS     9
#define CALIB_MAGIC      0x43414C42u /* "CALB" */
#define CALIB_AREA       16384 /* one flash location: calibration, then its backup */
#define CALIB_HALF       8192

struct calib_conditions {
    char company[32];
    char operator_name[32];
    uint16_t year;
    uint8_t month, day, hour, minute;
    float temperature, inlet_pressure, diff_pressure;
    uint8_t real_gas;
    float accuracy_setpoint, accuracy_fullscale;
};

/* a calibration, as stored in a flash location and as the current calibration (MCB data) */
struct calib {
    uint32_t magic;
    uint8_t valid; /* 0: an empty record (an empty backup) */
    char description[64];
    uint32_t medium_id;
    int8_t prefix;
    uint8_t unit, timebase;
    float fullscale;
    uint8_t lin_type;
    uint32_t lin_count;
    float lin_x[LIN_POINTS], lin_y[LIN_POINTS];
    struct calib_conditions initial, recalib;
    uint16_t tc_ref;
    float tc_ref_temp;
    uint32_t tc_coeff_count;
    float tc_coeffs[TC_COEFFS];
};

struct raw_value {
    uint8_t len;
    uint8_t data[255];
};

struct buffer_clock {
    double since; /* samples before this time are read or lost */
    uint32_t lost;
};

struct device {
    int present;
    uint8_t address;
    uint32_t baud;
    uint8_t fw_major, fw_minor;
    char info[4][64]; /* product type, product name, article code, serial number */
    uint16_t reply_delay;
    uint8_t access_level, volatile_info;
    uint32_t error_state;
    uint8_t last_error;
    double started;
    int broadcast_pending;
    uint8_t broadcast_cmd, broadcast_state, broadcast_len, broadcast_data[255];

    float setpoint; /* normalized */
    uint8_t setpoint_persist;
    uint8_t setpoint_source, volatile_source;
    int volatile_source_set;
    uint8_t gen_waveform;
    float gen_low, gen_high, gen_high_ms, gen_low_ms;
    struct calib current;
    int32_t selected;
    struct calib sensor_fields[SENSOR_FIELDS];
    int32_t sensor_link[SENSOR_FIELDS];
    uint8_t eeprom[EEPROM_SIZE], mcu[MCU_SIZE], user_mem[USER_MEM_SIZE];
    uint8_t *flash;
    uint8_t slowdown;
    uint8_t channels[BUFFER_CHANNELS];
    struct buffer_clock value_buffer, signal_buffer;
    int8_t user_prefix;
    uint8_t user_unit, user_timebase;
    float amp_config[6]; /* Rshunt, Rfb, Rn, Rsel3, Rsel2, Rsel1 */
    uint8_t amp_sel[3];  /* Sel3, Sel2, Sel1 */
    float amp_soft_gain;
    uint8_t valve_source;
    float valve_user_value;
    uint8_t device_type, use_address_switches;
    uint8_t devicenet_mac_id, devicenet_baud, devicenet_prod, devicenet_cons;
    float user_gain;
    uint8_t coeff_count;
    float coeffs[CTRL_COEFFS];
    uint8_t use_pressure_gain, use_gas_temp_comp;
    float inlet_pressure, inlet_gas_temperature;
    struct raw_value raw[RAW_SETTINGS];
};

/* ShdlcDriver.c: the device at aAddress on the bus of an open port, heard at the port's baud rate */
uint32_t sim_find(uint32_t aPortHandle, uint8_t aAddress, struct device **aDevice);
/* ShdlcDriver.c: the text of an SHDLC driver error code */
const char *sim_translate(uint32_t aErrorCode);
/* ShdlcDriver.c: the error code of a device's answer state (remembered as the device's last error) */
uint32_t sim_answer(struct device *d, uint8_t aState);
/* ShdlcDriver.c: copies a string into the caller's buffer of aMaxSize bytes, if it fits */
uint32_t sim_copy_string(char *aTarget, uint32_t aMaxSize, const char *aSource);
double sim_now(void);

/* device.c: the simulated SFC5xxx */
void device_create(struct device *d, uint8_t aAddress, uint8_t aFwMajor, uint8_t aFwMinor, unsigned aSerial);
void device_factory_settings(struct device *d);
void device_reset(struct device *d);
uint8_t device_command(struct device *d, uint8_t aCmd, const uint8_t *aTx, uint8_t aTxLen, uint8_t *aRx, uint8_t *aRxLen);
float device_flow(const struct device *d);
float device_temperature(const struct device *d);
uint16_t device_raw_flow(const struct device *d, uint8_t aSensor);
uint16_t device_raw_thermal_conductivity(const struct device *d, int aClosedValve, int aTempComp);
int device_scale(const struct device *d, uint8_t aRepresentation, float *aFactor);
uint32_t device_flash_offset(uint32_t aLocation);
int device_read_calib(const struct device *d, uint32_t aOffset, struct calib *c);
void device_write_calib(struct device *d, uint32_t aOffset, const struct calib *c);
void device_clear_buffers(struct device *d);
uint8_t device_default_coefficients(float *aCoefficients);
uint8_t *device_memory(struct device *d, uint8_t aType, uint32_t *aSize);

#endif
