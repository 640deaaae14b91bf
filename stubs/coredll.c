/* Stand-in for coredll, the pocket device's system library: CreateProcess starts nothing, it
   reports the program and command line it was asked to start and answers as started. */
#include <stdio.h>

int CreateProcess(const char *imageName, const char *cmdLine, void *processAttributes, void *threadAttributes,
		int inheritHandles, int creationFlags, void *environment, void *currentDir, void *startupInfo, void *processInfo)
{
	printf("CreateProcess %s %s\n", imageName, cmdLine);
	fflush(stdout);
	return 1;
}
