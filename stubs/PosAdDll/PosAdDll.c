/* Stand-in for Mettler Toledo's PosAdDll.dll and its device (the iSmart scale, its label printer
   and cash drawer): the weight on the platform (kg) is read from ./PosAdDll.weight, and what the
   printer and the drawer do is appended to ./PosAdDll.out. */
#include <math.h>
#include <stdio.h>
#include <string.h>

#define HS_OK 240
#define HS_ERROR 255
#define CAPACITY 15.0

static double zero_point, tare, last_gross = -1;
static char label[8192];
static int print_offset;

static double gross(void)
{
    double weight = 0;
    FILE *file = fopen("PosAdDll.weight", "r");
    if (file)
    {
        if (fscanf(file, "%lf", &weight) != 1)
            weight = 0;
        fclose(file);
    }
    return weight;
}

static void put(unsigned char *buf, int width, double value)
{
    char text[32];
    snprintf(text, sizeof text, "%*.3f", width, value);
    memcpy(buf, text, width);
}

static int output(const char *text)
{
    FILE *file = fopen("PosAdDll.out", "a");
    if (!file)
        return HS_ERROR;
    fputs(text, file);
    fclose(file);
    return HS_OK;
}

/* Adds one line to the label, moved by the print offset. */
static void add_line(const char *text, int length)
{
    size_t used = strlen(label);
    int skip = 0;
    while (skip < print_offset && skip < length && text[skip] == ' ')
        skip++;
    snprintf(label + used, sizeof label - used, "%*s%.*s\n",
             print_offset < 0 ? -print_offset : 0, "", length - skip, text + skip);
}

int read_standard_stdcall(unsigned char *buf)
{
    double weight = gross(), net = weight - zero_point - tare;
    int stable = weight == last_gross;
    last_gross = weight;
    if (weight > CAPACITY)
        return -2;
    if (weight < zero_point)
        return -1;
    buf[0] = stable | (net == 0) << 1 | (tare != 0) << 2;
    put(buf + 1, 6, net);
    memcpy(buf + 7, "kg", 2);
    put(buf + 9, 15, tare);
    return HS_OK;
}

int send_zero_stdcall(void)
{
    double weight = gross();
    if (fabs(weight - zero_point) > 0.02 * CAPACITY)
        return 1;
    zero_point = weight;
    return HS_OK;
}

int set_tare_bykey_stdcall(unsigned char *buf)
{
    double weight = gross();
    if (weight > CAPACITY)
        return 3;
    if (weight - zero_point <= 0)
        return 2;
    tare = weight - zero_point;
    put(buf + 1, 11, tare);
    return HS_OK;
}

int clear_tare_stdcall(unsigned char *buf)
{
    tare = 0;
    put(buf + 1, 11, 0);
    return HS_OK;
}

int SetPrintOffset_stdcall(int offset)
{
    print_offset = offset;
    return HS_OK;
}

int PrintText_stdcall(const char *text, int fontSize)
{
    add_line(text, (int)strlen(text));
    return HS_OK;
}

int PrintTextByPaperWidth_stdcall(const char *text, int fontSize, int paperWidth)
{
    if (paperWidth < 1)
        return HS_ERROR;
    while (*text)
    {
        const char *end = text;
        int count;
        for (count = 0; *end && count < paperWidth; count++)
            for (end++; (*end & 0xC0) == 0x80; end++)
                ;
        add_line(text, (int)(end - text));
        text = end;
    }
    return HS_OK;
}

int BeginPrint_stdcall(int printType)
{
    int result;
    if (printType != 1 || !label[0])
        return HS_ERROR;
    result = output(label);
    label[0] = 0;
    return result;
}

int CutPaper_stdcall(int printType)
{
    return printType == 1 ? output("-------- cut --------\n") : HS_ERROR;
}

int OpenCashDrawerEx_stdcall(void)
{
    return output("cash drawer opened\n");
}
