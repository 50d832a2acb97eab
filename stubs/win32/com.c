/*
 * Stand-in for COM class creation (ole32 CoCreateInstance), which Mono calls to create a
 * [ComImport] class. There is no COM registry here: the program that plays the COM runtime (the
 * console stand-in, or a test) registers one factory that makes the class for a CLSID, as a
 * managed object handed back as IUnknown. Mono finds this library as libole32.so (a link the
 * build makes) through LD_LIBRARY_PATH.
 */
#include <stddef.h>

#define REGDB_E_CLASSNOTREG ((int)0x80040154)

typedef void *(*class_factory_t)(const void *clsid);

static class_factory_t factory;

void DalrotoRegisterClassFactory(class_factory_t callback)
{
    factory = callback;
}

int CoCreateInstance(const void *clsid, void *outer, unsigned int context, const void *iid, void **object)
{
    (void)outer; (void)context; (void)iid;
    *object = factory ? factory(clsid) : NULL;
    return *object ? 0 : REGDB_E_CLASSNOTREG;
}
