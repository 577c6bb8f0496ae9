/*
 * Stand-in, not the maker's code: SFC5xxxDriver.dll, the native SFC5xxx driver, for Linux (see
 * README, "Stand-ins"). Built as SFC5xxxDriver.dll.so, linked against the ShdlcDriver.dll stand-in,
 * and acting on the devices of its simulated bus: the port handle and slave address select the
 * device (sim_find), with the same timeout and handle errors. Only the functions that
 * SFC5xxxDeviceBase calls are here; the rest of the driver's functions stay unimplemented.
 */
#include <string.h>

#include "sim.h"

#define ERR_SFC_NO_CALIBRATION 0x0401u /* the flash location holds no valid calibration */
#define ERR_SFC_MEMORY_RANGE   0x0402u /* memory access outside the region */
#define ERR_SFC_ANSWER_LENGTH  0x0404u /* the device's answer has a wrong length */
#define BUFFER_VALUES          60      /* values the caller's buffer holds */

/* a setting that the Set function writes (up to aMax) and the Get function reads back */
#define SETTING(aSetName, aGetName, aType, aField, aMax)                                  \
    uint32_t aSetName(uint32_t aPortHandle, uint8_t aSlaveAdr, aType aValue)              \
    {                                                                                     \
        DEVICE_OR_RETURN                                                                  \
        if (aValue > (aMax))                                                              \
            return sim_answer(d, ST_RANGE);                                               \
        d->aField = aValue;                                                               \
        return ERR_OK;                                                                    \
    }                                                                                     \
    uint32_t aGetName(uint32_t aPortHandle, uint8_t aSlaveAdr, aType *aValue)             \
    {                                                                                     \
        DEVICE_OR_RETURN                                                                  \
        *aValue = d->aField;                                                              \
        return ERR_OK;                                                                    \
    }

#define ANY_FLOAT 3.4e38f

#define CONDITION_OUT_PARAMS                                                                                           \
    char *aCompany, uint32_t aCompanyMaxSize, char *aOperator, uint32_t aOperatorMaxSize, uint16_t *aYear,             \
        uint8_t *aMonth, uint8_t *aDay, uint8_t *aHour, uint8_t *aMinute, float *aTemperature, float *aInletPressure, \
        float *aDiffPressure, uint8_t *aRealGas, float *aAccuracySetpoint, float *aAccuracyFullscale
#define CONDITION_OUT_ARGS                                                                                             \
    aCompany, aCompanyMaxSize, aOperator, aOperatorMaxSize, aYear, aMonth, aDay, aHour, aMinute, aTemperature,         \
        aInletPressure, aDiffPressure, aRealGas, aAccuracySetpoint, aAccuracyFullscale
#define CONDITION_IN_PARAMS                                                                                            \
    const char *aCompany, const char *aOperator, uint16_t aYear, uint8_t aMonth, uint8_t aDay, uint8_t aHour,          \
        uint8_t aMinute, float aTemperature, float aInletPressure, float aDiffPressure, uint8_t aRealGas,             \
        float aAccuracySetpoint, float aAccuracyFullscale
#define CONDITION_IN_ARGS                                                                                              \
    aCompany, aOperator, aYear, aMonth, aDay, aHour, aMinute, aTemperature, aInletPressure, aDiffPressure, aRealGas,  \
        aAccuracySetpoint, aAccuracyFullscale

const char *TranslateErrorCode(uint32_t aErrorCode)
{
    switch (aErrorCode) {
    case ERR_SFC_NO_CALIBRATION: return "SFC5xxx: the flash location holds no valid calibration.";
    case ERR_SFC_MEMORY_RANGE: return "SFC5xxx: memory access outside the memory region.";
    case ERR_SFC_ANSWER_LENGTH: return "SFC5xxx: the device's answer has a wrong length.";
    default: return sim_translate(aErrorCode);
    }
}

/* ---- flow and setpoint ---- */

uint32_t ReadMeasuredValue(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aRepresentation, float *aMeasuredValue)
{
    float factor;
    DEVICE_OR_RETURN
    uint8_t state = device_scale(d, aRepresentation, &factor);
    if (state == ST_OK)
        *aMeasuredValue = device_flow(d) * factor;
    return sim_answer(d, state);
}

uint32_t ReadMeasuredValues2Sensors(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aRepresentation, float *aMeasuredValue1,
                                    float *aMeasuredValue2)
{
    uint32_t error = ReadMeasuredValue(aPortHandle, aSlaveAdr, aRepresentation, aMeasuredValue1);
    *aMeasuredValue2 = *aMeasuredValue1;
    return error;
}

/* the setpoint is kept normalized */
uint32_t SetSetpoint(uint32_t aPortHandle, uint8_t aSlaveAdr, float aSetpoint, uint8_t aRepresentation)
{
    float factor;
    DEVICE_OR_RETURN
    uint8_t state = device_scale(d, aRepresentation, &factor);
    if (state == ST_OK && factor == 0.0f)
        state = ST_RANGE;
    if (state == ST_OK)
        d->setpoint = aSetpoint / factor;
    return sim_answer(d, state);
}

