/* Stand-in for a serial cable's modem-control lines, used by the tests alone.
 * Mono's SerialPort reads and sets those lines with ioctl, and a pseudo-terminal has none:
 * Linux answers ENOTTY. Preloaded with LD_PRELOAD, this library answers TIOCMGET, TIOCMSET,
 * TIOCMBIS and TIOCMBIC on such a terminal as a cable with no line raised, and hands every
 * other call to the real ioctl. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real)
    {
        real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    }
    int result = real(fd, request, arg);
    if (result == -1 && errno == ENOTTY && isatty(fd)
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = 0;
        }
        return 0;
    }
    return result;
}
