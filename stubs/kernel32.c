/* Stand-in for Windows' kernel32: GetDiskFreeSpaceEx answers for any drive with the file system at "/". */
#include <sys/statvfs.h>

int GetDiskFreeSpaceEx(const char *directoryName, unsigned long long *freeBytesAvailable,
                       unsigned long long *totalNumberOfBytes, unsigned long long *totalNumberOfFreeBytes)
{
    struct statvfs fs;
    (void)directoryName;
    if (statvfs("/", &fs) != 0)
        return 0;
    *freeBytesAvailable = (unsigned long long)fs.f_bavail * fs.f_frsize;
    *totalNumberOfBytes = (unsigned long long)fs.f_blocks * fs.f_frsize;
    *totalNumberOfFreeBytes = (unsigned long long)fs.f_bfree * fs.f_frsize;
    return 1;
}