uint32_t GetSetpoint(uint32_t aPortHandle, uint8_t aSlaveAdr, float *aSetpoint, uint8_t aRepresentation)
{
    float factor;
    DEVICE_OR_RETURN
    uint8_t state = device_scale(d, aRepresentation, &factor);
    if (state == ST_OK)
        *aSetpoint = d->setpoint * factor;
    return sim_answer(d, state);
}

uint32_t SetSetpointAndReadMeasuredValue(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aRepresentation, float aSetpoint,
                                         float *aMeasuredFlow)
{
    uint32_t error = SetSetpoint(aPortHandle, aSlaveAdr, aSetpoint, aRepresentation);
    return error != ERR_OK ? error : ReadMeasuredValue(aPortHandle, aSlaveAdr, aRepresentation, aMeasuredFlow);
}

uint32_t SetSetpointAndReadMeasuredValues2Sensors(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aRepresentation, float aSetpoint,
                                                  float *aMeasuredFlow1, float *aMeasuredFlow2)
{
    uint32_t error = SetSetpoint(aPortHandle, aSlaveAdr, aSetpoint, aRepresentation);
    return error != ERR_OK ? error : ReadMeasuredValues2Sensors(aPortHandle, aSlaveAdr, aRepresentation, aMeasuredFlow1, aMeasuredFlow2);
}

/* ---- buffers: samples accrue at 1 kHz slowed by the slowdown factor ---- */

/* takes the value sets accrued since the last read, as many as the caller's buffer holds */
static uint32_t take_value_sets(struct device *d, struct buffer_clock *aBuffer, uint32_t aSetSize, uint32_t *aLost,
                                uint32_t *aRemaining, float *aSamplingTime)
{
    double period = 0.001 * (d->slowdown != 0 ? d->slowdown : 1);
    uint64_t accrued = (uint64_t)((sim_now() - aBuffer->since) / period);
    uint64_t lost = accrued > BUFFER_CAPACITY ? accrued - BUFFER_CAPACITY : 0;
    uint64_t available = accrued - lost;
    uint64_t taken = available < BUFFER_VALUES / aSetSize ? available : BUFFER_VALUES / aSetSize;
    aBuffer->since += (double)(taken + lost) * period;
    *aLost = (uint32_t)lost;
    *aRemaining = (uint32_t)(available - taken);
    *aSamplingTime = (float)period;
    return (uint32_t)taken;
}

uint32_t ReadMeasuredValueBuffered(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aRepresentation, uint32_t *aLostValues,
                                   uint32_t *aRemainingValues, uint8_t *aValidValues, float *aSamplingTime, float *aBufferedValues)
{
    float factor;
    DEVICE_OR_RETURN
    *aValidValues = 0;
    if (device_scale(d, aRepresentation, &factor) != ST_OK)
        return sim_answer(d, ST_RANGE);
    uint32_t taken = take_value_sets(d, &d->value_buffer, 1, aLostValues, aRemainingValues, aSamplingTime);
    for (uint32_t i = 0; i < taken; i++)
        aBufferedValues[i] = device_flow(d) * factor;
    *aValidValues = (uint8_t)taken;
    return ERR_OK;
}

/* the values of the enabled channels, interleaved */
uint32_t ReadSignalBuffered(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aRepresentation, uint8_t *aNumberOfSignals,
                            uint32_t *aLostValues, uint32_t *aRemainingValues, uint8_t *aValidValues, float *aSamplingTime,
                            float *aBufferedValues)
{
    float factor, signals[BUFFER_CHANNELS];
    uint8_t enabled = 0;
    DEVICE_OR_RETURN
    *aNumberOfSignals = 0;
    *aValidValues = 0;
    if (device_scale(d, aRepresentation, &factor) != ST_OK)
        return sim_answer(d, ST_RANGE);
    for (int i = 0; i < BUFFER_CHANNELS; i++) {
        switch (d->channels[i]) {
        case 1: signals[enabled++] = device_flow(d) * factor; break;
        case 2: signals[enabled++] = d->setpoint * factor; break;
        case 3: signals[enabled++] = device_temperature(d); break;
        default: break;
        }
    }
    *aNumberOfSignals = enabled;
    if (enabled == 0)
        return ERR_OK;
    uint32_t taken = take_value_sets(d, &d->signal_buffer, enabled, aLostValues, aRemainingValues, aSamplingTime);
    for (uint32_t i = 0; i < taken * enabled; i++)
        aBufferedValues[i] = signals[i % enabled];
    *aValidValues = (uint8_t)(taken * enabled);
    return ERR_OK;
}

/* a new slowdown factor empties the buffers */
uint32_t SetSignalBufferConfiguration(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aSlowdownFactor)
{
    DEVICE_OR_RETURN
    d->slowdown = aSlowdownFactor;
    device_clear_buffers(d);
    return ERR_OK;
}

