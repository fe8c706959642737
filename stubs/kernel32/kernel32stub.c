/*
 * Stand-in for the Windows kernel32.dll MoveFileEx, for running under Mono on Linux.
 * Windows can delay a delete or rename until the next reboot; here both happen at once.
 * A NULL new name deletes the file (or the empty folder). Returns 1 on success and sets
 * errno to 0 so that Marshal.GetLastWin32Error reads no error; returns 0 on failure.
 */
#include <errno.h>
#include <stdio.h>
#include <unistd.h>

int MoveFileEx(const char *existing, const char *newName, unsigned int flags)
{
    (void)flags;
    int rc = newName == NULL ? remove(existing) : rename(existing, newName);
    if (rc != 0)
    {
        return 0;
    }
    errno = 0;
    return 1;
}
