/*
 * Stand-in for the three functions of Windows' kernel32.dll that sdpv2's NativeMethods declares
 * (LoadLibraryW, GetProcAddress, FreeLibrary), for Linux, where kernel32 does not exist.
 * It hands the work on to the dynamic loader: dlopen, dlsym and dlclose.
 * Built by kernel32.targets as libkernel32.dll.so, a name .NET probes for DllImport("kernel32.dll").
 * Not part of the library: only the sdpv2 tests and example load it.
 */
#include <dlfcn.h>
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>

/* Takes the UTF-16 path that .NET marshals for LPWStr, converts it to UTF-8 and dlopens it; NULL on failure. */
void *LoadLibraryW(const uint16_t *fileName)
{
    if (fileName == NULL)
        return NULL;

    size_t length = 0;
    while (fileName[length] != 0)
        length++;

    char *path = malloc(length * 3 + 1);
    if (path == NULL)
        return NULL;

    char *in = (char *)fileName, *out = path;
    size_t inLeft = length * 2, outLeft = length * 3;
    iconv_t converter = iconv_open("UTF-8", "UTF-16LE");
    size_t converted = iconv(converter, &in, &inLeft, &out, &outLeft);
    iconv_close(converter);
    *out = '\0';

    void *handle = converted == (size_t)-1 ? NULL : dlopen(path, RTLD_NOW);
    free(path);
    return handle;
}

/* Returns the address of an exported function, or NULL where the library has none of that name. */
void *GetProcAddress(void *libraryHandle, const char *procName)
{
    return dlsym(libraryHandle, procName);
}

/* Unloads the library; nonzero on success, as Windows' BOOL. */
int FreeLibrary(void *libraryHandle)
{
    return dlclose(libraryHandle) == 0;
}