uint32_t GetSignalBufferConfiguration(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t *aSlowdownFactor, uint8_t *aNbrOfChannelsTotal,
                                      uint8_t *aNbrOfChannelsEnabled)
{
    DEVICE_OR_RETURN
    *aSlowdownFactor = d->slowdown;
    *aNbrOfChannelsTotal = BUFFER_CHANNELS;
    *aNbrOfChannelsEnabled = 0;
    for (int i = 0; i < BUFFER_CHANNELS; i++)
        *aNbrOfChannelsEnabled += d->channels[i] != 0;
    return ERR_OK;
}

uint32_t GetSignalBufferChannelConfig(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aChannelNbr, uint8_t *aBufferedSignal)
{
    DEVICE_OR_RETURN
    if (aChannelNbr >= BUFFER_CHANNELS)
        return sim_answer(d, ST_RANGE);
    *aBufferedSignal = d->channels[aChannelNbr];
    return ERR_OK;
}

/* ---- calibrations: flash locations, sensor calibration fields, the current calibration ---- */

uint32_t GetNumberOfFlashLocations(uint32_t aPortHandle, uint8_t aSlaveAdr, uint32_t *aNbrOfFlashLocations)
{
    DEVICE_OR_RETURN
    *aNbrOfFlashLocations = FLASH_LOCATIONS;
    return ERR_OK;
}

uint32_t GetLinkedFlashLocationOfSensorCalibField(uint32_t aPortHandle, uint8_t aSlaveAdr, uint32_t aSensorCalibField,
                                                  int32_t *aFlashLocation)
{
    DEVICE_OR_RETURN
    if (aSensorCalibField >= SENSOR_FIELDS)
        return sim_answer(d, ST_RANGE);
    *aFlashLocation = d->sensor_link[aSensorCalibField];
    return ERR_OK;
}

/* the calibration stored at a flash location (zeroed where there is none) */
static uint32_t flash_calib(uint32_t aPortHandle, uint8_t aSlaveAdr, uint32_t aFlashLocation, struct calib *c)
{
    DEVICE_OR_RETURN
    if (aFlashLocation >= FLASH_LOCATIONS)
        return sim_answer(d, ST_RANGE);
    if (device_read_calib(d, device_flash_offset(aFlashLocation), c) != 1)
        memset(c, 0, sizeof *c);
    return ERR_OK;
}

static uint32_t current_calib(uint32_t aPortHandle, uint8_t aSlaveAdr, struct calib *c)
{
    DEVICE_OR_RETURN
    *c = d->current;
    return ERR_OK;
}

static uint32_t put_info(uint32_t aError, const struct calib *c, char *aMediumDescription, uint32_t aStringMaxSize, uint32_t *aMediumId,
                         int8_t *aPrefix, uint8_t *aUnit, uint8_t *aTimebase, float *aFullscaleFlow)
{
    if (aError != ERR_OK)
        return aError;
    *aMediumId = c->medium_id;
    *aPrefix = c->prefix;
    *aUnit = c->unit;
    *aTimebase = c->timebase;
    *aFullscaleFlow = c->fullscale;
    return sim_copy_string(aMediumDescription, aStringMaxSize, c->description);
}

static uint32_t put_conditions(uint32_t aError, const struct calib_conditions *k, CONDITION_OUT_PARAMS)
{
    if (aError != ERR_OK)
        return aError;
    *aYear = k->year;
    *aMonth = k->month;
    *aDay = k->day;
    *aHour = k->hour;
    *aMinute = k->minute;
    *aTemperature = k->temperature;
    *aInletPressure = k->inlet_pressure;
    *aDiffPressure = k->diff_pressure;
    *aRealGas = k->real_gas;
    *aAccuracySetpoint = k->accuracy_setpoint;
    *aAccuracyFullscale = k->accuracy_fullscale;
    uint32_t error = sim_copy_string(aCompany, aCompanyMaxSize, k->company);
    return error != ERR_OK ? error : sim_copy_string(aOperator, aOperatorMaxSize, k->operator_name);
}

uint32_t GetFlashCalibInfo(uint32_t aPortHandle, uint8_t aSlaveAdr, uint32_t aFlashLocation, uint8_t *aIsCalibValid,
                           char *aMediumDescription, uint32_t aStringMaxSize, uint32_t *aMediumId, int8_t *aPrefix, uint8_t *aUnit,
                           uint8_t *aTimebase, float *aFullscaleFlow)
{
    struct calib c;
    uint32_t error = flash_calib(aPortHandle, aSlaveAdr, aFlashLocation, &c);
    *aIsCalibValid = error == ERR_OK && c.valid;
    return put_info(error, &c, aMediumDescription, aStringMaxSize, aMediumId, aPrefix, aUnit, aTimebase, aFullscaleFlow);
}

uint32_t GetFlashCalibInfoInitialCalib(uint32_t aPortHandle, uint8_t aSlaveAdr, uint32_t aFlashLocation, CONDITION_OUT_PARAMS)
{
    struct calib c;
    uint32_t error = flash_calib(aPortHandle, aSlaveAdr, aFlashLocation, &c);
    return put_conditions(error, &c.initial, CONDITION_OUT_ARGS);
}

