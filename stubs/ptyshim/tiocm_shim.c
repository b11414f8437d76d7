/*
 * STAND-IN for the modem-control lines of a real RS-232 port. The serial loggers are reached here
 * through a pty (socat links it to the stand-in device's TCP port); a pty has no modem lines, so
 * the kernel refuses TIOCMBIS/TIOCMBIC/TIOCMSET/TIOCMGET with ENOTTY and Mono's SerialPort
 * (which sets DTR/RTS on open) throws. Preloaded (LD_PRELOAD), this lets exactly those four
 * requests succeed when the kernel refuses them on a terminal that has no modem lines; every
 * other ioctl, and these on a real port, go to the C library unchanged.
 * Build: gcc -shared -fPIC -O2 -o libtiocmshim.so tiocm_shim.c -ldl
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
	if (rc == -1 && (errno == ENOTTY || errno == EINVAL) &&
	    (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMSET || request == TIOCMGET)) {
		if (request == TIOCMGET && arg)
			*(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;   /* the far end is "ready" */
		errno = 0;
		return 0;
	}
	return rc;
}
