/*
 * Stand-in for a serial port's modem lines (DTR, RTS, ...), for trying the serial PLCs on a
 * pseudo-terminal. Loaded into mono with LD_PRELOAD: a pseudo-terminal refuses the modem-line
 * ioctls with ENOTTY, which makes SerialPort.Open fail; here those four succeed, and every other
 * call is passed on as it is.
 *
 * gcc -shared -fPIC -o serialshim.so serialshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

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
