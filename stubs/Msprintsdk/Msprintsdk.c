/* Stand-in for the thermal label printer's native driver Msprintsdk.dll, which is a device
   that can't be had here. Built by Msprintsdk.targets into libMsprintsdk.so beside the program.
   Each call writes one line, its name and its arguments, to the "paper": the file named by
   MSPRINTSDK_OUT, else standard output. MSPRINTSDK_STATUS is the printer's status code; while
   it is 1 (offline) every call but GetStatus writes nothing and fails. */
#include <stdio.h>
#include <stdlib.h>
#include <stdarg.h>

int GetStatus(void)
{
    const char *status = getenv("MSPRINTSDK_STATUS");
    return status ? atoi(status) : 0;
}

static int print(const char *format, ...)
{
    if (GetStatus() == 1)
        return 1;
    const char *path = getenv("MSPRINTSDK_OUT");
    FILE *out = path ? fopen(path, "a") : stdout;
    if (!out)
        return 1;
    va_list args;
    va_start(args, format);
    vfprintf(out, format, args);
    va_end(args);
    fputc('\n', out);
    if (path)
        fclose(out);
    else
        fflush(out);
    return 0;
}

int SetUsbportauto(void) { return print("SetUsbportauto"); }
int SetInit(void) { return print("SetInit"); }
int SetClose(void) { return print("SetClose"); }
int SetClean(void) { return print("SetClean"); }
int SetAlignment(int iAlignment) { return print("SetAlignment %d", iAlignment); }
int SetLeftmargin(int iLmargin) { return print("SetLeftmargin %d", iLmargin); }
int SetSizetext(int iHeight, int iWidth) { return print("SetSizetext %d %d", iHeight, iWidth); }
int SetCodepage(int country, int CPnumber) { return print("SetCodepage %d %d", country, CPnumber); }
int PrintString(const char *strData, int iImme) { return print("PrintString %s %d", strData, iImme); }
int PrintQrcode(const char *strData, int iLmargin, int iMside, int iRound)
{
    return print("PrintQrcode %s %d %d %d", strData, iLmargin, iMside, iRound);
}
int PrintFeedDot(int Lnumber) { return print("PrintFeedDot %d", Lnumber); }
int PrintChargeRow(void) { return print("PrintChargeRow"); }
int PrintMarkpositioncut(void) { return print("PrintMarkpositioncut"); }
int PrintCutpaper(int iMode) { return print("PrintCutpaper %d", iMode); }

int PrintTransmit(const unsigned char *strCmd, int iLength)
{
    char hex[2 * 256 + 1] = "";
    for (int i = 0; i < iLength && i < 256; i++)
        sprintf(hex + 2 * i, "%02X", strCmd[i]);
    return print("PrintTransmit %s %d", hex, iLength);
}
