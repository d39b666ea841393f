/*
 * Serial-line stand-in: a pseudo terminal has no modem lines, so the ioctls that read and set them
 * (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) fail there and Mono's SerialPort cannot open it.
 * Loaded with LD_PRELOAD, this library lets them succeed on a terminal: the lines are kept here.
 * A pseudo terminal also drops the parity bits, and tcsetattr then fails with EINVAL when nothing
 * else changed (a port opened a second time): on a terminal that counts as success here.
 * Every other call goes to the C library.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

static int modem_lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int ret, err;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    ret = real_ioctl(fd, request, arg);
    err = errno;
    if (ret == 0 || !isatty(fd)) {
        errno = err;
        return ret;
    }
    switch (request) {
    case TIOCMGET: *(int *)arg = modem_lines; return 0;
    case TIOCMSET: modem_lines = *(int *)arg; return 0;
    case TIOCMBIS: modem_lines |= *(int *)arg; return 0;
    case TIOCMBIC: modem_lines &= ~*(int *)arg; return 0;
    }
    errno = err;
    return ret;
}

int tcsetattr(int fd, int optional_actions, const struct termios *termios_p)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    int ret;

    if (!real_tcsetattr)
        real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");

    ret = real_tcsetattr(fd, optional_actions, termios_p);
    if (ret == -1 && errno == EINVAL && isatty(fd))
        return 0;
    return ret;
}
