/*
 * Stand-in for a serial port's modem lines (DTR, RTS, ...) and line settings, for trying the
 * serial PLCs on a pseudo-terminal. Loaded into mono with LD_PRELOAD: a pseudo-terminal refuses
 * the modem-line ioctls with ENOTTY, and keeps no parity or character size, which glibc's
 * tcsetattr reports as EINVAL; either makes SerialPort.Open fail. Here those calls succeed on a
 * pseudo-terminal, and every other call is passed on as it is.
 *
 * gcc -shared -fPIC -o serialshim.so serialshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list args;
	void *arg;
	int result;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);

	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

	result = real_ioctl(fd, request, arg);
	if (result == -1 && errno == ENOTTY &&
	    (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return result;
}

int tcsetattr(int fd, int actions, const struct termios *termios_p)
{
	static int (*real_tcsetattr)(int, int, const struct termios *);
	struct stat st;
	int result;

	if (!real_tcsetattr)
		real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");

	result = real_tcsetattr(fd, actions, termios_p);
	/* the settings are taken; only the parity and character size read back differ */
	if (result == -1 && errno == EINVAL && fstat(fd, &st) == 0 &&
	    major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143)
		return 0;
	return result;
}
