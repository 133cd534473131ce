/* Stand-in for the Windows system library wininet.dll: InternetGetConnectedState reports a LAN connection. */
#define INTERNET_CONNECTION_LAN 0x2

int InternetGetConnectedState(int *flags, int reserved)
{
    *flags = INTERNET_CONNECTION_LAN;
    return 1;
}
