/* Stand-in for the modem control lines (RTS, DTR, ...) of a serial port. A pseudo-terminal has
 * none, so Mono's SerialPort.Open fails on one when it sets RTS. Loaded with LD_PRELOAD, this
 * keeps the line state itself for a terminal that refuses those requests, so the port opens and
 * works as on a serial port. Every other request goes to the real ioctl. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines[4096];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    int *bits = va_arg(args, int *);
    va_end(args);
    if (!real_ioctl) real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, bits);
    if (result == -1 && (errno == ENOTTY || errno == EINVAL) && fd >= 0 && fd < 4096 && bits && isatty(fd)) {
        switch (request) {
        case TIOCMGET: *bits = lines[fd]; return 0;
        case TIOCMSET: lines[fd] = *bits; return 0;
        case TIOCMBIS: lines[fd] |= *bits; return 0;
        case TIOCMBIC: lines[fd] &= ~*bits; return 0;
        }
    }
    return result;
}
