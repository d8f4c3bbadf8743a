/*
 * Stand-in for the vendor's native SPF driver (cspfdll.dll) and the inverter behind it, neither of
 * which can be had here. It exports what JalleRel.IO.Spf calls through UnsafeSpf, with the struct
 * layouts that UnsafeSpf declares, and answers from one simulated inverter per process: a
 * second-generation string inverter with a PSSB at bus address 1, with the controllers Kb, Strg,
 * Ens and Pssb, their memory pages (EEPROM, RAM, ROM) and tables. Nothing is sent anywhere.
 * Create() powers the simulated inverter up afresh.
 */
#include <netdb.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define MAX_SPF_DATA 251
#define MAX_ERRSTR_SIZE 50
#define MAXHOSTLEN 40
#define MAX_TABLES 64
#define MEMORY_SIZE 0x10000
#define BUS_ADDRESS 1
#define STATE_READS 3

enum { KB = 0, STRG = 1, ENS = 2, PSSB = 7, CONTROLLERS = 8 };
enum { EEPROM = 0, RAM = 1, ROM = 2, IO = 3 };
enum { PORT_COM = 1, PORT_TCP = 2 };
enum { BA_NOADR = 0, BA_1BYTE = 1, BA_2BYTE = 2, BA_4BYTE = 4 };

enum {
    Ok = 0, Undefined = 1, ComPortUnavailable = 2, ComPortNotOnline = 3, SendingNotPossible = 4,
    InvalidCommand = 5, TooManyDataBytes = 6, NoAnswer = 7, InvalidParameter = 8, InvalidFrame = 9,
    ChecksumError = 10, FormatDataMismatch = 11, RequiredMsgTooLong = 12, StringTooLong = 13,
    SpfAddressNotAccessible = 30, SpfCommandNotSupported = 31, SpfInvalidRequest = 32,
    SpfFlashEraseError = 33, SpfFlashProgramError = 34, SpfInvalidLogin = 35,
    SpfInvalidModeRequested = 36, SpfCannotChangeToMode = 37, SpfMemoryPageNotSupported = 38,
    SpfMsgCannotBeProcessed = 39, SpfLoginRequired = 40, SpfChecksumError = 41,
    SpfWrongDirection = 42, SpfBusAddressingError = 43, SpfCommandTooLong = 44,
    SpfResponseBufferOverflow = 45, SpfServiceIsBusy = 46, SpfServiceNotInitialized = 47,
    SpfWrongWriteDataSize = 48, SpfAddressIsWriteProtected = 49, OhNo = 50
};

static const char *error_texts[] = {
    [Ok] = "No error", [Undefined] = "Undefined error", [ComPortUnavailable] = "Port not available",
    [ComPortNotOnline] = "Port not online", [SendingNotPossible] = "Sending not possible",
    [InvalidCommand] = "Invalid command", [TooManyDataBytes] = "Too many data bytes",
    [NoAnswer] = "No answer", [InvalidParameter] = "Invalid parameter", [InvalidFrame] = "Invalid frame",
    [ChecksumError] = "Checksum error", [FormatDataMismatch] = "Data format mismatch",
    [RequiredMsgTooLong] = "Required message too long", [StringTooLong] = "String too long",
    [SpfAddressNotAccessible] = "Address not accessible", [SpfCommandNotSupported] = "Command not supported",
    [SpfInvalidRequest] = "Invalid request", [SpfFlashEraseError] = "Flash erase error",
    [SpfFlashProgramError] = "Flash program error", [SpfInvalidLogin] = "Invalid login",
    [SpfInvalidModeRequested] = "Invalid mode requested", [SpfCannotChangeToMode] = "Cannot change to mode",
    [SpfMemoryPageNotSupported] = "Memory page not supported",
    [SpfMsgCannotBeProcessed] = "Message cannot be processed", [SpfLoginRequired] = "Login required",
    [SpfChecksumError] = "Checksum error in message", [SpfWrongDirection] = "Wrong direction",
    [SpfBusAddressingError] = "Bus addressing error", [SpfCommandTooLong] = "Command too long",
    [SpfResponseBufferOverflow] = "Response buffer overflow", [SpfServiceIsBusy] = "Service is busy",
    [SpfServiceNotInitialized] = "Service not initialized", [SpfWrongWriteDataSize] = "Wrong write data size",
    [SpfAddressIsWriteProtected] = "Address is write protected", [OhNo] = "Fatal error"
};

