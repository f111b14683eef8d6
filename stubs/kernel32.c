/*
 * Stand-in for Windows' Kernel32.dll, for running AcquityLog under Mono on Linux.
 * It holds CreateMutexW only, the one Kernel32 function the program calls. Mono sends
 * kernel32.dll to __Internal, which finds this library when it is loaded with LD_PRELOAD.
 * The function makes a real named mutex of the Mono runtime and returns its handle, so the
 * Mutex objects that receive it wait, release and close; the same name gives the same mutex.
 * The security attributes are not used: Mono's named mutexes have no access control.
 */
#include <mono/metadata/appdomain.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>

void *CreateMutexW(void *attributes, int initialOwner, const mono_unichar2 *name)
{
    MonoImage *corlib = mono_get_corlib();
    MonoClass *mutexClass = mono_class_from_name(corlib, "System.Threading", "Mutex");
    MonoClass *waitHandleClass = mono_class_from_name(corlib, "System.Threading", "WaitHandle");
    MonoMethod *constructor = mono_class_get_method_from_name(mutexClass, ".ctor", 2);
    MonoMethod *getHandle = mono_class_get_method_from_name(waitHandleClass, "get_Handle", 0);
    MonoObject *exception = NULL;
    MonoBoolean owner = initialOwner != 0;
    void *args[2];

    MonoObject *mutex = mono_object_new(mono_domain_get(), mutexClass);
    args[0] = &owner;
    args[1] = name ? mono_string_from_utf16((mono_unichar2 *)name) : NULL;
    mono_runtime_invoke(constructor, mutex, args, &exception);
    if (exception)
        return NULL;
    /* The runtime object stays alive, so its handle is never closed behind the caller's back. */
    mono_gchandle_new(mutex, 0);
    MonoObject *handle = mono_runtime_invoke(getHandle, mutex, NULL, &exception);
    if (exception)
        return NULL;
    return *(void **)mono_object_unbox(handle);
}
