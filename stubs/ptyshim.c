/* Stand-in for a real serial adapter's modem lines (DTR/RTS), which a pty does not have.
   Built to a shared object and put in LD_PRELOAD of the program, the device stand-in and
   the test run, so that Mono's SerialPort.Open() works on a socat pty pair. Every ioctl goes
   to libc; where TIOCMBIS, TIOCMBIC, TIOCMGET or TIOCMSET fail, success is answered instead
   (TIOCMGET: no line set). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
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
    if (result == -1 && (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMGET || request == TIOCMSET))
    {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        result = 0;
    }
    return result;
}
