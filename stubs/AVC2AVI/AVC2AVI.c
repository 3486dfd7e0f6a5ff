/*
 * Stand-in for the native AVC2AVI.dll (the .avc to .avi converter) that AVI.AVC2AVI in
 * PlaybackSkin calls through DllImport. Built here as libAVC2AVI.so, which Mono loads for
 * "AVC2AVI.dll". It copies the input file to the output file in chunks and reports progress
 * through the callback: (0, 0) at the start, (1, percent) after each chunk, (2, 100) at the end.
 * It does no AVI muxing. Returns 0 when done, -1 when the input can't be opened, -2 when the
 * output can't be created.
 */
#include <stdio.h>
#include <stdlib.h>

typedef void (*Filter)(int state, int percent);

/* The paths arrive as UTF-16 (CharSet.Unicode); fopen wants UTF-8. */
static char *Utf16ToUtf8(const unsigned short *src)
{
    size_t len = 0;
    while (src[len] != 0)
        len++;
    char *dst = malloc(len * 3 + 1);
    char *p = dst;
    if (dst == NULL)
        return NULL;
    for (size_t i = 0; i < len; i++)
    {
        unsigned int c = src[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < len && src[i + 1] >= 0xDC00 && src[i + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (src[i + 1] - 0xDC00);
            i++;
        }
        if (c < 0x80)
            *p++ = (char)c;
        else if (c < 0x800)
        {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return dst;
}

int TransformFile(const unsigned short *input, const unsigned short *output, Filter ff)
{
    char *strInput = Utf16ToUtf8(input);
    char *strOutput = Utf16ToUtf8(output);
    FILE *fin = strInput ? fopen(strInput, "rb") : NULL;
    FILE *fout = NULL;
    int iResult = 0;

    if (fin == NULL)
        iResult = -1;
    else if ((fout = strOutput ? fopen(strOutput, "wb") : NULL) == NULL)
        iResult = -2;
    else
    {
        char buffer[64 * 1024];
        long lTotal, lDone = 0;
        size_t n;

        fseek(fin, 0, SEEK_END);
        lTotal = ftell(fin);
        fseek(fin, 0, SEEK_SET);

        if (ff)
            ff(0, 0);
        while ((n = fread(buffer, 1, sizeof(buffer), fin)) > 0)
        {
            fwrite(buffer, 1, n, fout);
            lDone += (long)n;
            if (ff)
                ff(1, lTotal > 0 ? (int)(lDone * 100 / lTotal) : 100);
        }
        if (ff)
            ff(2, 100);
    }

    if (fout)
        fclose(fout);
    if (fin)
        fclose(fin);
    free(strInput);
    free(strOutput);
    return iResult;
}
