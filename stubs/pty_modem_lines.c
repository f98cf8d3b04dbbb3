/*
 * Stand-in for the modem control lines of a real serial port, for use with the device simulator.
 * A pseudo-terminal has no DTR/RTS lines, so the kernel refuses the TIOCM* requests that Mono's
 * SerialPort makes when it opens a port. Preloaded into mono (LD_PRELOAD), this keeps the line
 * state in memory whenever the kernel refuses one of those requests; all other calls pass through.
 *
 *     gcc -shared -fPIC -o stubs/pty_modem_lines.so stubs/pty_modem_lines.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result == 0 || errno != ENOTTY)
        return result;
    switch (request) {
    case TIOCMGET: *(int *)arg = lines; return 0;
    case TIOCMSET: lines = *(int *)arg; return 0;
    case TIOCMBIS: lines |= *(int *)arg; return 0;
    case TIOCMBIC: lines &= ~*(int *)arg; return 0;
    }
    return result;
}
