/*
 * Stand-in for FTD2XX.DLL, the FTDI D2XX driver, with a device behind it: it plays one PG1
 * programmer adapter (index 0) and the EK22 Smart device on it, for machines that have neither.
 * The device's memory is a file, FTD2XX_DEVICE or else device.bin in the working directory,
 * read when the adapter is opened: bytes 0 to 255 are the settings block, the bytes after them
 * the measurements that the device sends once a sample channel is selected.
 * Only the functions that PG1Communication calls are here.
 * Build: gcc -shared -fPIC -o FTD2XX.DLL ftd2xx.c
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* The FT_STATUS numbers */
enum { FT_OK = 0, FT_INVALID_HANDLE = 1, FT_DEVICE_NOT_FOUND = 2, FT_INVALID_PARAMETER = 6 };

#define FT_LIST_NUMBER_ONLY 0x80000000u
#define FT_LIST_BY_INDEX 0x40000000u
#define FT_OPEN_BY_DESCRIPTION 2u
#define FT_PURGE_RX 1u
#define HANDLE 1u
#define ACK 0x2A

static const char description[] = "PG1 stand-in";
static unsigned char *memory;  /* the device's memory: the block, then the measurements */
static size_t memsize;
static unsigned char *queue;   /* the device's replies, not yet read */
static size_t queued;
static int opened, block_follows, samples_follow;

static const char *device_path(void)
{
    const char *path = getenv("FTD2XX_DEVICE");
    return path && *path ? path : "device.bin";
}

static void load(void)
{
    FILE *f = fopen(device_path(), "rb");
    long n = 0;
    if (f && fseek(f, 0, SEEK_END) == 0)
        n = ftell(f);
    memsize = n > 256 ? (size_t)n : 256;
    free(memory);
    memory = calloc(memsize, 1);
    if (f) {
        rewind(f);
        if (fread(memory, 1, (size_t)n, f) != (size_t)n)
            memset(memory, 0, memsize);
        fclose(f);
    }
}

static void save(void)
{
    FILE *f = fopen(device_path(), "wb");
    if (f) {
        fwrite(memory, 1, memsize, f);
        fclose(f);
    }
}

static void reply(const unsigned char *bytes, size_t n)
{
    if (n == 0)
        return; /* realloc to size 0 would free the queue */
    queue = realloc(queue, queued + n);
    memcpy(queue + queued, bytes, n);
    queued += n;
}

static void ack(void)
{
    static const unsigned char a = ACK;
    reply(&a, 1);
}

static int bad(uint32_t handle)
{
    return !opened || handle != HANDLE;
}

static int open_adapter(uint32_t *handle)
{
    load();
    queued = 0;
    block_follows = samples_follow = 0;
    opened = 1;
    *handle = HANDLE;
    return FT_OK;
}

int FT_ListDevices(void *arg1, void *arg2, uint32_t flags)
{
    if (flags & FT_LIST_NUMBER_ONLY) {
        *(uint32_t *)arg1 = 1;
        return FT_OK;
    }
    if ((flags & FT_LIST_BY_INDEX) && (flags & FT_OPEN_BY_DESCRIPTION)) {
        if ((uint32_t)(uintptr_t)arg1 != 0)
            return FT_DEVICE_NOT_FOUND;
        strcpy(arg2, description);
        return FT_OK;
    }
    return FT_INVALID_PARAMETER;
}

int FT_Open(uint32_t index, uint32_t *handle)
{
    return index == 0 ? open_adapter(handle) : FT_DEVICE_NOT_FOUND;
}

/* The caller's description need not end in a NUL, so only its first bytes are compared. */
int FT_OpenEx(void *arg1, uint32_t flags, uint32_t *handle)
{
    if ((flags & FT_OPEN_BY_DESCRIPTION) && memcmp(arg1, description, strlen(description)) == 0)
        return open_adapter(handle);
    return FT_DEVICE_NOT_FOUND;
}

int FT_Close(uint32_t handle)
{
    if (bad(handle))
        return FT_INVALID_HANDLE;
    opened = 0;
    queued = 0;
    return FT_OK;
}

int FT_GetStatus(uint32_t handle, uint32_t *rx, uint32_t *tx, uint32_t *events)
{
    if (bad(handle))
        return FT_INVALID_HANDLE;
    *rx = (uint32_t)queued;
    *tx = 0;
    *events = 0;
    return FT_OK;
}

int FT_Read(uint32_t handle, void *buffer, uint32_t count, uint32_t *returned)
{
    size_t n;
    if (bad(handle))
        return FT_INVALID_HANDLE;
    n = count < queued ? count : queued;
    memcpy(buffer, queue, n);
    memmove(queue, queue + n, queued - n);
    queued -= n;
    *returned = (uint32_t)n;
    /* The measurements follow once the answer to the channel command has been read. */
    if (queued == 0 && samples_follow) {
        samples_follow = 0;
        reply(memory + 256, memsize - 256);
    }
    return FT_OK;
}

int FT_Write(uint32_t handle, void *buffer, uint32_t count, uint32_t *written)
{
    const unsigned char *b = buffer;
    if (bad(handle))
        return FT_INVALID_HANDLE;
    *written = count;
    if (block_follows) {
        /* WriteBuffer: the block that follows the 0x66 command */
        block_follows = 0;
        if (count == 128 || count == 256) {
            memcpy(memory, b, count);
            save();
            ack();
        }
    } else if (count == 2 && b[0] == 0x72 && b[1] == 0x0D) {
        /* GetBuffer: the block as stored, 256 bytes when byte 0x76 says so */
        reply(memory, memory[0x76] > 3 ? 256 : 128);
    } else if (count == 2 && b[0] == 0x66 && b[1] == 0x0D) {
        block_follows = 1;
        ack();
    } else if ((count == 2 && b[0] == 0x77 && b[1] == 0x0D)
               || (count == 4 && b[0] == 0x65 && b[1] == 0x20 && (b[2] == 0x31 || b[2] == 0x32) && b[3] == 0x0D)
               || (count == 1 && b[0] == 0x73)) {
        /* StartWriting, SetExpectedDevice, GetSatus */
        ack();
    } else if (count == 3 && b[0] == 0x6D && b[1] >= 0x31 && b[1] <= 0x34 && b[2] == 0x0D) {
        /* SetSampleChannel */
        samples_follow = 1;
        ack();
    }
    return FT_OK;
}

int FT_Purge(uint32_t handle, uint32_t mask)
{
    if (bad(handle))
        return FT_INVALID_HANDLE;
    if (mask & FT_PURGE_RX)
        queued = 0;
    return FT_OK;
}

int FT_SetBaudRate(uint32_t handle, uint32_t baud)
{
    (void)baud;
    return bad(handle) ? FT_INVALID_HANDLE : FT_OK;
}

int FT_SetTimeouts(uint32_t handle, uint32_t read_timeout, uint32_t write_timeout)
{
    (void)read_timeout;
    (void)write_timeout;
    return bad(handle) ? FT_INVALID_HANDLE : FT_OK;
}

int FT_SetChars(uint32_t handle, unsigned char event_ch, unsigned char event_en, unsigned char error_ch,
                unsigned char error_en)
{
    (void)event_ch;
    (void)event_en;
    (void)error_ch;
    (void)error_en;
    return bad(handle) ? FT_INVALID_HANDLE : FT_OK;
}
