/*
 * Stand-in for dch_32.dll, the pedal device's vendor driver, which this machine lacks.
 * Built as libdch_32.so beside SolnoTix.exe, where Mono loads it for DllImport("dch_32.dll").
 * The device is a file or FIFO: each line arriving on it is one pedal press carrying one reading.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static FILE *device;

/* param is "PORT:9600,n,8,1"; PORT is opened on the first call and kept. Answers 0 when it can't
   be opened or its input has ended. */
int HINET_Init2(const char *param)
{
    if (device == NULL)
    {
        char name[4096];
        snprintf(name, sizeof name, "%.*s", (int)strcspn(param, ":"), param);
        device = fopen(name, "r");
        if (device == NULL)
            return 0;
    }
    int next = fgetc(device);
    if (next == EOF)
        return 0;
    ungetc(next, device);
    return 1;
}

int HINET_Reset(int channel)
{
    (void)channel;
    return 1;
}

/* Waits for the next press, the next line on the device, and sets val to its number. */
int HINET_Get(int desired, int channel, double *val, int footswitch)
{
    (void)desired; (void)channel; (void)footswitch;
    char line[256];
    if (device == NULL || fgets(line, sizeof line, device) == NULL)
        return 0;
    *val = strtod(line, NULL);
    return 1;
}
