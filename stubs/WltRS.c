/*
 * Stand-in for the ID-card reader's WltRS.dll, which turns a card's photo (.wlt) into a bitmap.
 * It is not the maker's decoder: GetBmp writes a valid 24-bit BMP beside the .wlt, with the same
 * name and the .bmp extension, whose pixels are the .wlt file's bytes, one row, three to a pixel.
 * Built by the test project as libWltRS.so beside the assemblies.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static void put32(unsigned char *p, unsigned int v)
{
    p[0] = v & 0xFF;
    p[1] = (v >> 8) & 0xFF;
    p[2] = (v >> 16) & 0xFF;
    p[3] = (v >> 24) & 0xFF;
}

/* Returns 1 when the bitmap is written, -1 when the .wlt can't be read or the .bmp written. */
int GetBmp(const char *wltFile, int intf)
{
    unsigned char header[54] = { 'B', 'M' };
    unsigned char data[4096 + 4] = { 0 };
    size_t length, width, rowSize;
    char *bmpFile;
    char *dot;
    FILE *file = fopen(wltFile, "rb");

    if (file == NULL)
        return -1;
    length = fread(data, 1, 4096, file);
    fclose(file);

    width = length == 0 ? 1 : (length + 2) / 3;
    rowSize = (width * 3 + 3) & ~(size_t)3;
    put32(header + 2, (unsigned int)(54 + rowSize));
    put32(header + 10, 54);
    put32(header + 14, 40);
    put32(header + 18, (unsigned int)width);
    put32(header + 22, 1);
    header[26] = 1;
    header[28] = 24;
    put32(header + 34, (unsigned int)rowSize);

    bmpFile = malloc(strlen(wltFile) + 5);
    if (bmpFile == NULL)
        return -1;
    strcpy(bmpFile, wltFile);
    dot = strrchr(bmpFile, '.');
    if (dot != NULL && strchr(dot, '/') == NULL)
        *dot = '\0';
    strcat(bmpFile, ".bmp");
    file = fopen(bmpFile, "wb");
    free(bmpFile);
    if (file == NULL)
        return -1;
    fwrite(header, 1, sizeof(header), file);
    fwrite(data, 1, rowSize, file);
    fclose(file);
    return 1;
}
