/*
 * Stand-in for Windows' Kernel32 loader calls, the three that Interop.Core.LibraryImport makes:
 * LoadLibrary, GetProcAddress and GetLastError, over dlopen/dlsym. Built as libKernel32.so beside
 * the assemblies, where Mono finds DllImport("Kernel32"). FreeLibrary is never called. An error
 * is also left in errno, where Mono keeps the last error of a SetLastError call.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define ERROR_MOD_NOT_FOUND 126
#define ERROR_PROC_NOT_FOUND 127

static __thread unsigned int last_error;

/* The folder this stand-in was loaded from, the application's folder. */
static void own_folder(char *out, size_t size)
{
    Dl_info info;
    out[0] = 0;
    if (dladdr((void *)own_folder, &info) && info.dli_fname) {
        strncpy(out, info.dli_fname, size - 1);
        out[size - 1] = 0;
        char *slash = strrchr(out, '/');
        if (slash)
            slash[1] = 0;
        else
            out[0] = 0;
    }
}

void *LoadLibrary(const char *lib)
{
    if (!lib) {
        errno = last_error = ERROR_MOD_NOT_FOUND;
        return NULL;
    }
    /* Windows takes backslashes as separators. */
    char path[4096];
    strncpy(path, lib, sizeof(path) - 1);
    path[sizeof(path) - 1] = 0;
    for (char *p = path; *p; p++)
        if (*p == '\\')
            *p = '/';

    void *handle = NULL;
    if (strchr(path, '/')) {
        handle = dlopen(path, RTLD_NOW);
    } else {
        char full[4096 + 256];
        own_folder(full, sizeof(full) - 4096);
        strncat(full, path, sizeof(full) - strlen(full) - 1);
        if (access(full, F_OK) == 0)
            handle = dlopen(full, RTLD_NOW);
        if (!handle)
            handle = dlopen(path, RTLD_NOW);
    }
    if (!handle)
        errno = last_error = ERROR_MOD_NOT_FOUND;
    return handle;
}

void *GetProcAddress(void *handle, const char *name)
{
    void *fn = handle && name ? dlsym(handle, name) : NULL;
    if (!fn)
        errno = last_error = ERROR_PROC_NOT_FOUND;
    return fn;
}

unsigned int GetLastError(void)
{
    return last_error;
}
