/* Stand-in for the device's coredll.dll (Windows CE), built by gcc into the program's
 * output folder as libcoredll.so. It only reports what it was asked. */
#include <stdio.h>

void *SetPowerRequirement(const char *device, int state, int flags, void *systemState, int stateFlags)
{
	printf("SetPowerRequirement: %s D%d flags 0x%x\n", device, state, flags);
	fflush(stdout);
	return (void *)1;
}

int MessageBeep(unsigned int type)
{
	printf("MessageBeep: 0x%x\n", type);
	fflush(stdout);
	return 1;
}
