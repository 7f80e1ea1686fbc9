/* Stand-in for a real serial port's modem lines, for running the editor on a pseudo-terminal.
 * Preloaded with LD_PRELOAD: Mono's SerialPort reads and sets the modem lines (TIOCMGET,
 * TIOCMSET, TIOCMBIS, TIOCMBIC), which a pty refuses with ENOTTY. Only those calls, and only
 * when the real call fails with ENOTTY, are made to succeed with no lines set. Nothing else
 * changes. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int r;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    r = real_ioctl(fd, request, arg);
    if (r == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return r;
}
