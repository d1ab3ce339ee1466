/*
 * Stand-in for the filter wheel's native driver library (FilterWheel102_win32.dll), which is the
 * device's and cannot be had here. It simulates two attached wheels in memory, one with 6 and one
 * with 12 positions, and exports only the functions the filter-wheel plugin calls.
 * Return codes: 0 on success, -1 on failure; Open returns a handle >= 0, or -1.
 */
#include <stddef.h>
#include <stdio.h>
#include <string.h>

typedef struct
{
    const char *serial;
    const char *descriptor;
    int open;
    int position;
    int positionCount;
    int speedMode;
    int triggerMode;
    int sensorMode;
} Wheel;

static Wheel wheels[] =
{
    { "SIM-6", "SIM&WHEEL&Filter wheel 6 positions&Simulated&SIM1", 0, 1, 6, 0, 0, 0 },
    { "SIM-12", "SIM&WHEEL&Filter wheel 12 positions&Simulated&SIM2", 0, 1, 12, 1, 0, 0 },
};

#define WHEEL_COUNT ((int)(sizeof(wheels) / sizeof(wheels[0])))

static Wheel *opened(int hdl)
{
    return hdl >= 0 && hdl < WHEEL_COUNT && wheels[hdl].open ? &wheels[hdl] : NULL;
}

/* Fills b with "serial,descriptor" pairs joined by commas; returns the number of wheels. */
int List(unsigned char *b, int size)
{
    int used = 0;
    int i;
    if (b == NULL || size <= 0)
    {
        return -1;
    }
    b[0] = 0;
    for (i = 0; i < WHEEL_COUNT; i++)
    {
        int n = snprintf((char *)b + used, size - used, "%s%s,%s", i ? "," : "", wheels[i].serial, wheels[i].descriptor);
        if (n < 0 || n >= size - used)
        {
            return -1;
        }
        used += n;
    }
    return WHEEL_COUNT;
}

int Open(const char *serialNo, int nBaud, int timeout)
{
    int i;
    (void)nBaud;
    (void)timeout;
    for (i = 0; serialNo != NULL && i < WHEEL_COUNT; i++)
    {
        if (strcmp(wheels[i].serial, serialNo) == 0)
        {
            wheels[i].open = 1;
            return i;
        }
    }
    return -1;
}

int Close(int hdl)
{
    Wheel *w = opened(hdl);
    if (w == NULL)
    {
        return -1;
    }
    w->open = 0;
    return 0;
}

static int get(int hdl, int *value, size_t offset)
{
    Wheel *w = opened(hdl);
    if (w == NULL || value == NULL)
    {
        return -1;
    }
    *value = *(int *)((char *)w + offset);
    return 0;
}

static int setMode(int hdl, int mode, size_t offset)
{
    Wheel *w = opened(hdl);
    if (w == NULL || mode < 0 || mode > 1)
    {
        return -1;
    }
    *(int *)((char *)w + offset) = mode;
    return 0;
}

int GetPosition(int hdl, int *value) { return get(hdl, value, offsetof(Wheel, position)); }
int GetPositionCount(int hdl, int *value) { return get(hdl, value, offsetof(Wheel, positionCount)); }
int GetSpeedMode(int hdl, int *value) { return get(hdl, value, offsetof(Wheel, speedMode)); }
int GetTriggerMode(int hdl, int *value) { return get(hdl, value, offsetof(Wheel, triggerMode)); }
int GetSensorMode(int hdl, int *value) { return get(hdl, value, offsetof(Wheel, sensorMode)); }
int SetSpeedMode(int hdl, int mode) { return setMode(hdl, mode, offsetof(Wheel, speedMode)); }
int SetTriggerMode(int hdl, int mode) { return setMode(hdl, mode, offsetof(Wheel, triggerMode)); }
int SetSensorMode(int hdl, int mode) { return setMode(hdl, mode, offsetof(Wheel, sensorMode)); }

int SetPosition(int hdl, int pos)
{
    Wheel *w = opened(hdl);
    if (w == NULL || pos < 1 || pos > w->positionCount)
    {
        return -1;
    }
    w->position = pos;
    return 0;
}

/* The count must be 6 or 12; a position past the new count goes back to 1. */
int SetPositionCount(int hdl, int count)
{
    Wheel *w = opened(hdl);
    if (w == NULL || (count != 6 && count != 12))
    {
        return -1;
    }
    w->positionCount = count;
    if (w->position > count)
    {
        w->position = 1;
    }
    return 0;
}

/* Answers as the device does: the echoed query, a carriage return, then the id. */
int GetId(int hdl, unsigned char *b)
{
    Wheel *w = opened(hdl);
    if (w == NULL || b == NULL)
    {
        return -1;
    }
    snprintf((char *)b, 64, "*idn?\rSimulated filter wheel %s\r", w->serial);
    return 0;
}

int Save(int hdl)
{
    return opened(hdl) == NULL ? -1 : 0;
}
