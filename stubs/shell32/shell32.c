/*
 * Stand-in for the three Windows shell functions that Linker's FolderExplorer calls
 * (shell32.dll: SHGetKnownFolderPath, SHGetFolderPath; ole32.dll: CoTaskMemFree), which
 * Mono on Linux lacks. Built with gcc into libshell32.so; Linker.exe.config maps both
 * DLL names to it. The folders are looked up under $HOME.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define S_OK 0
#define E_FAIL ((int)0x80004005)
#define MAX_PATH 260
#define CSIDL_MYMUSIC 13

typedef struct {
    uint32_t data1;
    uint16_t data2;
    uint16_t data3;
    uint8_t data4[8];
} GUID;

/* FOLDERID_Downloads {374DE290-123F-4565-9164-39C4925E467B} */
static const GUID downloads = { 0x374DE290, 0x123F, 0x4565, { 0x91, 0x64, 0x39, 0xC4, 0x92, 0x5E, 0x46, 0x7B } };
/* FOLDERID_PublicDocuments {ED4824AF-DCE4-45A8-81E2-FC7965083634} */
static const GUID publicDocuments = { 0xED4824AF, 0xDCE4, 0x45A8, { 0x81, 0xE2, 0xFC, 0x79, 0x65, 0x08, 0x36, 0x34 } };

/* Writes $HOME/<name> (UTF-8) into path; returns 0 when it does not fit or HOME is unset. */
static int home_folder(const char *name, char *path, size_t size)
{
    const char *home = getenv("HOME");
    if (home == NULL)
        return 0;
    int length = snprintf(path, size, "%s/%s", home, name);
    return length > 0 && (size_t)length < size;
}

/* The path comes back as a newly allocated UTF-16 string, freed by CoTaskMemFree. */
int SHGetKnownFolderPath(const GUID *rfid, int flags, int token, uint16_t **path)
{
    char folder[4 * MAX_PATH];
    const char *name = NULL;

    *path = NULL;
    if (memcmp(rfid, &downloads, sizeof(GUID)) == 0)
        name = "Downloads";
    else if (memcmp(rfid, &publicDocuments, sizeof(GUID)) == 0)
        name = "Public";
    if (name == NULL || !home_folder(name, folder, sizeof(folder)))
        return E_FAIL;

    size_t inLeft = strlen(folder);
    size_t outLeft = (inLeft + 1) * 4;
    uint16_t *wide = calloc(inLeft + 1, 4);
    char *in = folder;
    char *out = (char *)wide;
    iconv_t converter = iconv_open("UTF-16LE", "UTF-8");
    if (wide == NULL || converter == (iconv_t)-1) {
        free(wide);
        return E_FAIL;
    }
    size_t converted = iconv(converter, &in, &inLeft, &out, &outLeft);
    iconv_close(converter);
    if (converted == (size_t)-1) {
        free(wide);
        return E_FAIL;
    }
    *path = wide;
    return S_OK;
}

/* The path is written into the caller's MAX_PATH buffer. */
int SHGetFolderPath(void *owner, int csidl, void *token, uint32_t flags, char *path)
{
    if (csidl != CSIDL_MYMUSIC || !home_folder("Music", path, MAX_PATH))
        return E_FAIL;
    return S_OK;
}

void CoTaskMemFree(void *memory)
{
    free(memory);
}
