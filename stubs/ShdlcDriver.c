/*
 * Stand-in, not the maker's code: ShdlcDriver.dll, the native SHDLC driver, for Linux (see README,
 * "Stand-ins"). Built by the project's build as ShdlcDriver.dll.so beside the test and example
 * binaries. Each port (COM1..COM255) leads to a simulated bus of SFC5xxx devices (device.c), laid
 * out by the environment variable SHDLC_STANDIN_DEVICES, e.g. "0:1.63,3:1.30" (address:firmware);
 * without it, one device at address 0 with firmware 1.63. A port's devices keep their state while
 * the process runs, across ClosePort and OpenPort. A frame to an address with no device, or whose
 * device listens at another baud rate than the port, times out at once.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#include "sim.h"

#define MAX_PORTS   16
#define MAX_DEVICES 16
#define COM_PORTS   256
#define BAUDRATE_BROADCAST_CMD 0x91

typedef void (*FwUpdateCallback)(uint32_t aProgressPercent);

struct bus {
    struct device devices[MAX_DEVICES];
};

struct port {
    uint32_t handle; /* 0: slot free */
    uint8_t com;
    uint8_t type;
    uint32_t baud;
    int locked;
    char config[128];
};

static struct bus *buses[COM_PORTS];
static struct port ports[MAX_PORTS];
static uint32_t last_handle;

double sim_now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (double)ts.tv_sec + (double)ts.tv_nsec / 1e9;
}

static struct bus *bus_of(uint8_t aCom)
{
    if (buses[aCom] != NULL)
        return buses[aCom];
    struct bus *bus = calloc(1, sizeof *bus);
    const char *layout = getenv("SHDLC_STANDIN_DEVICES");
    char *copy = strdup(layout != NULL && *layout != '\0' ? layout : "0:1.63");
    char *save = NULL;
    int n = 0;
    for (char *entry = strtok_r(copy, ",", &save); entry != NULL && n < MAX_DEVICES; entry = strtok_r(NULL, ",", &save)) {
        unsigned address, major, minor;
        int end = 0;
        if (sscanf(entry, " %u : %u . %u %n", &address, &major, &minor, &end) == 3 && entry[end] == '\0' &&
            address <= 254 && major <= 255 && minor <= 255) {
            device_create(&bus->devices[n], (uint8_t)address, (uint8_t)major, (uint8_t)minor, aCom * 1000u + address);
            n++;
        }
    }
    free(copy);
    buses[aCom] = bus;
    return bus;
}

static struct port *port_of(uint32_t aPortHandle)
{
    for (int i = 0; i < MAX_PORTS; i++)
        if (aPortHandle != 0 && ports[i].handle == aPortHandle)
            return &ports[i];
    return NULL;
}

/* device aIndex of the port's bus, where it is present and listens at the port's baud rate */
static struct device *heard(const struct port *aPort, int aIndex)
{
    struct device *d = &bus_of(aPort->com)->devices[aIndex];
    return d->present && d->baud == aPort->baud ? d : NULL;
}

uint32_t sim_find(uint32_t aPortHandle, uint8_t aAddress, struct device **aDevice)
{
    struct port *port = port_of(aPortHandle);
    if (port == NULL)
        return ERR_PORT_HANDLE;
    for (int i = 0; i < MAX_DEVICES; i++) {
        struct device *d = heard(port, i);
        if (d != NULL && d->address == aAddress) {
            *aDevice = d;
            return ERR_OK;
        }
    }
    return ERR_TIMEOUT;
}

uint32_t sim_answer(struct device *d, uint8_t aState)
{
    if (aState == ST_OK)
        return ERR_OK;
    d->last_error = aState;
    return DEV_STATE(aState);
}

uint32_t sim_copy_string(char *aTarget, uint32_t aMaxSize, const char *aSource)
{
    if (strlen(aSource) >= aMaxSize)
        return ERR_BUFFER_SIZE;
    strcpy(aTarget, aSource);
    return ERR_OK;
}