typedef struct { uint8_t DataLen; uint8_t Data[MAX_SPF_DATA]; } TspfData;
typedef struct { uint8_t Cmd; uint8_t DataLen; uint8_t Data[MAX_SPF_DATA]; } TspfMsg;
typedef struct { int32_t Baud; int32_t ComPort; int32_t RecTimeout; } TSettingsCOM;
typedef struct { char Host[MAXHOSTLEN + 1]; uint32_t Port; int32_t RecTimeout; } TSettingsTCP;

/* One connection a handle: the port, the bus address and the online state. */
typedef struct {
    int port, online, auto_online, data_format, address_type;
    uint8_t address[4];
} Connection;

typedef struct { int initialized; } SaveLogin;

/* A table: param is -1 for the tables of RdTable/WrTable/WrRdTable, else the parameter byte of a
   controller table read with command 2. */
typedef struct {
    int used, param;
    uint8_t controller, length;
    uint16_t index;
    uint8_t data[MAX_SPF_DATA];
} Table;

/* Software-update service of the Kb (tables 201 to 204). */
enum { Idle = 0, Erasing = 1, ReadyToReceive = 2, Receiving = 3, Checking = 4, CrcOk = 5, CrcError = 6 };
enum { SusEnable = 201, SusState = 202, SusSendData = 203, SusReset = 204 };
enum { MsgStart = 0, MsgData = 1, MsgEnd = 2 };

static uint8_t memory[CONTROLLERS][3][MEMORY_SIZE];
static Table tables[MAX_TABLES];
static struct {
    uint8_t state;
    int reads_left;
    uint8_t *image;
    size_t size, capacity;
} sus;

static int present(int controller)
{
    return controller == KB || controller == STRG || controller == ENS || controller == PSSB;
}

static Table *find(int controller, uint16_t index, int param)
{
    for (int i = 0; i < MAX_TABLES; i++)
        if (tables[i].used && tables[i].controller == controller && tables[i].index == index && tables[i].param == param)
            return &tables[i];
    return NULL;
}

static void put(int controller, uint16_t index, int param, const void *data, uint8_t length)
{
    Table *t = find(controller, index, param);
    for (int i = 0; t == NULL && i < MAX_TABLES; i++)
        if (!tables[i].used)
            t = &tables[i];
    if (t == NULL)
        return;
    t->used = 1;
    t->controller = controller;
    t->index = index;
    t->param = param;
    t->length = length;
    memcpy(t->data, data, length);
}

static void put_version(int controller, uint8_t param, uint32_t value, uint8_t length)
{
    uint8_t bytes[4] = { value, value >> 8, value >> 16, value >> 24 };
    put(controller, 7, param, bytes, length);
}

static void power_up(void)
{
    static const char name[16] = "Inverter";
    uint8_t one = 0x01, releases = 0x0F, properties[28] = { 0 }, battery[9] = { 1 };
    float power = 50.0f;

    memset(memory, 0, sizeof memory);
    memset(tables, 0, sizeof tables);
    sus.state = Idle;
    sus.reads_left = 0;
    sus.size = 0;

    put(KB, 68, -1, name, sizeof name);
    put(KB, 97, -1, &releases, 1);
    properties[24] = 0x10; /* power id 0x2710, little-endian */
    properties[25] = 0x27;
    put(KB, 144, -1, properties, sizeof properties);
    put(KB, 206, -1, &one, 1); /* hardware features: Swr2 */
    put_version(KB, 1, 0x0530, 2);
    put_version(KB, 4, 0x0104, 2);
    put_version(KB, 5, 0x0312, 2);
    memory[KB][EEPROM][1307] = 0xFF; /* function configuration None, stored inverted */

    put(STRG, 3, -1, &one, 1); /* mode: application */
    memcpy(battery + 1, &power, sizeof power);
    put(STRG, 102, -1, battery, sizeof battery);
    put_version(STRG, 1, 0x0210, 2);
    put_version(STRG, 4, 0x2710, 4);

    put_version(ENS, 1, 0x0105, 2);
    memory[ENS][EEPROM][68] = 0x01; /* bootloader version 0x0107, big-endian */
    memory[ENS][EEPROM][69] = 0x07;

    put(PSSB, 3, -1, &one, 1);
    put_version(PSSB, 1, 0x0120, 2);
    put_version(PSSB, 4, 0x0BB8, 4);
}

static int read_table(int controller, uint16_t index, TspfData *data)
{
    Table *t = find(controller, index, -1);
    if (t == NULL)
        return SpfAddressNotAccessible;
    memcpy(data->Data, t->data, t->length);
    data->DataLen = t->length;
    return Ok;
}

/* The controller a request goes to, or the result code that stops it. */
static int addressed(Connection *c, int *controller)
{
    if (!c->port)
        return ComPortUnavailable;
    if (!c->online && !c->auto_online)
        return ComPortNotOnline;
    if (c->address_type != BA_2BYTE || c->address[0] != BUS_ADDRESS || !present(c->address[1]))
        return NoAnswer;
    *controller = c->address[1];
    return Ok;
}

