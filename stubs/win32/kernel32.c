/*
 * Stand-in for kernel32.dll under Mono (libkernel32.so): only GetModuleHandle, which
 * HookUtil passes to SetWindowsHookEx. Mono maps "kernel32.dll" to itself, so
 * ActiveXLibrary.dll.config maps it here.
 */
#include <dlfcn.h>
#include <stddef.h>

/* A non-zero handle: the handle of the running program. */
void *GetModuleHandle(const char *name)
{
    (void)name;
    return dlopen(NULL, RTLD_LAZY);
}