const char *sim_translate(uint32_t aErrorCode)
{
    switch (aErrorCode) {
    case ERR_OK: return "No error.";
    case ERR_PORT_TYPE: return "Unknown port type.";
    case ERR_PORT_CONFIG: return "Malformed port configuration (expected e.g. \"COM1, 115200, echoOn\").";
    case ERR_PORT_HANDLE: return "Invalid port handle: the port is not open.";
    case ERR_PORT_IN_USE: return "The port is already open.";
    case ERR_PORT_LOCKED: return "The port is already locked.";
    case ERR_PORT_NOT_LOCKED: return "The port is not locked.";
    case ERR_BUFFER_SIZE: return "The answer does not fit the given buffer.";
    case ERR_TIMEOUT: return "Timeout: no device answered at this address.";
    case ERR_PARAMETER: return "Invalid parameter.";
    case DEV_STATE(ST_DATA_SIZE): return "Device error: wrong data size.";
    case DEV_STATE(ST_UNKNOWN_CMD): return "Device error: unknown command.";
    case DEV_STATE(ST_NO_ACCESS): return "Device error: no access right for this command.";
    case DEV_STATE(ST_RANGE): return "Device error: parameter out of range.";
    case DEV_STATE(ST_NOT_NOW): return "Device error: command not possible in the device's current state.";
    case ERR_FW_FILE: return "Firmware update: the hex file can't be read.";
    case ERR_FW_FORMAT: return "Firmware update: the file is no valid Intel HEX file.";
    case ERR_FW_CHECKSUM: return "Firmware update: checksum error in the hex file.";
    default: return "Unknown error code.";
    }
}

const char *TranslateErrorCode(uint32_t aErrorCode)
{
    return sim_translate(aErrorCode);
}

uint32_t OpenPort(uint8_t aPortType, const char *aPortConfig, uint32_t *aPortHandle)
{
    unsigned com, baud;
    char echo[16];
    int end = 0;
    if (aPortType != 0)
        return ERR_PORT_TYPE;
    if (aPortConfig == NULL ||
        sscanf(aPortConfig, " COM%u , %u , %15[A-Za-z] %n", &com, &baud, echo, &end) != 3 || aPortConfig[end] != '\0' ||
        com < 1 || com >= COM_PORTS || baud == 0 || (strcmp(echo, "echoOn") != 0 && strcmp(echo, "echoOff") != 0))
        return ERR_PORT_CONFIG;
    struct port *free_slot = NULL;
    for (int i = 0; i < MAX_PORTS; i++) {
        if (ports[i].handle != 0 && ports[i].com == com)
            return ERR_PORT_IN_USE;
        if (ports[i].handle == 0 && free_slot == NULL)
            free_slot = &ports[i];
    }
    if (free_slot == NULL)
        return ERR_PARAMETER;
    bus_of((uint8_t)com);
    memset(free_slot, 0, sizeof *free_slot);
    free_slot->handle = ++last_handle;
    free_slot->com = (uint8_t)com;
    free_slot->type = aPortType;
    free_slot->baud = baud;
    snprintf(free_slot->config, sizeof free_slot->config, "%s", aPortConfig);
    *aPortHandle = free_slot->handle;
    return ERR_OK;
}

uint32_t ClosePort(uint32_t aPortHandle)
{
    struct port *port = port_of(aPortHandle);
    if (port == NULL)
        return ERR_PORT_HANDLE;
    port->handle = 0;
    return ERR_OK;
}

uint32_t GetPortInformation(uint32_t aPortHandle, uint8_t *aPortType, char *aPortConfig, uint32_t aStringMaxSize)
{
    struct port *port = port_of(aPortHandle);
    if (port == NULL)
        return ERR_PORT_HANDLE;
    *aPortType = port->type;
    return sim_copy_string(aPortConfig, aStringMaxSize, port->config);
}

uint32_t LockPort(uint32_t aPortHandle)
{
    struct port *port = port_of(aPortHandle);
    if (port == NULL)
        return ERR_PORT_HANDLE;
    if (port->locked)
        return ERR_PORT_LOCKED;
    port->locked = 1;
    return ERR_OK;
}

uint32_t UnlockPort(uint32_t aPortHandle)
{
    struct port *port = port_of(aPortHandle);
    if (port == NULL)
        return ERR_PORT_HANDLE;
    if (!port->locked)
        return ERR_PORT_NOT_LOCKED;
    port->locked = 0;
    return ERR_OK;
}

