/* Stand-in for the handheld's coredll.dll, which these machines lack: only MessageBeep,
   which rings the terminal bell and says on standard error that it beeped. */
#include <stdio.h>

void MessageBeep(int type)
{
    fprintf(stderr, "\aMessageBeep(%d): beep\n", type);
    fflush(stderr);
}