static uint32_t crc32(const uint8_t *data, size_t length)
{
    uint32_t crc = 0xFFFFFFFFu;
    for (size_t i = 0; i < length; i++) {
        crc ^= data[i];
        for (int bit = 0; bit < 8; bit++)
            crc = (crc >> 1) ^ (0xEDB88320u & -(crc & 1));
    }
    return ~crc;
}

/* The image's last four bytes are the CRC-32 (little-endian) of the bytes before them. */
static int image_valid(void)
{
    if (sus.size < 4)
        return 0;
    const uint8_t *end = sus.image + sus.size - 4;
    return crc32(sus.image, sus.size - 4) == (end[0] | end[1] << 8 | end[2] << 16 | (uint32_t)end[3] << 24);
}

static uint8_t sus_read_state(void)
{
    if (sus.reads_left > 0 && --sus.reads_left == 0) {
        if (sus.state == Erasing)
            sus.state = ReadyToReceive;
        else if (sus.state == Checking)
            sus.state = image_valid() ? CrcOk : CrcError;
    }
    return sus.state;
}

static int sus_send(const TspfData *data)
{
    if (data->DataLen < 5)
        return SpfInvalidRequest;
    switch (data->Data[0]) {
    case MsgStart:
        if (sus.state != ReadyToReceive)
            return SpfInvalidRequest;
        sus.state = Receiving;
        sus.size = 0;
        return Ok;
    case MsgData: {
        uint32_t offset = data->Data[1] | data->Data[2] << 8 | data->Data[3] << 16 | (uint32_t)data->Data[4] << 24;
        size_t length = data->DataLen - 5;
        if (sus.state != Receiving || offset != sus.size)
            return SpfInvalidRequest;
        if (sus.size + length > sus.capacity) {
            uint8_t *image = realloc(sus.image, sus.capacity * 2 + length);
            if (image == NULL)
                return SpfFlashProgramError;
            sus.image = image;
            sus.capacity = sus.capacity * 2 + length;
        }
        memcpy(sus.image + sus.size, data->Data + 5, length);
        sus.size += length;
        return Ok;
    }
    case MsgEnd:
        if (sus.state != Receiving)
            return SpfInvalidRequest;
        sus.state = Checking;
        sus.reads_left = STATE_READS;
        return Ok;
    }
    return SpfInvalidRequest;
}

void *Create(void)
{
    power_up();
    return calloc(1, sizeof(Connection));
}

void Destroy(void *spf)
{
    free(spf);
}

void *CreateSL(void)
{
    return calloc(1, sizeof(SaveLogin));
}

void DestroySL(void *sl)
{
    free(sl);
}

int GetErrStr(void *spf, int err, char *str)
{
    const char *text = err >= 0 && err <= OhNo && error_texts[err] ? error_texts[err] : "Unknown error";
    strncpy(str, text, MAX_ERRSTR_SIZE - 1);
    str[MAX_ERRSTR_SIZE - 1] = '\0';
    return Ok;
}

/* TCP needs a host name that resolves, COM a port of 1 or more. */
int SetKomPort(Connection *c, int type, void *settings)
{
    c->port = 0;
    c->online = 0;
    if (type == PORT_COM) {
        if (((TSettingsCOM *)settings)->ComPort < 1)
            return ComPortUnavailable;
    } else if (type == PORT_TCP) {
        char host[MAXHOSTLEN + 1];
        struct addrinfo *result;
        memcpy(host, ((TSettingsTCP *)settings)->Host, MAXHOSTLEN);
        host[MAXHOSTLEN] = '\0';
        if (host[0] == '\0' || getaddrinfo(host, NULL, NULL, &result) != 0)
            return ComPortUnavailable;
        freeaddrinfo(result);
    } else
        return InvalidParameter;
    c->port = type;
    return Ok;
}

int SetBusAdr(Connection *c, int type, const uint8_t *address)
{
    if (type != BA_NOADR && type != BA_1BYTE && type != BA_2BYTE && type != BA_4BYTE)
        return InvalidParameter;
    c->address_type = type;
    memcpy(c->address, address, 4);
    return Ok;
}

int SetContrDataFormat(Connection *c, int format)
{
    if (format < 0 || format > 2)
        return InvalidParameter;
    c->data_format = format;
    return Ok;
}

int AutoOnline(Connection *c, int on)
{
    c->auto_online = on;
    return Ok;
}

int Online(Connection *c)
{
    if (!c->port)
        return ComPortUnavailable;
    c->online = 1;
    return Ok;
}

