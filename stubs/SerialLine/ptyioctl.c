/* Stand-in for a serial port's modem lines, so that Mono's SerialPort can use a pseudo-terminal
 * (made by socat) as the line to the device stand-in. Loaded with LD_PRELOAD. Only where the real
 * ioctl fails with ENOTTY or EINVAL does it answer TIOCMGET with CTS, DSR and CD set, and
 * TIOCMSET, TIOCMBIS and TIOCMBIC with success; a real serial port is left as it is. The
 * environment variable SERIAL_LINE_CTS=0 reports CTS low, as a busy or offline device would. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdlib.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && (errno == ENOTTY || errno == EINVAL)) {
        const char *cts = getenv("SERIAL_LINE_CTS");
        switch (request) {
        case TIOCMGET:
            *(int *)arg = (cts && *cts == '0' ? 0 : TIOCM_CTS) | TIOCM_DSR | TIOCM_CD;
            return 0;
        case TIOCMSET:
        case TIOCMBIS:
        case TIOCMBIC:
            return 0;
        }
    }
    return result;
}