uint32_t Transceive(uint32_t aPortHandle, uint8_t aSlaveAdr, uint32_t aResponseTimeoutMs, uint8_t aCommand, const uint8_t *aTxData,
                    uint8_t aTxDataLength, uint8_t *aState, uint8_t *aRxData, uint8_t *aRxDataLength)
{
    struct device *d;
    *aState = ST_OK;
    *aRxDataLength = 0;
    uint32_t error = sim_find(aPortHandle, aSlaveAdr, &d);
    if (error != ERR_OK)
        return error;
    *aState = device_command(d, aCommand, aTxData, aTxDataLength, aRxData, aRxDataLength);
    return sim_answer(d, *aState);
}

/* every device that hears the port executes the command and keeps its answer for GetBroadcastResponse */
uint32_t TransmitBroadcast(uint32_t aPortHandle, uint8_t aCommand, const uint8_t *aTxData, uint8_t aTxDataLength)
{
    struct port *port = port_of(aPortHandle);
    if (port == NULL)
        return ERR_PORT_HANDLE;
    for (int i = 0; i < MAX_DEVICES; i++) {
        struct device *d = heard(port, i);
        if (d == NULL)
            continue;
        d->broadcast_pending = 1;
        d->broadcast_cmd = aCommand;
        d->broadcast_state = device_command(d, aCommand, aTxData, aTxDataLength, d->broadcast_data, &d->broadcast_len);
        if (d->broadcast_state != ST_OK)
            d->last_error = d->broadcast_state;
    }
    return ERR_OK;
}

uint32_t GetBroadcastResponse(uint32_t aPortHandle, uint8_t aSlaveAdr, uint32_t aResponseTimeoutMs, uint8_t *aCommand, uint8_t *aState,
                              uint8_t *aRxData, uint8_t *aRxDataLength)
{
    struct device *d;
    *aCommand = 0;
    *aState = ST_OK;
    *aRxDataLength = 0;
    uint32_t error = sim_find(aPortHandle, aSlaveAdr, &d);
    if (error != ERR_OK)
        return error;
    if (!d->broadcast_pending)
        return ERR_TIMEOUT;
    d->broadcast_pending = 0;
    *aCommand = d->broadcast_cmd;
    *aState = d->broadcast_state;
    memcpy(aRxData, d->broadcast_data, d->broadcast_len);
    *aRxDataLength = d->broadcast_len;
    return *aState == ST_OK ? ERR_OK : DEV_STATE(*aState);
}

uint32_t GetDeviceInfo(uint32_t aPortHandle, uint8_t aSlaveAdr, uint32_t aResponseTimeoutMs, uint8_t aInfoType, char *aInfo,
                       uint32_t aStringMaxSize)
{
    DEVICE_OR_RETURN
    if (aInfoType > 3)
        return sim_answer(d, ST_RANGE);
    return sim_copy_string(aInfo, aStringMaxSize, d->info[aInfoType]);
}

/* product name (1), article code (2) and serial number (3) are writable */
uint32_t SetDeviceInfo(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aInfoType, const char *aInfo)
{
    DEVICE_OR_RETURN
    if (aInfoType < 1 || aInfoType > 3)
        return sim_answer(d, ST_RANGE);
    if (strlen(aInfo) >= sizeof d->info[aInfoType])
        return sim_answer(d, ST_DATA_SIZE);
    strcpy(d->info[aInfoType], aInfo);
    return ERR_OK;
}

static int valid_baudrate(uint32_t aBaudrate)
{
    static const uint32_t rates[] = {9600, 19200, 38400, 57600, 115200, 230400, 460800};
    for (size_t i = 0; i < sizeof rates / sizeof rates[0]; i++)
        if (rates[i] == aBaudrate)
            return 1;
    return 0;
}

