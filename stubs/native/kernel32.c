/* Stand-in for the three kernel32.dll functions that src/Hunspell/Library.cs imports, over the
   dynamic loader. Built as libkernel32.so; MelnoTec.SpellSharp.dll.config maps kernel32.dll to it. */
#include <dlfcn.h>

void *LoadLibrary(const char *fileName)
{
    return dlopen(fileName, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *procName)
{
    return dlsym(module, procName);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