uint32_t GetFlashCalibInfoRecalibration(uint32_t aPortHandle, uint8_t aSlaveAdr, uint32_t aFlashLocation, CONDITION_OUT_PARAMS)
{
    struct calib c;
    uint32_t error = flash_calib(aPortHandle, aSlaveAdr, aFlashLocation, &c);
    return put_conditions(error, &c.recalib, CONDITION_OUT_ARGS);
}

uint32_t GetFlashCalibInfoThermalConductReference(uint32_t aPortHandle, uint8_t aSlaveAdr, uint32_t aFlashLocation, uint16_t *aReference)
{
    struct calib c;
    uint32_t error = flash_calib(aPortHandle, aSlaveAdr, aFlashLocation, &c);
    if (error == ERR_OK)
        *aReference = c.tc_ref;
    return error;
}

uint32_t GetCurrentCalibInfo(uint32_t aPortHandle, uint8_t aSlaveAdr, char *aMediumDescription, uint32_t aStringMaxSize, uint32_t *aMediumId,
                             int8_t *aPrefix, uint8_t *aUnit, uint8_t *aTimebase, float *aFullscaleFlow)
{
    struct calib c;
    uint32_t error = current_calib(aPortHandle, aSlaveAdr, &c);
    return put_info(error, &c, aMediumDescription, aStringMaxSize, aMediumId, aPrefix, aUnit, aTimebase, aFullscaleFlow);
}

uint32_t GetCurrentCalibInfoInitialCalib(uint32_t aPortHandle, uint8_t aSlaveAdr, CONDITION_OUT_PARAMS)
{
    struct calib c;
    uint32_t error = current_calib(aPortHandle, aSlaveAdr, &c);
    return put_conditions(error, &c.initial, CONDITION_OUT_ARGS);
}

uint32_t GetCurrentCalibInfoRecalibration(uint32_t aPortHandle, uint8_t aSlaveAdr, CONDITION_OUT_PARAMS)
{
    struct calib c;
    uint32_t error = current_calib(aPortHandle, aSlaveAdr, &c);
    return put_conditions(error, &c.recalib, CONDITION_OUT_ARGS);
}

uint32_t GetMCBDataInitialCalibCondition(uint32_t aPortHandle, uint8_t aSlaveAdr, CONDITION_OUT_PARAMS)
{
    return GetCurrentCalibInfoInitialCalib(aPortHandle, aSlaveAdr, CONDITION_OUT_ARGS);
}

uint32_t GetMCBDataRecalibCondition(uint32_t aPortHandle, uint8_t aSlaveAdr, CONDITION_OUT_PARAMS)
{
    return GetCurrentCalibInfoRecalibration(aPortHandle, aSlaveAdr, CONDITION_OUT_ARGS);
}

static uint32_t set_conditions(uint32_t aPortHandle, uint8_t aSlaveAdr, int aRecalib, CONDITION_IN_PARAMS)
{
    DEVICE_OR_RETURN
    struct calib_conditions *k = aRecalib ? &d->current.recalib : &d->current.initial;
    if (strlen(aCompany) >= sizeof k->company || strlen(aOperator) >= sizeof k->operator_name)
        return sim_answer(d, ST_DATA_SIZE);
    strcpy(k->company, aCompany);
    strcpy(k->operator_name, aOperator);
    k->year = aYear;
    k->month = aMonth;
    k->day = aDay;
    k->hour = aHour;
    k->minute = aMinute;
    k->temperature = aTemperature;
    k->inlet_pressure = aInletPressure;
    k->diff_pressure = aDiffPressure;
    k->real_gas = aRealGas;
    k->accuracy_setpoint = aAccuracySetpoint;
    k->accuracy_fullscale = aAccuracyFullscale;
    return ERR_OK;
}

uint32_t SetMCBDataInitialCalibCondition(uint32_t aPortHandle, uint8_t aSlaveAdr, CONDITION_IN_PARAMS)
{
    return set_conditions(aPortHandle, aSlaveAdr, 0, CONDITION_IN_ARGS);
}

uint32_t SetMCBDataRecalibCondition(uint32_t aPortHandle, uint8_t aSlaveAdr, CONDITION_IN_PARAMS)
{
    return set_conditions(aPortHandle, aSlaveAdr, 1, CONDITION_IN_ARGS);
}

uint32_t GetCurrentCalibInfoThermalConductReference(uint32_t aPortHandle, uint8_t aSlaveAdr, uint16_t *aReference)
{
    DEVICE_OR_RETURN
    *aReference = d->current.tc_ref;
    return ERR_OK;
}

SETTING(SetMCBDataThermalConductReference, GetMCBDataThermalConductReference, uint16_t, current.tc_ref, 0xFFFF)