/* mode 0: the device at aSlaveAdr; 1: broadcast to every device; 2: one device's answer to that broadcast */
uint32_t SetBaudrate(uint32_t aPortHandle, uint8_t aMode, uint8_t aSlaveAdr, uint32_t aBaudrate, uint8_t aUpdateDll)
{
    struct port *port = port_of(aPortHandle);
    struct device *d;
    uint32_t error;
    if (port == NULL)
        return ERR_PORT_HANDLE;
    switch (aMode) {
    case 0:
        error = sim_find(aPortHandle, aSlaveAdr, &d);
        if (error != ERR_OK)
            return error;
        if (!valid_baudrate(aBaudrate))
            return sim_answer(d, ST_RANGE);
        d->baud = aBaudrate;
        break;
    case 1:
        if (!valid_baudrate(aBaudrate))
            return ERR_PARAMETER;
        for (int i = 0; i < MAX_DEVICES; i++) {
            if ((d = heard(port, i)) == NULL)
                continue;
            d->baud = aBaudrate;
            d->broadcast_pending = 1;
            d->broadcast_cmd = BAUDRATE_BROADCAST_CMD;
            d->broadcast_state = ST_OK;
            d->broadcast_len = 0;
        }
        break;
    case 2:
        error = sim_find(aPortHandle, aSlaveAdr, &d);
        if (error != ERR_OK)
            return error;
        if (!d->broadcast_pending || d->broadcast_cmd != BAUDRATE_BROADCAST_CMD)
            return ERR_TIMEOUT;
        d->broadcast_pending = 0;
        return ERR_OK;
    default:
        return ERR_PARAMETER;
    }
    if (aUpdateDll)
        port->baud = aBaudrate;
    return ERR_OK;
}

uint32_t GetBaudrate(uint32_t aPortHandle, uint8_t aSlaveAdr, uint32_t *aBaudrate)
{
    DEVICE_OR_RETURN
    *aBaudrate = d->baud;
    return ERR_OK;
}

static int hex_value(char c)
{
    if (c >= '0' && c <= '9')
        return c - '0';
    if (c >= 'A' && c <= 'F')
        return c - 'A' + 10;
    if (c >= 'a' && c <= 'f')
        return c - 'a' + 10;
    return -1;
}

/* checks one Intel HEX record: ':', count, address, type, data, checksum; *aType gets the record type */
static uint32_t check_record(const char *aLine, size_t aLength, int *aType)
{
    uint8_t bytes[261];
    size_t count = (aLength - 1) / 2;
    if (aLength < 11 || aLine[0] != ':' || (aLength - 1) % 2 != 0 || count > sizeof bytes)
        return ERR_FW_FORMAT;
    unsigned sum = 0;
    for (size_t i = 0; i < count; i++) {
        int high = hex_value(aLine[1 + 2 * i]), low = hex_value(aLine[2 + 2 * i]);
        if (high < 0 || low < 0)
            return ERR_FW_FORMAT;
        bytes[i] = (uint8_t)(high << 4 | low);
        sum += bytes[i];
    }
    if (count != (size_t)bytes[0] + 5 || bytes[3] > 5)
        return ERR_FW_FORMAT;
    if ((sum & 0xFF) != 0)
        return ERR_FW_CHECKSUM;
    *aType = bytes[3];
    return ERR_OK;
}

/* checks every record of the file (up to its end-of-file record), then downloads it record by record,
   reporting the progress; the device restarts with the new firmware */
uint32_t UpdateFirmware(uint32_t aPortHandle, uint8_t aSlaveAdr, const char *aHexFilePath, uint32_t aMicrocontroller,
                        FwUpdateCallback aCallback, uint8_t aEmergency)
{
    DEVICE_OR_RETURN
    FILE *file = aHexFilePath != NULL ? fopen(aHexFilePath, "r") : NULL;
    if (file == NULL)
        return ERR_FW_FILE;
    char line[600];
    uint32_t error = ERR_OK;
    unsigned records = 0;
    int type = -1;
    while (error == ERR_OK && fgets(line, sizeof line, file) != NULL) {
        size_t length = strcspn(line, "\r\n");
        if (length == 0)
            continue;
        if (type == 1 || (length == strlen(line) && !feof(file)))
            error = ERR_FW_FORMAT; /* a record after the end of file record, or a line too long */
        else
            error = check_record(line, length, &type);
        records++;
    }
    fclose(file);
    if (error == ERR_OK && type != 1)
        error = ERR_FW_FORMAT;
    if (error != ERR_OK)
        return error;
    unsigned reported = 0;
    for (unsigned i = 1; i <= records; i++) {
        unsigned percent = i * 100 / records;
        if (aCallback != NULL && percent != reported)
            aCallback(percent);
        reported = percent;
    }
    device_reset(d);
    return ERR_OK;
}

uint32_t GetDeviceErrorState(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aFlags, uint32_t *aErrorState, uint8_t *aLastError)
{
    DEVICE_OR_RETURN
    *aErrorState = d->error_state;
    *aLastError = d->last_error;
    if (aFlags & 0x01) {
        d->error_state = 0;
        d->last_error = 0;
    }
    return ERR_OK;
}

