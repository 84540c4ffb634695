/* Stand-in for the kernel32.dll and user32.dll entry points the program P/Invokes,
   used under Mono on non-Windows (mapped here by <dllmap> in App.config). */
#include <stdint.h>
#include <stddef.h>
#include <sys/statvfs.h>

#define ES_CONTINUOUS 0x80000000u

static unsigned int execution_state = ES_CONTINUOUS;

/* There is no WOW64 file system redirection here: always succeeds. */
int Wow64EnableWow64FsRedirection(int enable)
{
    (void)enable;
    return 1;
}

/* Returns the previous state; keeps the new one only when it has ES_CONTINUOUS. */
unsigned int SetThreadExecutionState(unsigned int flags)
{
    unsigned int previous = execution_state;
    if (flags & ES_CONTINUOUS)
    {
        execution_state = flags;
    }
    return previous;
}

/* Ignores the drive name and answers for the working folder's file system. */
int GetDiskFreeSpaceExW(const void *dir, unsigned long long *freeToCaller,
                        unsigned long long *total, unsigned long long *totalFree)
{
    struct statvfs st;
    (void)dir;
    if (statvfs(".", &st) != 0)
    {
        return 0;
    }
    if (freeToCaller != NULL)
    {
        *freeToCaller = (unsigned long long)st.f_bavail * st.f_frsize;
    }
    if (total != NULL)
    {
        *total = (unsigned long long)st.f_blocks * st.f_frsize;
    }
    if (totalFree != NULL)
    {
        *totalFree = (unsigned long long)st.f_bfree * st.f_frsize;
    }
    return 1;
}

/* No top-level Windows windows exist here. */
void *FindWindowW(const void *className, const void *windowName)
{
    (void)className;
    (void)windowName;
    return NULL;
}

/* No window receives the message. */
intptr_t SendMessageW(void *hwnd, unsigned int msg, uintptr_t wParam, intptr_t lParam)
{
    (void)hwnd;
    (void)msg;
    (void)wParam;
    (void)lParam;
    return 0;
}