/* saves a sensor calibration field to a flash location, which it is then linked to */
uint32_t SaveCalibration(uint32_t aPortHandle, uint8_t aSlaveAdr, uint32_t aSensorCalibField, uint32_t aFlashLocation)
{
    DEVICE_OR_RETURN
    if (aSensorCalibField >= SENSOR_FIELDS || aFlashLocation >= FLASH_LOCATIONS)
        return sim_answer(d, ST_RANGE);
    device_write_calib(d, device_flash_offset(aFlashLocation), &d->sensor_fields[aSensorCalibField]);
    for (int i = 0; i < SENSOR_FIELDS; i++)
        if (d->sensor_link[i] == (int32_t)aFlashLocation)
            d->sensor_link[i] = -1;
    d->sensor_link[aSensorCalibField] = (int32_t)aFlashLocation;
    return ERR_OK;
}

/* copies a flash location's calibration into the current calibration, and selects it if asked */
static uint32_t load_calib(uint32_t aPortHandle, uint8_t aSlaveAdr, int64_t aFlashLocation, int aSelect)
{
    struct calib c;
    DEVICE_OR_RETURN
    if (aFlashLocation < 0 || aFlashLocation >= FLASH_LOCATIONS)
        return sim_answer(d, ST_RANGE);
    if (device_read_calib(d, device_flash_offset((uint32_t)aFlashLocation), &c) != 1)
        return ERR_SFC_NO_CALIBRATION;
    d->current = c;
    if (aSelect)
        d->selected = (int32_t)aFlashLocation;
    return ERR_OK;
}

uint32_t LoadCalibration(uint32_t aPortHandle, uint8_t aSlaveAdr, uint32_t aFlashLocation, uint32_t aSensorCalib)
{
    return load_calib(aPortHandle, aSlaveAdr, aFlashLocation, 0);
}

uint32_t LoadAndSelectCalibration(uint32_t aPortHandle, uint8_t aSlaveAdr, uint32_t aFlashLocation)
{
    return load_calib(aPortHandle, aSlaveAdr, aFlashLocation, 1);
}

uint32_t SelectCalibration(uint32_t aPortHandle, uint8_t aSlaveAdr, int32_t aFlashLocation)
{
    return load_calib(aPortHandle, aSlaveAdr, aFlashLocation, 1);
}

uint32_t GetSelectedCalibration(uint32_t aPortHandle, uint8_t aSlaveAdr, int32_t *aFlashLocation)
{
    DEVICE_OR_RETURN
    *aFlashLocation = d->selected;
    return ERR_OK;
}

/* ---- memories ---- */

static uint32_t memory_range(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aType, uint32_t aStart, uint64_t aBytes, uint8_t **aMemory)
{
    uint32_t size;
    DEVICE_OR_RETURN
    *aMemory = device_memory(d, aType, &size);
    if (*aMemory == NULL)
        return sim_answer(d, ST_RANGE);
    if ((uint64_t)aStart + aBytes > size)
        return ERR_SFC_MEMORY_RANGE;
    *aMemory += aStart;
    return ERR_OK;
}

uint32_t MemReadData8(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aType, uint32_t aStartAdr, uint32_t aReadSize, uint8_t *aReadData)
{
    uint8_t *memory;
    uint32_t error = memory_range(aPortHandle, aSlaveAdr, aType, aStartAdr, aReadSize, &memory);
    if (error == ERR_OK)
        memcpy(aReadData, memory, aReadSize);
    return error;
}

uint32_t MemWriteData8(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aType, uint32_t aStartAdr, uint32_t aWriteSize,
                       const uint8_t *aWriteData)
{
    uint8_t *memory;
    uint32_t error = memory_range(aPortHandle, aSlaveAdr, aType, aStartAdr, aWriteSize, &memory);
    if (error == ERR_OK)
        memcpy(memory, aWriteData, aWriteSize);
    return error;
}

/* 16 bit words, little endian, from a byte address */
uint32_t MemReadData16(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aType, uint32_t aStartAdr, uint32_t aReadSize, uint16_t *aReadData)
{
    uint8_t *memory;
    uint32_t error = memory_range(aPortHandle, aSlaveAdr, aType, aStartAdr, 2ull * aReadSize, &memory);
    for (uint32_t i = 0; error == ERR_OK && i < aReadSize; i++)
        aReadData[i] = (uint16_t)(memory[2 * i] | memory[2 * i + 1] << 8);
    return error;
}

uint32_t MemWriteData16(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aType, uint32_t aStartAdr, uint32_t aWriteSize,
                        const uint16_t *aWriteData)
{
    uint8_t *memory;
    uint32_t error = memory_range(aPortHandle, aSlaveAdr, aType, aStartAdr, 2ull * aWriteSize, &memory);
    for (uint32_t i = 0; error == ERR_OK && i < aWriteSize; i++) {
        memory[2 * i] = (uint8_t)aWriteData[i];
        memory[2 * i + 1] = (uint8_t)(aWriteData[i] >> 8);
    }
    return error;
}

/* erases aStartAdr..aStopAdr (inclusive) to 0xFF */
uint32_t MemClearData(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aType, uint32_t aStartAdr, uint32_t aStopAdr, uint32_t aTimeOutMs)
{
    uint8_t *memory;
    if (aStopAdr < aStartAdr)
        return ERR_SFC_MEMORY_RANGE;
    uint64_t bytes = (uint64_t)aStopAdr - aStartAdr + 1;
    uint32_t error = memory_range(aPortHandle, aSlaveAdr, aType, aStartAdr, bytes, &memory);
    if (error == ERR_OK)
        memset(memory, 0xFF, bytes);
    return error;
}

