/*
 * Stand-in, not Windows' code: the two Kernel32.dll functions the library calls, for Linux
 * (see README, "Stand-ins"). Built as Kernel32.dll.so beside the test and example binaries.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_BAD_EXE_FORMAT 193

static uint32_t last_error;

/* loads the library at aPath; 0 where it can't be loaded (GetLastError tells why) */
void *LoadLibrary(const char *aPath)
{
    void *handle = aPath != NULL ? dlopen(aPath, RTLD_NOW | RTLD_LOCAL) : NULL;
    if (handle == NULL)
        last_error = (aPath == NULL || access(aPath, F_OK) != 0) ? ERROR_FILE_NOT_FOUND : ERROR_BAD_EXE_FORMAT;
    return handle;
}

uint32_t GetLastError(void)
{
    return last_error;
}
