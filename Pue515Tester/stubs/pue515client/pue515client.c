/*
 * Stand-in for the weighing indicator's native PUE515client library and for the indicator behind
 * it; neither can be had here. Only the functions that Waga calls are present, with the struct
 * layouts of com_conf_st, measurement_st and IOStates.
 *
 * The indicator: four platforms (0-3). Each platform's load and the inputs' bitmask are read, on
 * every call, from the text file that the environment variable PUE515_SCALE names, lines of
 *     load0=1.250
 *     load1=0
 *     inputs=1
 *     offline=1
 * (missing lines or file: load 0, no input pressed, online). While offline=1 the indicator does not
 * answer: get_measurement_st returns a zero pointer and the other calls an error code. Zero and
 * tare are kept per platform in this process: brutto = load - zero, netto = brutto - tare; zeroing
 * sets the zero to the current load and clears the tare. Weights are text with three decimals, unit kg.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char *IP; int Adres; int TimeOut; int Repeat; } com_conf_st;
typedef struct { char *Brutto; char *Netto; char *Tare; int Unit; int Flags; } measurement_st;
typedef struct { int InputsState; int InputsOrState; int InputsAndState; int Outputsstate; } IOStates;

#define PLATFORMS 4
#define UNIT_KG 1

static double zero_point[PLATFORMS];
static double tare_value[PLATFORMS];
static int offline; /* set by read_scale */

/* Reads the indicator's state file; loads[] gets each platform's load, *inputs the bitmask. */
static void read_scale(double loads[PLATFORMS], int *inputs)
{
    char line[256];
    const char *path = getenv("PUE515_SCALE");
    FILE *f = path ? fopen(path, "r") : NULL;
    for (int i = 0; i < PLATFORMS; i++) loads[i] = 0;
    *inputs = 0;
    offline = 0;
    if (!f) return;
    while (fgets(line, sizeof line, f)) {
        int n;
        double v;
        if (sscanf(line, " load%d = %lf", &n, &v) == 2 && n >= 0 && n < PLATFORMS) loads[n] = v;
        else if (sscanf(line, " inputs = %d", &n) == 1) *inputs = n;
        else if (sscanf(line, " offline = %d", &n) == 1) offline = n;
    }
    fclose(f);
}

static double brutto_of(int platform)
{
    double loads[PLATFORMS];
    int inputs;
    read_scale(loads, &inputs);
    return loads[platform] - zero_point[platform];
}

static char *weight_text(double w)
{
    char buf[64];
    snprintf(buf, sizeof buf, "%.3f", w);
    return strdup(buf);
}

com_conf_st *set_com_conf(const char *ip, int adress, int timeout, int repeat_number)
{
    com_conf_st *c = calloc(1, sizeof *c);
    c->IP = strdup(ip ? ip : "");
    c->Adres = adress;
    c->TimeOut = timeout;
    c->Repeat = repeat_number;
    return c;
}

measurement_st *get_measurement_st(com_conf_st *config, int platform)
{
    (void)config;
    if (platform < 0 || platform >= PLATFORMS) return NULL;
    double brutto = brutto_of(platform);
    if (offline) return NULL;
    measurement_st *m = calloc(1, sizeof *m);
    m->Brutto = weight_text(brutto);
    m->Netto = weight_text(brutto - tare_value[platform]);
    m->Tare = weight_text(tare_value[platform]);
    m->Unit = UNIT_KG;
    m->Flags = 0;
    return m;
}

int free_measurement_st(measurement_st *m)
{
    if (!m) return -1;
    free(m->Brutto);
    free(m->Netto);
    free(m->Tare);
    free(m);
    return 0;
}

int tarring(com_conf_st *config, int platform)
{
    (void)config;
    if (platform < 0 || platform >= PLATFORMS) return -1;
    double brutto = brutto_of(platform);
    if (offline) return -1;
    tare_value[platform] = brutto;
    return 0;
}

int zeroing(com_conf_st *config, int platform)
{
    (void)config;
    if (platform < 0 || platform >= PLATFORMS) return -1;
    double brutto = brutto_of(platform);
    if (offline) return -1;
    zero_point[platform] += brutto;
    tare_value[platform] = 0;
    return 0;
}

int get_inputs_outputs(com_conf_st *config, IOStates *inputs)
{
    double loads[PLATFORMS];
    int mask;
    (void)config;
    read_scale(loads, &mask);
    if (offline) return -1;
    inputs->InputsState = mask;
    inputs->InputsOrState = mask;
    inputs->InputsAndState = mask;
    inputs->Outputsstate = 0;
    return 0;
}

int get_input(IOStates *inputs, int number)
{
    if (number < 0 || number > 15) return -1;
    return (inputs->InputsState >> number) & 1;
}
