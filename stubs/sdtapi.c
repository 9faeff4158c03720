/*
 * Stand-in for the ID-card reader's sdtapi.dll, a device these machines lack. It is not the
 * maker's library: it answers CopIDCardReader's calls as a reader on USB port 1001 would. A card
 * lies on the reader while the file named by the environment variable SDT_CARD exists; its first
 * 256 bytes are the holder's text and the rest, up to 1024 bytes, the photo.
 * Built by the test project as libsdtapi.so beside the assemblies.
 */
#include <stdio.h>
#include <stdlib.h>

#define READER_PORT 1001
#define SDT_OK 0x90
#define SDT_CARD_FOUND 0x9F
#define SDT_NO_CARD 0x80
#define SDT_NO_READER 0x01

/* SDT_OK with the card's file open in *card, or the code that says why there is none. */
static int open_card(int port, FILE **card)
{
    const char *path = getenv("SDT_CARD");
    if (port != READER_PORT)
        return SDT_NO_READER;
    *card = path == NULL ? NULL : fopen(path, "rb");
    return *card == NULL ? SDT_NO_CARD : SDT_OK;
}

int SDT_OpenPort(int port)
{
    return port == READER_PORT ? SDT_OK : SDT_NO_READER;
}

int SDT_GetSAMStatus(int port, int ifOpen)
{
    return port == READER_PORT ? SDT_OK : SDT_NO_READER;
}

int SDT_StartFindIDCard(int port, unsigned char *manaInfo, int ifOpen)
{
    FILE *card;
    int status = open_card(port, &card);
    if (status != SDT_OK)
        return status;
    fclose(card);
    return SDT_CARD_FOUND;
}

int SDT_SelectIDCard(int port, unsigned char *manaMsg, int ifOpen)
{
    return port == READER_PORT ? SDT_OK : SDT_NO_READER;
}

int SDT_ReadBaseMsg(int port, unsigned char *chMsg, unsigned int *chMsgLen,
                    unsigned char *phMsg, unsigned int *phMsgLen, int ifOpen)
{
    FILE *card;
    int status = open_card(port, &card);
    if (status != SDT_OK)
        return status;
    *chMsgLen = (unsigned int)fread(chMsg, 1, 256, card);
    *phMsgLen = (unsigned int)fread(phMsg, 1, 1024, card);
    fclose(card);
    return SDT_OK;
}

int SDT_ClosePort(int port)
{
    return port == READER_PORT ? SDT_OK : SDT_NO_READER;
}