int Offline(Connection *c)
{
    c->online = 0;
    return Ok;
}

int IsOnline(Connection *c)
{
    return c->online;
}

int Login(Connection *c, const char *password)
{
    return password == NULL || password[0] == '\0' ? SpfInvalidLogin : Ok;
}

/* Commands 0/4 read and 1/5 write memory (8/16-bit address; page in the top two bits of the length
   byte, length-1 in the low six), 2 reads a controller table with parameters. */
int SendRecMsg(Connection *c, TspfMsg *msg)
{
    int controller, result = addressed(c, &controller);
    if (result != Ok)
        return result;
    switch (msg->Cmd) {
    case 0: case 1: case 4: case 5: {
        int wide = msg->Cmd >= 4, head = wide ? 3 : 2, writing = msg->Cmd & 1;
        if (msg->DataLen < head)
            return SpfInvalidRequest;
        unsigned address = wide ? msg->Data[0] << 8 | msg->Data[1] : msg->Data[0];
        unsigned page = msg->Data[head - 1] >> 6, length = (msg->Data[head - 1] & 0x3F) + 1;
        if (page == IO)
            return SpfMemoryPageNotSupported;
        if (!writing) {
            if (address + length > MEMORY_SIZE)
                length = MEMORY_SIZE - address; /* a short reply at the end of the memory */
            memcpy(msg->Data, &memory[controller][page][address], length);
            msg->DataLen = length;
            return Ok;
        }
        if (msg->DataLen != head + length)
            return SpfWrongWriteDataSize;
        if (page == ROM)
            return SpfAddressIsWriteProtected;
        if (address + length > MEMORY_SIZE)
            return SpfAddressNotAccessible;
        memcpy(&memory[controller][page][address], msg->Data + head, length);
        msg->DataLen = 0;
        return Ok;
    }
    case 2: {
        Table *t = msg->DataLen < 1 ? NULL : find(controller, msg->Data[0], msg->DataLen > 1 ? msg->Data[1] : 0);
        if (t == NULL)
            return SpfAddressNotAccessible;
        memcpy(msg->Data, t->data, t->length);
        msg->DataLen = t->length;
        return Ok;
    }
    }
    return SpfCommandNotSupported;
}

int RdTable(Connection *c, uint16_t index, TspfData *data)
{
    int controller, result = addressed(c, &controller);
    if (result != Ok)
        return result;
    if (controller == KB && index == SusState) {
        data->DataLen = 1;
        data->Data[0] = sus_read_state();
        return Ok;
    }
    return read_table(controller, index, data);
}

int WrTable(Connection *c, uint16_t index, TspfData *data)
{
    int controller, result = addressed(c, &controller);
    if (result != Ok)
        return result;
    if (controller == KB) {
        switch (index) {
        case SusEnable:
            sus.state = data->DataLen > 0 && data->Data[0] ? Erasing : Idle;
            sus.reads_left = sus.state == Erasing ? STATE_READS : 0;
            return Ok;
        case SusSendData:
            return sus_send(data);
        case SusReset:
            sus.state = Idle;
            sus.reads_left = 0;
            return Ok;
        case 206: /* the function configuration, into RAM and EEPROM as it comes */
            if (data->DataLen != 1)
                return SpfWrongWriteDataSize;
            memory[KB][RAM][1307] = memory[KB][EEPROM][1307] = data->Data[0];
            return Ok;
        }
    }
    if (controller == STRG && index == 3 && data->DataLen == 1 && data->Data[0] == 0x80) {
        power_up(); /* the reset: the inverter restarts and does not answer */
        return NoAnswer;
    }
    if (find(controller, index, -1) == NULL)
        return SpfAddressNotAccessible;
    put(controller, index, -1, data->Data, data->DataLen);
    return Ok;
}

/* The written data is the request; the answer is the table's content. */
int WrRdTable(Connection *c, uint16_t index, TspfData *data)
{
    int controller, result = addressed(c, &controller);
    return result != Ok ? result : read_table(controller, index, data);
}

int SLAutoInit(SaveLogin *sl, Connection *c)
{
    sl->initialized = 1;
    return Ok;
}

/* Records the login in the controller's table 160, which Kb.CheckSaveLogin looks for. */
int SLSaveLogin(SaveLogin *sl, Connection *c, int controller, int level, const uint8_t *address)
{
    uint8_t record[16] = { address[0], address[1], address[2], address[3], controller, level };
    if (!sl->initialized)
        return SpfServiceNotInitialized;
    if (address[0] != BUS_ADDRESS || controller < 0 || controller >= CONTROLLERS || !present(controller))
        return NoAnswer;
    put(controller, 160, -1, record, sizeof record);
    return Ok;
}
