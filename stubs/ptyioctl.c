/*
 * Stand-in for a serial port's modem lines, so RS232 runs over a socat pty here.
 * Mono's SerialPort.Open sets DTR/RTS with TIOCMBIS/TIOCMBIC, which a pty refuses ("Inappropriate
 * ioctl for device"). Preloaded (LD_PRELOAD), this makes those modem-line ioctls succeed on a
 * descriptor that refuses them; every other ioctl, and every descriptor that takes them, is untouched.
 * Build: gcc -shared -fPIC -o libptyioctl.so stubs/ptyioctl.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && (errno == ENOTTY || errno == EINVAL)
        && (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMSET || request == TIOCMGET))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return rc;
}
