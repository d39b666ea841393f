/*
 * Stand-in for the PCI option board's native library HLSCPCI.dll (see README).
 * The board is a device: this plain stand-in is one board whose memory lives in this process; it
 * answers AE-LINK packets as the device stand-in does (status 0, the arguments echoed; command 4
 * answered with the device's name).
 * Built by stubs/Makefile as libHLSCPCI.so, which Mono finds under the name "HLSCPCI.dll".
 */
#include <string.h>

#define MEM_SIZE 0x10000

static const char name[] = "AELINK-DEVICE";

static int opened;
static unsigned char memory[MEM_SIZE];

int HlsOpen(unsigned short mode)
{
    (void)mode;
    opened = 1;
    return 1;
}

int HlsClose(void)
{
    opened = 0;
    return 1;
}

int HlsAddBoard(int b)
{
    (void)b;
    return opened;
}

int HlsSetCurrentBoard(int b)
{
    (void)b;
    return opened;
}

/*
 * cmd is [address, command, arguments...]. The answer written to recv is the whole packet
 * [length, address, status, data..., sum]; its length is returned, 0 for no answer.
 */
int AelSend(unsigned char ch, const unsigned char *cmd, unsigned char cmd_size,
            unsigned char *recv, unsigned char recv_size)
{
    const unsigned char *data;
    int size, n, i;
    unsigned char sum = 0;

    (void)ch;
    if (!opened || cmd_size < 2)
        return 0;
    data = cmd[1] == 4 ? (const unsigned char *)name : cmd + 2;
    size = cmd[1] == 4 ? (int)strlen(name) : cmd_size - 2;
    n = size + 4;
    if (n > recv_size)
        return 0;

    recv[0] = (unsigned char)n;
    recv[1] = cmd[0];
    recv[2] = 0;
    memcpy(recv + 3, data, size);
    for (i = 0; i < n - 1; i++)
        sum += recv[i];
    recv[n - 1] = sum;
    return n;
}

unsigned char Sh2GetByteData(unsigned int adr)
{
    return adr < MEM_SIZE ? memory[adr] : 0;
}

int Sh2SetByteData(unsigned int adr, unsigned char dat)
{
    if (adr >= MEM_SIZE)
        return 0;
    memory[adr] = dat;
    return 1;
}
