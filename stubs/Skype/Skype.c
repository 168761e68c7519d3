/* Stand-in for the Skype client program: it only runs until it is stopped, so that the
   program finds a process named Skype. */
#include <unistd.h>

int main(void)
{
	for (;;)
		pause();
}
