/*
 * Stand-in for the contact card reader library Libraries\Mwic_32.dll (also loaded as Mwic_32.dll
 * for turn_on and turn_off). No device: the reader holds one simulated SLE4442 card (256 bytes, a
 * 3-byte security code) and one SLE4428 card (1024 bytes, a 2-byte security code), both new from
 * the factory, memory FF and code FF.., each time the port is opened. Memory is always readable;
 * writing and changing the code need the code presented first. A wrong code costs one of the
 * error counter's 3 tries and a right one restores them; at 0 the card takes no code any more.
 * Taking the card out (turn_off) drops the presented code. Every function returns 0 on success.
 */
#include <stdint.h>
#include <string.h>

struct card {
    uint8_t memory[1024];
    int size;
    uint8_t code[3];
    int code_length;
    short counter;
    int unlocked;
};

static struct card sle4442 = { .size = 256, .code_length = 3 };
static struct card sle4428 = { .size = 1024, .code_length = 2 };

static void factory(struct card *c)
{
    memset(c->memory, 0xFF, sizeof c->memory);
    memset(c->code, 0xFF, sizeof c->code);
    c->counter = 3;
    c->unlocked = 0;
}

static short check_code(struct card *c, short len, const uint8_t *code)
{
    if (c->counter == 0 || len != c->code_length)
        return 1;
    if (memcmp(c->code, code, len) != 0) {
        c->counter--;
        return 1;
    }
    c->counter = 3;
    c->unlocked = 1;
    return 0;
}

static short write_code(struct card *c, short len, const uint8_t *code)
{
    if (!c->unlocked || len != c->code_length)
        return 1;
    memcpy(c->code, code, len);
    return 0;
}

static short read_memory(struct card *c, int offset, int len, uint8_t *data)
{
    if (offset < 0 || len < 0 || offset + len > c->size)
        return 1;
    memcpy(data, c->memory + offset, len);
    return 0;
}

static short write_memory(struct card *c, int offset, int len, const uint8_t *data)
{
    if (!c->unlocked || offset < 0 || len < 0 || offset + len > c->size)
        return 1;
    memcpy(c->memory + offset, data, len);
    return 0;
}

int ic_init(short port, int baud)
{
    factory(&sle4442);
    factory(&sle4428);
    return 1;
}

short srd_ver(int icdev, int len, char *ver)
{
    strncpy(ver, "MWIC stand-in", len);
    return 0;
}

short dv_beep(int icdev, short time)
{
    return 0;
}

short turn_off(int icdev)
{
    sle4442.unlocked = 0;
    sle4428.unlocked = 0;
    return 0;
}

short turn_on(int icdev)
{
    return 0;
}

/* Hex digits in asc, two to a byte, into len bytes of hex; fails on any other character. */
short asc_hex(const char *asc, uint8_t *hex, int len)
{
    for (int i = 0; i < 2 * len; i++) {
        char ch = asc[i];
        int v = ch >= '0' && ch <= '9' ? ch - '0' : ch >= 'A' && ch <= 'F' ? ch - 'A' + 10 : ch >= 'a' && ch <= 'f' ? ch - 'a' + 10 : -1;
        if (v < 0)
            return 1;
        hex[i / 2] = i % 2 ? (hex[i / 2] | v) : v << 4;
    }
    return 0;
}

short chk_4442(int icdev) { return 0; }
short rsct_4442(int icdev, uint8_t *counter) { *counter = sle4442.counter; return 0; }
short csc_4442(int icdev, short len, const uint8_t *code) { return check_code(&sle4442, len, code); }
short wsc_4442(int icdev, short len, const uint8_t *code) { return write_code(&sle4442, len, code); }
short srd_4442(int icdev, short offset, short len, uint8_t *data) { return read_memory(&sle4442, offset, len, data); }
short swr_4442(int icdev, short offset, short len, const uint8_t *data) { return write_memory(&sle4442, offset, len, data); }

short chk_4428(int icdev) { return 0; }
short rsct_4428(int icdev, uint8_t *counter) { *counter = sle4428.counter; return 0; }
short csc_4428(int icdev, short len, const uint8_t *code) { return check_code(&sle4428, len, code); }
short wsc_4428(int icdev, short len, const uint8_t *code) { return write_code(&sle4428, len, code); }
short srd_4428(int icdev, int offset, int len, uint8_t *data) { return read_memory(&sle4428, offset, len, data); }
short swr_4428(int icdev, int offset, int len, const uint8_t *data) { return write_memory(&sle4428, offset, len, data); }