uint32_t WriteUserMemory(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aStartAdr, uint8_t aWriteSize, const uint8_t *aWriteData)
{
    DEVICE_OR_RETURN
    if (aStartAdr + aWriteSize > USER_MEM_SIZE)
        return ERR_SFC_MEMORY_RANGE;
    memcpy(d->user_mem + aStartAdr, aWriteData, aWriteSize);
    return ERR_OK;
}

uint32_t ReadUserMemory(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aStartAdr, uint8_t aReadSize, uint8_t *aReadData)
{
    DEVICE_OR_RETURN
    if (aStartAdr + aReadSize > USER_MEM_SIZE)
        return ERR_SFC_MEMORY_RANGE;
    memcpy(aReadData, d->user_mem + aStartAdr, aReadSize);
    return ERR_OK;
}

/* ---- setpoint sources ---- */

SETTING(ConfigureSetpointDigital, GetSetpointDigitalConfiguration, uint8_t, setpoint_persist, 1)

static uint32_t configure_generator(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aWaveform, float aSpLow, float aSpHigh,
                                    float aTHighMs, float aTLowMs)
{
    DEVICE_OR_RETURN
    if (aWaveform > 5 || aTHighMs < 0.0f || aTLowMs < 0.0f)
        return sim_answer(d, ST_RANGE);
    d->gen_waveform = aWaveform;
    d->gen_low = aSpLow;
    d->gen_high = aSpHigh;
    d->gen_high_ms = aTHighMs;
    d->gen_low_ms = aTLowMs;
    return ERR_OK;
}

uint32_t ConfigureSetpointGenerator(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aWaveform, float aSpLow, float aSpHigh,
                                    uint32_t aTHighMs, uint32_t aTLowMs)
{
    return configure_generator(aPortHandle, aSlaveAdr, aWaveform, aSpLow, aSpHigh, (float)aTHighMs, (float)aTLowMs);
}

uint32_t ConfigureSetpointGeneratorFt(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aWaveform, float aSpLow, float aSpHigh,
                                      float aTHighMs, float aTLowMs)
{
    return configure_generator(aPortHandle, aSlaveAdr, aWaveform, aSpLow, aSpHigh, aTHighMs, aTLowMs);
}

uint32_t GetSetpointGeneratorConfigurationFt(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t *aWaveform, float *aSpLow, float *aSpHigh,
                                             float *aTHighMs, float *aTLowMs)
{
    DEVICE_OR_RETURN
    *aWaveform = d->gen_waveform;
    *aSpLow = d->gen_low;
    *aSpHigh = d->gen_high;
    *aTHighMs = d->gen_high_ms;
    *aTLowMs = d->gen_low_ms;
    return ERR_OK;
}

uint32_t GetSetpointGeneratorConfiguration(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t *aWaveform, float *aSpLow, float *aSpHigh,
                                           uint32_t *aTHighMs, uint32_t *aTLowMs)
{
    float high_ms, low_ms;
    uint32_t error = GetSetpointGeneratorConfigurationFt(aPortHandle, aSlaveAdr, aWaveform, aSpLow, aSpHigh, &high_ms, &low_ms);
    if (error == ERR_OK) {
        *aTHighMs = (uint32_t)(high_ms + 0.5f);
        *aTLowMs = (uint32_t)(low_ms + 0.5f);
    }
    return error;
}

/* the persistent source, and a volatile one that overrides it until the next reset */
uint32_t SelectSetpointInputSource(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aInputSrc)
{
    DEVICE_OR_RETURN
    if (aInputSrc > 4)
        return sim_answer(d, ST_RANGE);
    d->setpoint_source = aInputSrc;
    d->volatile_source_set = 0;
    return ERR_OK;
}

uint32_t SelectSetpointInputSourceVolatile(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aInputSrc)
{
    DEVICE_OR_RETURN
    if (aInputSrc > 4)
        return sim_answer(d, ST_RANGE);
    d->volatile_source = aInputSrc;
    d->volatile_source_set = 1;
    return ERR_OK;
}

uint32_t GetSelectedSetpointInputSource(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t *aInputSrc)
{
    DEVICE_OR_RETURN
    *aInputSrc = d->volatile_source_set ? d->volatile_source : d->setpoint_source;
    return ERR_OK;
}

/* ---- medium data of the current calibration (MCB data) ---- */

SETTING(SetMCBDataMediumId, GetMCBDataMediumId, uint32_t, current.medium_id, 0xFFFFFFFFu)
SETTING(SetMCBDataFullscaleFlow, GetMCBDataFullscaleFlow, float, current.fullscale, ANY_FLOAT)

