/*
 * Stand-in for Windows' kernel32 SetEndOfFile, which Mono on Linux does not provide.
 * RDAMfileDataAccess.WriteEndOfFile calls it through [DllImport("kernel32.dll")]; Telrarel.dll.config
 * maps that one entry here. Under Mono a FileStream's SafeFileHandle holds the file descriptor, so
 * this sets the end of the file at the descriptor's current position, as the Windows call does.
 * Returns nonzero on success (Win32 BOOL); on failure errno is left for SetLastError.
 */
#include <stdint.h>
#include <sys/types.h>
#include <unistd.h>

int SetEndOfFile(intptr_t handle)
{
    int fd = (int)handle;
    off_t pos = lseek(fd, 0, SEEK_CUR);
    if (pos < 0)
        return 0;
    return ftruncate(fd, pos) == 0;
}
