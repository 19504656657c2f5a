/*
 * Stand-in for the Mifare One reader libraries Libraries\dcrf32.dll (built with PREFIX dc_) and
 * Libraries\mwrf32.dll (built with PREFIX rf_). No device: one simulated Mifare One card lies in
 * the reader, 16 sectors of four 16-byte blocks, each sector's key A and key B in its trailer
 * block (factory key FFFFFFFFFFFF) and a fixed serial number. Opening the port puts a new factory
 * card in the reader. Reads and writes need the sector to be authenticated with the key loaded
 * for it; a reset drops the authentication. Every function returns 0 on success.
 */
#include <stdint.h>
#include <string.h>

#define CAT2(a, b) a##b
#define CAT(a, b) CAT2(a, b)
#define API(name) CAT(PREFIX, name)

static uint8_t blocks[64][16];
static uint8_t loaded[16][6];
static int authenticated = -1;

intptr_t API(init)(int port, int baud)
{
    memset(blocks, 0, sizeof blocks);
    for (int s = 0; s < 16; s++) {
        memset(blocks[s * 4 + 3], 0xFF, 6);
        memcpy(blocks[s * 4 + 3] + 6, "\xFF\x07\x80\x69", 4);
        memset(blocks[s * 4 + 3] + 10, 0xFF, 6);
    }
    authenticated = -1;
    return 1;
}

short API(card)(intptr_t icdev, uint8_t mode, uint32_t *snr)
{
    *snr = 2882400001u;
    return 0;
}

short API(load_key)(intptr_t icdev, uint8_t mode, uint8_t sector, const uint8_t *key)
{
    if (sector > 15)
        return 1;
    memcpy(loaded[sector], key, 6);
    return 0;
}

short API(authentication)(intptr_t icdev, uint8_t mode, uint8_t sector)
{
    if (sector > 15 || memcmp(loaded[sector], blocks[sector * 4 + 3], 6) != 0)
        return 1;
    authenticated = sector;
    return 0;
}

short API(read)(intptr_t icdev, uint8_t adr, uint8_t *data)
{
    if (adr > 63 || adr / 4 != authenticated)
        return 1;
    memcpy(data, blocks[adr], 16);
    return 0;
}

short API(write)(intptr_t icdev, uint8_t adr, const uint8_t *data)
{
    if (adr > 63 || adr / 4 != authenticated)
        return 1;
    memcpy(blocks[adr], data, 16);
    return 0;
}

short API(changeb3)(intptr_t icdev, uint8_t sector, const uint8_t *keyA, uint8_t b0, uint8_t b1,
                    uint8_t b2, uint8_t b3, uint8_t bk, const uint8_t *keyB)
{
    if (sector != authenticated)
        return 1;
    memcpy(blocks[sector * 4 + 3], keyA, 6);
    memcpy(blocks[sector * 4 + 3] + 10, keyB, 6);
    return 0;
}

short API(reset)(intptr_t icdev, uint16_t msec)
{
    authenticated = -1;
    return 0;
}

#ifdef WITH_BEEP /* only the dc_ readers beep */
short API(beep)(intptr_t icdev, uint16_t msec)
{
    return 0;
}
#endif