uint32_t SetMCBDataMediumDescriptionString(uint32_t aPortHandle, uint8_t aSlaveAdr, const char *aMediumDescription)
{
    DEVICE_OR_RETURN
    if (strlen(aMediumDescription) >= sizeof d->current.description)
        return sim_answer(d, ST_DATA_SIZE);
    strcpy(d->current.description, aMediumDescription);
    return ERR_OK;
}

uint32_t GetMCBDataMediumDescriptionString(uint32_t aPortHandle, uint8_t aSlaveAdr, char *aMediumDescription, uint32_t aStringMaxSize)
{
    DEVICE_OR_RETURN
    return sim_copy_string(aMediumDescription, aStringMaxSize, d->current.description);
}

static uint32_t set_unit(uint32_t aPortHandle, uint8_t aSlaveAdr, int aUserDefined, int8_t aPrefix, uint8_t aUnit, uint8_t aTimebase)
{
    DEVICE_OR_RETURN
    if (aUserDefined) {
        d->user_prefix = aPrefix;
        d->user_unit = aUnit;
        d->user_timebase = aTimebase;
    } else {
        d->current.prefix = aPrefix;
        d->current.unit = aUnit;
        d->current.timebase = aTimebase;
    }
    return ERR_OK;
}

static uint32_t get_unit(uint32_t aPortHandle, uint8_t aSlaveAdr, int aUserDefined, int8_t *aPrefix, uint8_t *aUnit, uint8_t *aTimebase)
{
    DEVICE_OR_RETURN
    *aPrefix = aUserDefined ? d->user_prefix : d->current.prefix;
    *aUnit = aUserDefined ? d->user_unit : d->current.unit;
    *aTimebase = aUserDefined ? d->user_timebase : d->current.timebase;
    return ERR_OK;
}

uint32_t SetMCBDataMediumUnit(uint32_t aPortHandle, uint8_t aSlaveAdr, int8_t aPrefix, uint8_t aUnit, uint8_t aTimebase)
{
    return set_unit(aPortHandle, aSlaveAdr, 0, aPrefix, aUnit, aTimebase);
}

uint32_t GetMCBDataMediumUnit(uint32_t aPortHandle, uint8_t aSlaveAdr, int8_t *aPrefix, uint8_t *aUnit, uint8_t *aTimebase)
{
    return get_unit(aPortHandle, aSlaveAdr, 0, aPrefix, aUnit, aTimebase);
}

uint32_t SetUserDefinedMediumUnit(uint32_t aPortHandle, uint8_t aSlaveAdr, int8_t aPrefix, uint8_t aUnit, uint8_t aTimebase)
{
    return set_unit(aPortHandle, aSlaveAdr, 1, aPrefix, aUnit, aTimebase);
}

uint32_t GetUserDefinedMediumUnit(uint32_t aPortHandle, uint8_t aSlaveAdr, int8_t *aPrefix, uint8_t *aUnit, uint8_t *aTimebase)
{
    return get_unit(aPortHandle, aSlaveAdr, 1, aPrefix, aUnit, aTimebase);
}

/* the fullscale flow converted into the user defined unit */
uint32_t GetUserDefinedMediumFullscale(uint32_t aPortHandle, uint8_t aSlaveAdr, float *aFullscale)
{
    DEVICE_OR_RETURN
    return sim_answer(d, device_scale(d, 3, aFullscale));
}

/* up to 31 sampling points, ascending in x */
uint32_t SetMCBDataFlowLinearizationConfiguration(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t aType, uint32_t aNbrOfSamplingPoints,
                                                  const float *aInputValues, const float *aOutputValues)
{
    DEVICE_OR_RETURN
    if (aNbrOfSamplingPoints > LIN_POINTS)
        return sim_answer(d, ST_DATA_SIZE);
    if (aType > 1)
        return sim_answer(d, ST_RANGE);
    for (uint32_t i = 1; i < aNbrOfSamplingPoints; i++)
        if (!(aInputValues[i] > aInputValues[i - 1]))
            return sim_answer(d, ST_RANGE);
    d->current.lin_type = aType;
    d->current.lin_count = aNbrOfSamplingPoints;
    memcpy(d->current.lin_x, aInputValues, aNbrOfSamplingPoints * sizeof(float));
    memcpy(d->current.lin_y, aOutputValues, aNbrOfSamplingPoints * sizeof(float));
    return ERR_OK;
}

uint32_t GetMCBDataFlowLinearizationConfiguration(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t *aType, uint32_t *aNbrOfSamplingPoints,
                                                  float *aInputValues, float *aOutputValues)
{
    DEVICE_OR_RETURN
    *aType = d->current.lin_type;
    *aNbrOfSamplingPoints = d->current.lin_count;
    memcpy(aInputValues, d->current.lin_x, d->current.lin_count * sizeof(float));
    memcpy(aOutputValues, d->current.lin_y, d->current.lin_count * sizeof(float));
    return ERR_OK;
}

/* ---- raw sensor signals ---- */

uint32_t GetRawFlow(uint32_t aPortHandle, uint8_t aSlaveAdr, uint16_t *aValue)
{
    DEVICE_OR_RETURN
    *aValue = device_raw_flow(d, 0);
    return ERR_OK;
}

