/*
 * Stand-in, not Windows' code: the Kernel32.dll function the library calls, for Linux
 * (see README, "Stand-ins"). Built as Kernel32.dll.so beside the test and example binaries.
 */
#include <dlfcn.h>
#include <errno.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_BAD_EXE_FORMAT 193

/* loads the library at aPath; 0 where it can't be loaded, errno then holds Windows' code of why (the runtime
   saves it as the last error, as it saves Windows' own) */
void *LoadLibrary(const char *aPath)
{
    void *handle = aPath != NULL ? dlopen(aPath, RTLD_NOW | RTLD_LOCAL) : NULL;
    if (handle == NULL)
        errno = (aPath == NULL || access(aPath, F_OK) != 0) ? ERROR_FILE_NOT_FOUND : ERROR_BAD_EXE_FORMAT;
    return handle;
}