uint32_t GetProductSubType(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t *aProductSubType)
{
    DEVICE_OR_RETURN
    *aProductSubType = 0x01;
    return ERR_OK;
}

uint32_t GetVersionNbr(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t *aFwMajor, uint8_t *aFwMinor, uint8_t *aFwDebug,
                       uint8_t *aHwMajor, uint8_t *aHwMinor, uint8_t *aShdlcMajor, uint8_t *aShdlcMinor)
{
    DEVICE_OR_RETURN
    *aFwMajor = d->fw_major;
    *aFwMinor = d->fw_minor;
    *aFwDebug = 0;
    *aHwMajor = 1;
    *aHwMinor = 0;
    *aShdlcMajor = 1;
    *aShdlcMinor = 0;
    return ERR_OK;
}

uint32_t GetSystemUpTime(uint32_t aPortHandle, uint8_t aSlaveAdr, uint32_t *aSystemUpTime)
{
    DEVICE_OR_RETURN
    *aSystemUpTime = (uint32_t)(sim_now() - d->started);
    return ERR_OK;
}

uint32_t GetReplyDelay(uint32_t aPortHandle, uint8_t aSlaveAdr, uint16_t *aReplyDelay)
{
    DEVICE_OR_RETURN
    *aReplyDelay = d->reply_delay;
    return ERR_OK;
}

uint32_t SetReplyDelay(uint32_t aPortHandle, uint8_t aSlaveAdr, uint16_t aReplyDelay)
{
    DEVICE_OR_RETURN
    d->reply_delay = aReplyDelay;
    return ERR_OK;
}

uint32_t DeviceReset(uint32_t aPortHandle, uint8_t aSlaveAdr)
{
    DEVICE_OR_RETURN
    device_reset(d);
    return ERR_OK;
}

/* mode 0: the device at aSlaveAdr takes the new address and answers there only */
uint32_t SetDeviceAddress(uint32_t aPortHandle, uint8_t aMode, uint8_t aSlaveAdr, uint8_t aNewSlaveAdr)
{
    struct device *d;
    if (aMode != 0)
        return port_of(aPortHandle) == NULL ? ERR_PORT_HANDLE : ERR_PARAMETER;
    uint32_t error = sim_find(aPortHandle, aSlaveAdr, &d);
    if (error != ERR_OK)
        return error;
    if (aNewSlaveAdr > 254)
        return sim_answer(d, ST_RANGE);
    d->address = aNewSlaveAdr;
    return ERR_OK;
}

uint32_t GetDeviceAddress(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t *aDeviceAdr)
{
    DEVICE_OR_RETURN
    *aDeviceAdr = d->address;
    return ERR_OK;
}

/* settings back to their factory values; address, baud rate, identity and memories stay */
uint32_t FactoryReset(uint32_t aPortHandle, uint8_t aSlaveAdr)
{
    DEVICE_OR_RETURN
    device_factory_settings(d);
    return ERR_OK;
}

uint32_t GetAccessLevelAdv(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t *aAccessLevel, uint8_t *aVolatileInfo)
{
    DEVICE_OR_RETURN
    *aAccessLevel = d->access_level;
    *aVolatileInfo = d->volatile_info;
    return ERR_OK;
}

uint32_t GetAccessLevel(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t *aAccessLevel)
{
    uint8_t volatile_info;
    return GetAccessLevelAdv(aPortHandle, aSlaveAdr, aAccessLevel, &volatile_info);
}

/* levels 0..3; the access level falls back to 0 at a reset */
uint32_t SetAccessLevelAdv(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aAccessLevel, uint8_t aVolatileInfo, uint64_t aPassword)
{
    DEVICE_OR_RETURN
    if (aAccessLevel > 3 || aVolatileInfo > 1)
        return sim_answer(d, ST_RANGE);
    d->access_level = aAccessLevel;
    d->volatile_info = aVolatileInfo;
    return ERR_OK;
}

uint32_t SetAccessLevel(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aAccessLevel, uint64_t aPassword)
{
    DEVICE_OR_RETURN
    return SetAccessLevelAdv(aPortHandle, aSlaveAdr, aAccessLevel, d->volatile_info, aPassword);
}