uint32_t GetSensorTemperatureInCelsius(uint32_t aPortHandle, uint8_t aSlaveAdr, float *aValue)
{
    DEVICE_OR_RETURN
    *aValue = device_temperature(d);
    return ERR_OK;
}

/* ---- valve ---- */

uint32_t ValveGetAmpConfig(uint32_t aPortHandle, uint8_t aSlaveAdr, float *aRshunt, float *aRfb, float *aRn, float *aRsel3, float *aRsel2,
                           float *aRsel1)
{
    DEVICE_OR_RETURN
    *aRshunt = d->amp_config[0];
    *aRfb = d->amp_config[1];
    *aRn = d->amp_config[2];
    *aRsel3 = d->amp_config[3];
    *aRsel2 = d->amp_config[4];
    *aRsel1 = d->amp_config[5];
    return ERR_OK;
}

uint32_t ValveGetAmpSettings(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t *aSel3, uint8_t *aSel2, uint8_t *aSel1, float *aSoftGain)
{
    DEVICE_OR_RETURN
    *aSel3 = d->amp_sel[0];
    *aSel2 = d->amp_sel[1];
    *aSel1 = d->amp_sel[2];
    *aSoftGain = d->amp_soft_gain;
    return ERR_OK;
}

SETTING(ValveSetInputSource, ValveGetInputSource, uint8_t, valve_source, 2)
SETTING(ValveSetUserDefinedValue, ValveGetUserDefinedValue, float, valve_user_value, ANY_FLOAT)

/* ---- interfaces ---- */

uint32_t GetDeviceType(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t *aDeviceType)
{
    DEVICE_OR_RETURN
    *aDeviceType = d->device_type;
    return ERR_OK;
}

SETTING(SetShdlcAddressingConfiguration, GetShdlcAddressingConfiguration, uint8_t, use_address_switches, 1)
SETTING(SetDeviceNetMacId, GetDeviceNetMacId, uint8_t, devicenet_mac_id, 63)
SETTING(SetDeviceNetBaudRate, GetDeviceNetBaudRate, uint8_t, devicenet_baud, 0xFF)
SETTING(SetDeviceNetPolledIoProdAssembly, GetDeviceNetPolledIoProdAssembly, uint8_t, devicenet_prod, 0xFF)
SETTING(SetDeviceNetPolledIoConsAssembly, GetDeviceNetPolledIoConsAssembly, uint8_t, devicenet_cons, 0xFF)

/* ---- flow controller ---- */

/* the gain is limited to 0.001 .. 100 */
uint32_t SetUserControllerGain(uint32_t aPortHandle, uint8_t aSlaveAdr, float aUserGain)
{
    DEVICE_OR_RETURN
    d->user_gain = aUserGain < 0.001f ? 0.001f : aUserGain > 100.0f ? 100.0f : aUserGain;
    return ERR_OK;
}

uint32_t GetUserControllerGain(uint32_t aPortHandle, uint8_t aSlaveAdr, float *aUserGain)
{
    DEVICE_OR_RETURN
    *aUserGain = d->user_gain;
    return ERR_OK;
}

uint32_t GetCurrentFlowControllerType(uint32_t aPortHandle, uint8_t aSlaveAdr, uint8_t *aType)
{
    DEVICE_OR_RETURN
    *aType = 1; /* PID controller */
    return ERR_OK;
}

uint32_t SetCurrentFlowControllerCoefficients(uint32_t aPortHandle, uint8_t aSlaveAdr, const float *aCoefficients, uint8_t aLength)
{
    DEVICE_OR_RETURN
    if (aLength > CTRL_COEFFS)
        return sim_answer(d, ST_DATA_SIZE);
    memcpy(d->coeffs, aCoefficients, aLength * sizeof(float));
    d->coeff_count = aLength;
    return ERR_OK;
}

uint32_t GetCurrentFlowControllerCoefficients(uint32_t aPortHandle, uint8_t aSlaveAdr, float *aCoefficients, uint8_t *aLength)
{
    DEVICE_OR_RETURN
    memcpy(aCoefficients, d->coeffs, d->coeff_count * sizeof(float));
    *aLength = d->coeff_count;
    return ERR_OK;
}

/* the factory's coefficients, which FactoryReset restores */
uint32_t GetDefaultFlowControllerCoefficients(uint32_t aPortHandle, uint8_t aSlaveAdr, float *aCoefficients, uint8_t *aLength)
{
    DEVICE_OR_RETURN
    *aLength = device_default_coefficients(aCoefficients);
    return ERR_OK;
}

SETTING(SetUsePressureDependentGain, GetUsePressureDependentGain, uint8_t, use_pressure_gain, 1)
SETTING(SetInletPressure, GetInletPressure, float, inlet_pressure, ANY_FLOAT)
SETTING(SetUseGasTemperatureCompensation, GetUseGasTemperatureCompensation, uint8_t, use_gas_temp_comp, 1)
SETTING(SetInletGasTemperature, GetInletGasTemperature, float, inlet_gas_temperature, ANY_FLOAT)
