/*
 * ValnedorInt.c - a STAND-IN for the converter's communication library ValnedorInt.dll.
 *
 * This is not the real library and it talks to no hardware. It simulates two devices so that
 * SolmeMex can run without them:
 *   device 0  a converter driving a high-speed compressor motor (speed ramps, losses, spin-down,
 *             over-speed fault, auto-tuning, runout recording, flash logging, a word memory),
 *   device 1  a sensor unit (mass flow, inlet/outlet pressure, analog input) whose values follow
 *             the converter's speed; the compressor map uses it as auxiliary device.
 * Every value comes from the simulated state and from what the program wrote. The simulation runs
 * on its own thread while a device is open; with none open it ends and the state stands still, so
 * nothing of the stand-in keeps the program alive after it closed its devices. Only the functions
 * SolmeMex calls are exported; signatures, structs and status codes follow
 * src/PriviDex/ValnedorInt.cs (StdCall is the plain C convention on x86-64 and arm64).
 * Built by src/SolmeMex.csproj with gcc into libValnedorInt.so beside SolmeMex.exe.
 */
#define _GNU_SOURCE
#include <math.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

/* ---- types shared with the program (layouts as in ValnedorInt.cs) ---------------------------- */
typedef union { int32_t i; uint32_t u; float f; } tu;
typedef struct { uint8_t MinMin, MinMaj, MajMin, MajMaj; } version_t;
typedef struct {
    uint32_t Id; char Name[36]; char Unit[11]; uint32_t Flags, UserAccess; uint16_t Type;
    tu Min, Max; uint32_t ArgumentId, ArgumentVal, IsParameter;
} CS_VarInfo;
typedef struct {
    uint32_t FwClassID, FirmwareNr; version_t FwVersion; uint32_t BootloaderNr; version_t BlVersion;
    uint16_t FwStatus; uint32_t SVNRevision, ParamsetLayoutNr, ExtBrdFwVersion, ExtBrdBlVersion;
    version_t MinPilotVersion;
} CS_FirmwareInfo;
typedef struct { char Sn[21]; uint32_t Article, Revision; } snr_t;
typedef struct { char Desc[64]; uint32_t FwClassID, AssemblyVariant; snr_t Id; } extbrd_t;
typedef struct {
    char SystemDescription[64]; uint32_t FirmwareClassID, AssemblyVariant;
    snr_t Converter, Motor, System; extbrd_t Ext[3]; uint32_t SecurityStateZ1, SecurityStateZ2;
} CS_SystemInfo;
typedef struct { uint32_t indepError, depError, depWarning, depInfo; } CS_Error;
typedef struct {
    uint32_t timestamp_s, runtime_s, timestamp_tick, event_code; tu value; uint8_t value_is_float;
} CS_EventHistoryEntry;
typedef struct {
    version_t FwVersion; uint32_t FirmwareNr, DatasetId, SectorOffset, LengthInBytes, TimeStamp_s,
    MaskSizeInBytes;
} CS_LoggingSetInfo;

_Static_assert(sizeof(CS_VarInfo) == 84 && sizeof(CS_FirmwareInfo) == 44 && sizeof(CS_SystemInfo) == 488 &&
               sizeof(CS_EventHistoryEntry) == 24 && sizeof(CS_LoggingSetInfo) == 28, "layout as in ValnedorInt.cs");

typedef void (*msg_cb)(void *arg, const char *msg);
typedef void (*log_cb)(void *arg, uint32_t n, const uint32_t *ids, const tu *vals);
typedef void (*read_cb)(void *arg, uint32_t status, uint32_t id, uint32_t value /* the union's bits */, uint16_t type);
typedef int32_t (*flash_cb)(void *arg, uint32_t setId, uint32_t opStatus, uint32_t progress,
    uint32_t varCount, const uint32_t *ids, uint32_t nTs, const double *ts, uint32_t nVals, const tu *vals);

enum { T_NONE, T_I16, T_U16, T_I32, T_U32, T_FLT, T_BOOL, T_ENUM, T_ARR = 128 };
enum { F_RO = 1, F_MON = 2, F_LOG = 4, F_BASIC = 16, F_STREAM = 64, F_VIS = 256, F_RST = 8192, F_SD = 16384 };
enum { A_HID, A_RO, A_RW };
enum {
    CC_OK = 0, E_NO_ANSWER = 0x201, E_EMPTY_FW = 0x404, E_FILEOPEN = 0x802, E_FILEFORMAT = 0x803,
    E_INVALIDSTATE = 0x805, E_FEATURE_NA = 0x822, E_WRONG_DATASET = 0x839, E_BUFFERSIZE = 0x1001,
    E_UNKNOWN_DEVICE = 0x1002, E_INVALID_HANDLE = 0x1003, E_OUTOFINDEX = 0x1004,
    E_TYPE_MISMATCH = 0x1007, E_READONLY = 0x1008, E_OUT_OF_RANGE = 0x1009,
    E_INVALIDARGUMENT = 0x100B, E_NULL_POINTER = 0x100E, E_INVALID_ADDRESS = 0x100F
};
enum { LOG_STOPPED, LOG_PREPARING, LOG_RUNNING, LOG_ERASING };
enum { OP_INPROGRESS = 1, OP_SUCCESS, OP_FAILED };

/* ---- variable tables --------------------------------------------------------------------------- */
typedef struct {
    uint16_t id; const char *name, *unit; uint16_t type; uint32_t flags; uint8_t acc, par;
    double min, max, def; uint16_t arg; uint32_t argval; const char *en;
} vdef;
#define MARK(id, n) { id, n, "-", T_NONE, 0, A_RW, 1, 0, 0, 0, 0, 0, NULL }
#define PAR(id, n, u, t, f, a, mn, mx, df, en) { id, n, u, t, f, a, 1, mn, mx, df, 0, 0, en }
#define VAR(id, n, u, t, f, a, mn, mx, df, en) { id, n, u, t, f, a, 0, mn, mx, df, 0, 0, en }
#define MON (F_RO | F_MON | F_LOG)

/* Units and names are decoded as Latin-1 by the program (\xB0 = degree sign). */
static const vdef conv_vars[] = {
    MARK(0x1000, "Motor"),
    PAR(0x4004, "Pole pairs", "-", T_I32, 0, A_RW, 1, 8, 1, NULL),
    PAR(0x4001, "Max. phase current", "mArms", T_I32, 0, A_RW, 0, 50000, 20000, NULL),
    PAR(0x4002, "Max. rotation speed", "rpm", T_I32, 0, A_RW, 1000, 150000, 100000, NULL),
    PAR(0x4009, "Negative rotation direction", "-", T_BOOL, 0, A_RW, 0, 1, 0, "0:No|1:Yes"),
    MARK(0x1001, "Electrical model"),
    PAR(0x400A, "PM flux linkage", "Vs", T_FLT, 0, A_RW, 0, 1, 0.005, NULL),
    PAR(0x400C, "Phase resistance", "Ohm", T_FLT, 0, A_RW, 0, 100, 0.05, NULL),
    PAR(0x400D, "Phase inductance", "H", T_FLT, 0, A_RW, 0, 0.1, 2e-5, NULL),
    MARK(0x1001, "Mechanical model"),
    PAR(0x400B, "Axial moment of inertia", "kg m^2", T_FLT, 0, A_RW, 0, 1, 2e-5, NULL),
    MARK(0x1000, "Start-up"),
    PAR(0x4003, "Synchronisation current", "mArms", T_I32, 0, A_RW, 0, 50000, 5000, NULL),
    PAR(0x4005, "Acceleration below sync. speed", "rpm/s", T_FLT, 0, A_RW, 1, 100000, 2000, NULL),
    PAR(0x4006, "Acceleration above sync. speed", "rpm/s", T_FLT, 0, A_RW, 1, 100000, 5000, NULL),
    PAR(0x4007, "Sync. speed high", "rpm", T_I32, 0, A_RW, 1000, 50000, 12000, NULL),
    PAR(0x4008, "Sync. speed low", "rpm", T_I32, 0, A_RW, 500, 50000, 8000, NULL),
    MARK(0x1000, "Converter"),
    PAR(0x4010, "Control interface", "-", T_ENUM, 0, A_RW, 0, 1, 0, "0:Service interface|1:External input"),
    { 0x4011, "External speed scale", "rpm/V", T_FLT, F_VIS, A_RW, 1, 0, 20000, 10000, 0x4010, 1, NULL },
    MARK(0x1001, "Power stage"),
    PAR(0x4012, "PWM frequency", "kHz", T_U32, F_RST, A_RW, 8, 64, 32, NULL),
    PAR(0x4013, "Temperature warning level", "\xB0" "C", T_FLT, 0, A_RW, 40, 100, 75, NULL),
    MARK(0x1002, "Calibration"),
    PAR(0x4015, "Current sensor offset", "mA", T_I16, 0, A_HID, -500, 500, 0, NULL),
    PAR(0x4016, "DC-link voltage gain", "-", T_FLT, 0, A_RO, 0.9, 1.1, 1.0, NULL),
    VAR(0x3003, "Start/Stop", "-", T_BOOL, 0, A_RW, 0, 1, 0, "0:Stop|1:Start"),
    VAR(0x3002, "Speed reference", "rpm", T_I32, F_LOG, A_RW, 0, 120000, 10000, NULL),
    VAR(0x3010, "Runout logging duration", "s", T_U32, 0, A_RW, 0, 3600, 0, NULL),
    VAR(1020, "Start-up state", "-", T_ENUM, 0, A_RW, 0, 103, 0, "0:Default|1:Speed control|100:Auto-tuning"),
    VAR(1021, "Extended function result", "-", T_U16, 0, A_RW, 0, 65535, 0, NULL),
    VAR(1026, "Extended function progress", "%", T_U16, F_RO, A_RO, 0, 100, 0, NULL),
    VAR(0x3006, "Power limit", "W", T_FLT, F_BASIC, A_RW, 0, 2000, 1000, NULL),
    VAR(0x3007, "Cooling fan", "-", T_ENUM, F_BASIC, A_RW, 0, 2, 0, "0:Auto|1:Off|2:On"),
    VAR(0x2041, "Actual speed", "rpm", T_I32, MON | F_SD, A_RO, 0, 150000, 0, NULL),
    VAR(0x204B, "Output power", "W", T_FLT, MON | F_SD, A_RO, -5000, 5000, 0, NULL),
    VAR(0x2010, "DC-link voltage", "V", T_FLT, MON, A_RO, 0, 100, 0, NULL),
    VAR(0x2011, "Phase current", "A", T_FLT, MON | F_STREAM | F_SD, A_RO, -1, 100, 0, NULL),
    VAR(0x2012, "Converter temperature", "\xB0" "C", T_FLT, MON | F_SD, A_RO, -40, 150, 25, NULL),
    VAR(0x2013, "Operating state", "-", T_ENUM, F_RO | F_MON, A_RO, 1, 7, 1,
        "1:Stopped|2:Starting|3:Changing speed|4:Running|5:Stopping|6:Auto-tuning|7:Fault"),
    VAR(0x2002, "Runout sample time", "ms", T_U32, F_RO, A_RO, 10, 1000, 10, NULL),
    VAR(0x2000, "Runout speed array", "rpm", T_FLT | T_ARR, F_RO, A_RO, 0, 0, 0, NULL),
};
static const vdef sens_vars[] = {
    MARK(0x1000, "Sensor settings"),
    PAR(0x4101, "Ambient pressure", "mbar", T_FLT, 0, A_RW, 800, 1100, 1013, NULL),
    PAR(0x4102, "Mass flow output scale", "mV/(g/s)", T_FLT, 0, A_RW, 1, 100, 50, NULL),
    VAR(0x2101, "Mass flow", "g/s", T_FLT, MON, A_RO, 0, 500, 0, NULL),
    VAR(0x2102, "Inlet pressure", "mbar", T_FLT, MON, A_RO, 0, 2000, 0, NULL),
    VAR(0x2103, "Outlet pressure", "mbar", T_FLT, MON, A_RO, 0, 5000, 0, NULL),
    VAR(0x2104, "Analog input 1", "mV", T_FLT, MON, A_RO, 0, 10000, 0, NULL),
};

/* ---- motor model constants (the motor's own values, found by auto-tuning) --------------------- */
#define RPM 9.549296585513720      /* rpm per rad/s */
#define SQ2 1.4142135623730951
#define J_TRUE 1.8e-5              /* kg m^2 */
#define PSI_TRUE 4.12e-3           /* Vs */
#define R_TRUE 0.42                /* Ohm */
#define L_TRUE 16.5e-6             /* H */
#define KT (1.5 * PSI_TRUE)        /* Nm per A peak, one pole pair */
#define K0 4e-4                    /* Nm, bearing drag when airborne */
#define K1 4.8e-7                  /* Nm s/rad, viscous */
#define K2 2.5e-10                 /* Nm s^2/rad^2, windage */
#define T_RUB 4e-3                 /* Nm, bearing friction below lift-off */
#define LIFTOFF 8000.0             /* rpm */
#define STEP 0.001                 /* s, model step */

/* ---- devices ------------------------------------------------------------------------------------ */
#define NDEV 2
#define MAXV 48
#define NQ 16
#define NHIST 32
#define NBIN 12
#define MEMW 0x10000
#define NMEM 4
#define NDUMMY 32
#define RO_MAX 10000
#define FL_SETS 6
#define FL_MAX 1500
#define FL_VARS 4
#define FL_BATCH 4                  /* timestamps per flash read callback */
#define NSETS 2

typedef struct { uint32_t id, t0; int n; double ts[FL_MAX]; tu v[FL_MAX][FL_VARS]; } fset;
typedef struct { CS_EventHistoryEntry e; int32_t err; char txt[80]; } hent;

typedef struct {
    pthread_mutex_t mx; pthread_cond_t cv;
    int idx, conv, open, nvars, gen; const vdef *defs; const char *name;
    CS_FirmwareInfo fw; CS_SystemInfo sys;
    tu val[MAXV]; uint8_t acc[MAXV];
    /* callbacks */
    log_cb logcb; void *logarg; int in_log; double next_log;
    msg_cb msgcb, errcb; void *msgarg, *errarg;
    struct { int err; char t[120]; } q[NQ]; int qh, qt;
    uint32_t dummy_addr[NDUMMY]; uint16_t dummy_type[NDUMMY]; int ndummy;
    /* model */
    double acc_t, n, ipk, p, temp, at_t, mf, pin, pout; int mode, sync, fanon, ovr, warn; uint32_t pwm_eff;
    uint64_t err;
    /* runtime, history, parameter sets */
    uint64_t tot_up, up, run_t, bins[NBIN]; uint32_t pcycles, errcnt[64];   /* times in ms */
    hent h[NHIST]; int nh;
    char desc[NSETS][2][60]; uint32_t psflags[NSETS];
    /* runout */
    float ro[RO_MAX]; int ro_n, ro_on; uint32_t ro_t, ro_dt, ro_end;     /* ms */
    /* flash logging */
    fset fl[FL_SETS]; int fl_first, fl_n, fl_state, fl_open; uint32_t fl_lastid, fl_ids[FL_VARS];
    int fl_nv; uint64_t fl_next; uint32_t fl_erase;
    uint16_t mem[NMEM][MEMW];
} dev;

static dev devs[NDEV];
static pthread_once_t once = PTHREAD_ONCE_INIT;
static pthread_mutex_t sim_mx = PTHREAD_MUTEX_INITIALIZER;
static int sim_open, sim_running;     /* open devices; whether the simulation thread runs */
static __thread int on_sim;           /* set on the simulation thread */
static double g_conv_speed;   /* the converter's speed, seen by the sensor unit */

static const char *MAGIC = "ValnedorInt stand-in parameter set v1";
static const char *err_txt[2] = { "Over-speed: speed above the maximum rotation speed",
                                  "Start-up failed: motor did not synchronise" };
static const char *conv_state_txt[8] = { NULL, "Stopped", "Starting (synchronous mode)", "Changing speed",
                                         "Running", "Stopping", "Auto-tuning", "Fault" };

static double now_s(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec * 1e-9;
}

static void put(char *dst, uint32_t size, const char *s)
{
    if (dst && size > 0)
        snprintf(dst, size, "%s", s ? s : "");
}

static double u2d(uint16_t t, tu v)
{
    switch (t & 0x7f) {
    case T_FLT: return v.f;
    case T_I16: case T_I32: return v.i;
    default: return v.u;
    }
}

static tu d2u(uint16_t t, double x)
{
    tu v;
    switch (t & 0x7f) {
    case T_FLT: v.f = (float)x; break;
    case T_I16: case T_I32: v.i = (int32_t)lround(x); break;
    default: v.u = x <= 0 ? 0 : (uint32_t)llround(x); break;
    }
    return v;
}

static int vix(dev *d, uint32_t id)
{
    for (int k = 0; k < d->nvars; k++)
        if (d->defs[k].id == id)
            return k;
    return -1;
}

static double vg(dev *d, uint32_t id)
{
    int k = vix(d, id);
    return k < 0 ? 0 : u2d(d->defs[k].type, d->val[k]);
}

static void vs(dev *d, uint32_t id, double x)
{
    int k = vix(d, id);
    if (k >= 0)
        d->val[k] = d2u(d->defs[k].type, x);
}

/* enum entries "value:text|value:text"; returns the count, fills entry idx if found */
static uint32_t enum_get(const char *en, uint32_t idx, uint32_t *val, char *buf, uint32_t size)
{
    uint32_t i = 0;
    while (en && *en) {
        const char *e = strchr(en, '|'), *c;
        size_t len = e ? (size_t)(e - en) : strlen(en);
        if (i == idx) {
            *val = (uint32_t)strtoul(en, NULL, 10);
            c = strchr(en, ':') + 1;
            if (buf && size > 0)
                snprintf(buf, size, "%.*s", (int)(en + len - c), c);
        }
        i++;
        en += len + (e ? 1 : 0);
    }
    return i;
}

static int enum_has(const char *en, uint32_t v)
{
    uint32_t n = enum_get(en, UINT32_MAX, NULL, NULL, 0), x = 0;
    for (uint32_t i = 0; i < n; i++) {
        enum_get(en, i, &x, NULL, 0);
        if (x == v)
            return 1;
    }
    return 0;
}

static void msg(dev *d, int err, const char *fmt, ...)
{
    va_list ap;
    if (!d->open || (d->qt + 1) % NQ == d->qh)
        return;
    va_start(ap, fmt);
    vsnprintf(d->q[d->qt].t, sizeof d->q[0].t, fmt, ap);
    va_end(ap);
    d->q[d->qt].err = err;
    d->qt = (d->qt + 1) % NQ;
}

static void hist(dev *d, uint32_t code, int err, double value, int isf, const char *txt)
{
    memmove(d->h + 1, d->h, sizeof d->h[0] * (NHIST - 1));
    if (d->nh < NHIST)
        d->nh++;
    memset(&d->h[0], 0, sizeof d->h[0]);
    d->h[0].e.timestamp_s = (uint32_t)(d->tot_up / 1000);
    d->h[0].e.runtime_s = (uint32_t)(d->run_t / 1000);
    d->h[0].e.timestamp_tick = (uint32_t)d->up;
    d->h[0].e.event_code = code;
    d->h[0].e.value = d2u(isf ? T_FLT : T_U32, value);
    d->h[0].e.value_is_float = (uint8_t)isf;
    d->h[0].err = err;
    put(d->h[0].txt, sizeof d->h[0].txt, txt);
}

/* ---- motor model -------------------------------------------------------------------------------- */
typedef struct {
    double ref, dir, maxrot, imax, isync, accb, acca, synchi, synclo, plim, warn, gain, off;
} prm;

static void rdprm(dev *d, prm *p)
{
    p->ref = vg(d, 0x3002); p->dir = vg(d, 0x4009) != 0 ? -1 : 1; p->maxrot = vg(d, 0x4002);
    p->imax = vg(d, 0x4001) / 1000; p->isync = vg(d, 0x4003) / 1000;
    p->accb = vg(d, 0x4005); p->acca = vg(d, 0x4006);
    p->synchi = vg(d, 0x4007); p->synclo = vg(d, 0x4008); p->plim = vg(d, 0x3006);
    p->warn = vg(d, 0x4013); p->gain = vg(d, 0x4016); p->off = vg(d, 0x4015);
}

/* loss torque at |w| rad/s: airborne bearing drag, viscous and windage losses, plus the bearing
   friction that rises sharply below the lift-off speed */
static double tloss(double w)
{
    return K0 + K1 * w + K2 * w * w + T_RUB / (1 + exp((w * RPM - LIFTOFF) / 300));
}

/* the synchronisation current must accelerate the rotor at the below-sync ratio */
static int can_start(const prm *p)
{
    if (p->isync <= 0 || p->isync > p->imax)
        return 0;
    return KT * p->isync * SQ2 > J_TRUE * p->accb / RPM + tloss(0);
}

static void runout_start(dev *d)
{
    double dur = vg(d, 0x3010), ms = ceil(dur * 1000 / RO_MAX);
    if (dur <= 0 || d->n == 0)
        return;
    d->ro_dt = ms < 10 ? 10 : (uint32_t)ms;
    d->ro_end = (uint32_t)dur * 1000; d->ro_t = 0; d->ro_n = 0; d->ro_on = 1;
    vs(d, 0x2002, d->ro_dt);
    vs(d, 0x3010, 0);       /* one recording per request */
    msg(d, 0, "Runout recording started at %.0f rpm (%g s, every %.0f ms)", fabs(d->n), dur, (double)d->ro_dt);
}

/* power stage off: the rotor coasts down; a requested runout is recorded */
static void motor_off(dev *d)
{
    d->mode = 0;
    vs(d, 0x3003, 0);
    runout_start(d);
}

static void fault(dev *d, int bit, double value, int isf)
{
    if (d->err & (1ull << bit))
        return;
    d->err |= 1ull << bit;
    d->errcnt[bit]++;
    hist(d, 0x1000 | bit, 1, value, isf, err_txt[bit]);
    msg(d, 1, "Fault: %s", err_txt[bit]);
    motor_off(d);
}

static void end_autotune(dev *d, int code)
{
    vs(d, 1021, code);
    vs(d, 1026, 100);
    if (code == 0) {
        vs(d, 0x400A, PSI_TRUE);
        vs(d, 0x400B, J_TRUE);
    }
    d->mode = 0;
    vs(d, 0x3003, 0);
    vs(d, 1020, 0);
    msg(d, 0, "Auto-tuning finished with code %d", code);
}

static void start_cmd(dev *d)
{
    prm p;
    rdprm(d, &p);
    if (d->err) {
        vs(d, 0x3003, 0);
        msg(d, 1, "Start refused: acknowledge the pending fault first");
    } else if (vg(d, 1020) == 100) {
        d->mode = 3; d->at_t = 0; d->sync = 1; d->ro_on = 0;
        vs(d, 1026, 0);
        msg(d, 0, "Auto-tuning started");
    } else if (fabs(d->n) < p.synchi && !can_start(&p)) {
        fault(d, 1, p.isync * 1000, 0);
    } else {
        if (d->mode == 0)
            d->sync = fabs(d->n) < p.synchi;
        d->mode = 1; d->ro_on = 0;
        msg(d, 0, "Motor started, speed reference %.0f rpm", p.ref);
    }
}

static void stop_cmd(dev *d)
{
    if (d->mode == 3) {
        end_autotune(d, 6);
    } else if (vg(d, 0x3010) > 0) {
        msg(d, 0, "Motor stopped, coasting from %.0f rpm", fabs(d->n));
        motor_off(d);
    } else {
        d->mode = 2;
        msg(d, 0, "Motor stopping from %.0f rpm", fabs(d->n));
    }
}

static void fl_sample(dev *d)
{
    fset *s = &d->fl[(d->fl_first + d->fl_n + FL_SETS - 1) % FL_SETS];
    if (!d->fl_open || !d->fl_n || s->n >= FL_MAX) {       /* a new set at each start and when one is full */
        if (d->fl_n == FL_SETS) {
            d->fl_first = (d->fl_first + 1) % FL_SETS;
            d->fl_n--;
        }
        s = &d->fl[(d->fl_first + d->fl_n) % FL_SETS];
        d->fl_n++;
        s->id = ++d->fl_lastid; s->t0 = (uint32_t)(d->tot_up / 1000); s->n = 0;
        d->fl_open = 1;
    }
    s->ts[s->n] = (double)d->tot_up;
    for (int i = 0; i < d->fl_nv; i++)
        s->v[s->n][i] = d->val[vix(d, d->fl_ids[i])];
    s->n++;
}

static void conv_step(dev *d, const prm *p)
{
    const double h = STEP;
    double n = d->n, aw = fabs(n / RPM), sg = n > 0 ? 1 : n < 0 ? -1 : 0, tl = tloss(aw), T = 0, ipk = 0, nn;
    double target = 0, heat;
    int drv = d->mode == 1 || d->mode == 2 || (d->mode == 3 && d->at_t < 3), fan;
    if (drv) {
        double r, a, tmax, tp;
        target = d->mode == 1 ? p->dir * p->ref : d->mode == 2 || d->at_t < 1 ? 0 : p->dir * 1e9;
        if (fabs(n) > p->synchi)
            d->sync = 0;
        else if (fabs(n) < p->synclo)
            d->sync = 1;
        r = d->sync ? p->accb : p->acca;
        a = (target - n) / h;
        a = a > r ? r : a < -r ? -r : a;
        T = J_TRUE * a / RPM + sg * tl;
        tmax = KT * p->imax * SQ2;
        tp = p->plim / (aw > 1 ? aw : 1);
        if (tp < tmax)
            tmax = tp;
        T = T > tmax ? tmax : T < -tmax ? -tmax : T;
        ipk = fabs(T) / KT;
        if (d->sync && ipk < p->isync * SQ2)
            ipk = p->isync * SQ2;
    }
    nn = n + (T - sg * tl) / J_TRUE * RPM * h;
    if ((!drv && n * nn <= 0) || (drv && fabs(nn - target) < 1e-6))
        nn = drv ? target : 0;
    d->n = nn; d->ipk = ipk;
    d->p = T * nn / RPM + 1.5 * ipk * ipk * R_TRUE + (drv ? 0.15 * d->pwm_eff : 0);

    d->tot_up++; d->up++;
    if (drv) {
        int b = (int)(fabs(nn) / 10000);
        d->run_t++;
        d->bins[b < NBIN ? b : NBIN - 1]++;
    }
    if (d->mode == 2 && nn == 0)
        d->mode = 0;
    if (drv && fabs(nn) > p->maxrot) {           /* over-speed while driving */
        if (d->mode == 3)
            end_autotune(d, 2);
        else
            fault(d, 0, fabs(nn), 1);
    }
    if (d->mode == 3) {
        double t0 = d->at_t;
        d->at_t += h;
        if (t0 < 1 && d->at_t >= 1) {           /* standstill measurement done */
            vs(d, 0x400C, R_TRUE);
            vs(d, 0x400D, L_TRUE);
            if (!can_start(p))
                end_autotune(d, 1);
        }
        if (d->mode == 3 && d->at_t >= 4)
            end_autotune(d, 0);
        else if (d->mode == 3)
            vs(d, 1026, floor(d->at_t * 25));
    }
    /* converter temperature: heat from the losses; the fan (auto: on above 45 C, off below 40 C)
       lowers the thermal resistance */
    d->fanon = d->temp > 45 ? 1 : d->temp < 40 ? 0 : d->fanon;
    fan = (int)vg(d, 0x3007);
    heat = 0.08 * fabs(d->p) + (drv ? 0.15 * d->pwm_eff : 0);
    d->temp += (25 + (fan == 2 || (fan == 0 && d->fanon) ? 0.5 : 1.2) * heat - d->temp) / 30 * h;
    if (!d->warn && d->temp > p->warn) {
        d->warn = 1;
        hist(d, 0x2000, 0, d->temp, 1, "Converter temperature high");
        msg(d, 1, "Warning: converter temperature %.1f C", d->temp);
    } else if (d->warn && d->temp < p->warn - 2) {
        d->warn = 0;
    }

    if (d->ro_on) {
        if (d->ro_t == (uint32_t)d->ro_n * d->ro_dt) {
            d->ro[d->ro_n++] = (float)fabs(nn);
            if (d->ro_n >= RO_MAX || d->ro_t >= d->ro_end || nn == 0) {
                d->ro_on = 0;
                msg(d, 0, "Runout recording finished: %d samples", d->ro_n);
            }
        }
        d->ro_t++;
    }
    if (d->fl_state == LOG_RUNNING && d->tot_up >= d->fl_next) {
        d->fl_next += 200;
        fl_sample(d);
    } else if (d->fl_state == LOG_ERASING && ++d->fl_erase >= 3000) {
        d->fl_state = LOG_STOPPED;
        msg(d, 0, "Logging flash erased");
    }
}

static void mem_float(uint16_t *m, float f)
{
    uint32_t u;
    memcpy(&u, &f, 4);
    m[0] = (uint16_t)u; m[1] = (uint16_t)(u >> 16);
}

static uint32_t conv_state(dev *d)
{
    double ref = vg(d, 0x3002) * (vg(d, 0x4009) != 0 ? -1 : 1);
    switch (d->mode) {
    case 0: return d->err ? 7 : 1;
    case 2: return 5;
    case 3: return 6;
    default: return fabs(d->n - ref) < 1 ? 4 : d->sync ? 2 : 3;
    }
}

/* advance one device to the present time (called by the simulation thread, lock held) */
static void dev_tick(dev *d, double dt)
{
    prm p;
    d->acc_t += dt > 0.5 ? 0.5 : dt;
    if (d->conv) {
        rdprm(d, &p);
        for (; d->acc_t >= STEP; d->acc_t -= STEP)
            conv_step(d, &p);
        g_conv_speed = d->n;
        vs(d, 0x2041, fabs(d->n));
        vs(d, 0x204B, d->p);
        vs(d, 0x2010, (60 - 0.004 * d->p) * p.gain);
        vs(d, 0x2011, d->ipk / SQ2 + p.off / 1000);
        vs(d, 0x2012, d->temp);
        vs(d, 0x2013, conv_state(d));
        mem_float(&d->mem[0][0x102], (float)d->n);
        mem_float(&d->mem[0][0x104], (float)d->p);
        d->mem[0][0x101] = (uint16_t)conv_state(d);
    } else {
        /* sensor unit: a compressor operating line following the converter's speed */
        double x = fabs(g_conv_speed) / 100000, amb = vg(d, 0x4101), pin = amb - 40 * x * x;
        for (; d->acc_t >= STEP; d->acc_t -= STEP) {     /* sensors with 0.3 s time constant */
            d->tot_up++; d->up++;
            d->mf += (150 * x - d->mf) * STEP / 0.3;
            d->pin += (pin - d->pin) * STEP / 0.3;
            d->pout += (pin * (1 + 1.6 * x * x) - d->pout) * STEP / 0.3;
        }
        vs(d, 0x2101, d->mf);
        vs(d, 0x2102, d->pin);
        vs(d, 0x2103, d->pout);
        vs(d, 0x2104, d->mf * vg(d, 0x4102));
        mem_float(&d->mem[0][0x102], (float)d->mf);
    }
    d->mem[0][0x100]++;
}

static void *sim_thread(void *arg)
{
    double last = now_s();
    (void)arg;
    on_sim = 1;
    for (;;) {
        struct timespec ts = { 0, 10000000 };
        double t;
        pthread_mutex_lock(&sim_mx);
        if (!sim_open) {
            sim_running = 0;
            pthread_mutex_unlock(&sim_mx);
            return NULL;
        }
        pthread_mutex_unlock(&sim_mx);
        nanosleep(&ts, NULL);
        t = now_s();
        for (int i = 0; i < NDEV; i++) {
            dev *d = &devs[i];
            log_cb lcb = NULL; void *larg = NULL;
            uint32_t ids[MAXV + NDUMMY]; tu vals[MAXV + NDUMMY]; uint32_t n = 0;
            pthread_mutex_lock(&d->mx);
            dev_tick(d, t - last);
            if (d->open && d->logcb && t >= d->next_log) {
                d->next_log = t + 0.1;
                for (int k = 0; k < d->nvars; k++)
                    if (!d->defs[k].par && (d->defs[k].flags & (F_LOG | F_STREAM))) {
                        ids[n] = d->defs[k].id;
                        vals[n++] = d->val[k];
                    }
                for (int k = 0; k < d->ndummy; k++) {
                    uint16_t *m = &d->mem[0][d->dummy_addr[k]], ty = d->dummy_type[k];
                    ids[n] = 0x7000 + k;
                    vals[n].u = ty == T_I16 ? (uint32_t)(int32_t)(int16_t)m[0] : ty == T_U16 ? m[0] : m[0] | (uint32_t)m[1] << 16;
                    n++;
                }
                lcb = d->logcb; larg = d->logarg; d->in_log = 1;
            }
            pthread_mutex_unlock(&d->mx);
            if (lcb) {
                lcb(larg, n, ids, vals);
                pthread_mutex_lock(&d->mx);
                d->in_log = 0;
                pthread_cond_broadcast(&d->cv);
                pthread_mutex_unlock(&d->mx);
            }
            for (;;) {
                msg_cb cb; void *a; char text[120];
                pthread_mutex_lock(&d->mx);
                if (d->qh == d->qt) {
                    pthread_mutex_unlock(&d->mx);
                    break;
                }
                cb = d->q[d->qh].err ? d->errcb : d->msgcb;
                a = d->q[d->qh].err ? d->errarg : d->msgarg;
                memcpy(text, d->q[d->qh].t, sizeof text);
                d->qh = (d->qh + 1) % NQ;
                pthread_mutex_unlock(&d->mx);
                if (cb)
                    cb(a, text);
            }
        }
        last = t;
    }
}

static void reset_ram(dev *d)
{
    for (int k = 0; k < d->nvars; k++)
        if (!d->defs[k].par)
            d->val[k] = d2u(d->defs[k].type, d->defs[k].def);
}

static void reset_params(dev *d)
{
    for (int k = 0; k < d->nvars; k++)
        if (d->defs[k].par) {
            d->val[k] = d2u(d->defs[k].type, d->defs[k].def);
            d->acc[k] = d->defs[k].acc;
        }
    for (int s = 0; s < NSETS; s++) {
        snprintf(d->desc[s][0], 60, s == 0 ? "Standard parameters" : "Backup parameters");
        snprintf(d->desc[s][1], 60, "Factory defaults");
        d->psflags[s] = s == 0 ? 0 : 1;
    }
}

static void dev_init(dev *d, int idx)
{
    static const version_t pilot = { 0, 0, 1, 1 };
    pthread_mutex_init(&d->mx, NULL);
    pthread_cond_init(&d->cv, NULL);
    d->idx = idx; d->conv = idx == 0;
    d->defs = d->conv ? conv_vars : sens_vars;
    d->nvars = d->conv ? (int)(sizeof conv_vars / sizeof conv_vars[0]) : (int)(sizeof sens_vars / sizeof sens_vars[0]);
    for (int k = 0; k < d->nvars; k++)
        d->acc[k] = d->defs[k].acc;
    reset_params(d);
    reset_ram(d);
    for (int k = 0; k < d->nvars && d->fl_nv < FL_VARS; k++)
        if (d->defs[k].flags & F_SD)
            d->fl_ids[d->fl_nv++] = d->defs[k].id;
    d->temp = 25; d->pcycles = 1; d->pwm_eff = (uint32_t)vg(d, 0x4012);
    d->fw.MinPilotVersion = pilot;
    d->fw.BlVersion = (version_t){ 0, 1, 0, 3 };
    d->fw.FwStatus = 2;
    if (d->conv) {
        d->name = "Simulated converter 24050117";
        d->fw.FwClassID = 1042; d->fw.FirmwareNr = 17; d->fw.FwVersion = (version_t){ 3, 0, 2, 5 };
        d->fw.BootloaderNr = 3; d->fw.SVNRevision = 4711; d->fw.ParamsetLayoutNr = 12;
        d->fw.ExtBrdFwVersion = 0x1203; d->fw.ExtBrdBlVersion = 0x0105;
        put(d->sys.SystemDescription, 64, "Simulated compressor drive system");
        d->sys.FirmwareClassID = 1042; d->sys.AssemblyVariant = 3;
        d->sys.Converter = (snr_t){ "24050117", 104711, 3 };
        d->sys.Motor = (snr_t){ "M24-0815", 203300, 2 };
        d->sys.System = (snr_t){ "S24-000117", 300100, 1 };
        d->sys.Ext[0] = (extbrd_t){ "Sensor interface board", 2042, 1, { "E24-1201", 401200, 1 } };
        d->sys.SecurityStateZ1 = 1; d->sys.SecurityStateZ2 = 2;
    } else {
        d->name = "Simulated sensor unit 24050342";
        d->fw.FwClassID = 3042; d->fw.FirmwareNr = 5; d->fw.FwVersion = (version_t){ 0, 1, 0, 5 };
        d->fw.BootloaderNr = 3; d->fw.SVNRevision = 3120; d->fw.ParamsetLayoutNr = 3;
        put(d->sys.SystemDescription, 64, "Simulated sensor unit");
        d->sys.FirmwareClassID = 3042; d->sys.AssemblyVariant = 1;
        d->sys.Converter = (snr_t){ "24050342", 109900, 1 };
    }
    hist(d, 1, 0, d->pcycles, 0, "Power on");
}

static void init(void)
{
    for (int i = 0; i < NDEV; i++)
        dev_init(&devs[i], i);
}

/* counts open devices; the first open starts the simulation thread, which ends when none is open */
static void sim_count(int delta)
{
    pthread_mutex_lock(&sim_mx);
    sim_open += delta;
    if (sim_open && !sim_running) {
        pthread_t t;
        pthread_attr_t at;
        pthread_attr_init(&at);
        pthread_attr_setdetachstate(&at, PTHREAD_CREATE_DETACHED);
        sim_running = pthread_create(&t, &at, sim_thread, NULL) == 0;
        pthread_attr_destroy(&at);
    }
    pthread_mutex_unlock(&sim_mx);
}

/* the handle is the device; calls on a closed device fail */
static dev *lockdev(void *h)
{
    pthread_once(&once, init);
    for (int i = 0; i < NDEV; i++)
        if (h == &devs[i]) {
            pthread_mutex_lock(&devs[i].mx);
            if (devs[i].open)
                return &devs[i];
            pthread_mutex_unlock(&devs[i].mx);
        }
    return NULL;
}
#define LOCK(h) dev *d = lockdev(h); if (!d) return E_INVALID_HANDLE
#define RET(x) do { uint32_t r_ = (x); pthread_mutex_unlock(&d->mx); return r_; } while (0)

static void restart(dev *d, int fw)
{
    if (d->mode == 3)
        end_autotune(d, 6);
    d->mode = 0; d->err = 0; d->ro_on = 0; d->ro_n = 0;
    if (d->fl_state != LOG_STOPPED)
        d->fl_state = LOG_STOPPED;
    reset_ram(d);
    d->pwm_eff = (uint32_t)vg(d, 0x4012);
    d->up = 0; d->pcycles++;
    hist(d, fw ? 2 : 1, 0, d->pcycles, 0, fw ? "Firmware updated" : "Restart");
    msg(d, 0, fw ? "Firmware updated, converter restarted" : "Converter restarted");
}

static int path8(const uint16_t *s, char *o, size_t n)
{
    size_t j = 0;
    if (!s)
        return 0;
    for (; *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[1] - 0xDC00);
            s++;
        }
        if (j + 5 >= n)
            return 0;
        if (c < 0x80) {
            o[j++] = (char)c;
        } else if (c < 0x800) {
            o[j++] = (char)(0xC0 | c >> 6); o[j++] = (char)(0x80 | (c & 63));
        } else if (c < 0x10000) {
            o[j++] = (char)(0xE0 | c >> 12); o[j++] = (char)(0x80 | (c >> 6 & 63)); o[j++] = (char)(0x80 | (c & 63));
        } else {
            o[j++] = (char)(0xF0 | c >> 18); o[j++] = (char)(0x80 | (c >> 12 & 63));
            o[j++] = (char)(0x80 | (c >> 6 & 63)); o[j++] = (char)(0x80 | (c & 63));
        }
    }
    o[j] = 0;
    return 1;
}

/* ==== exported functions ======================================================================= */

uint32_t CS_GetNumDevices(uint32_t *n)
{
    pthread_once(&once, init);
    *n = NDEV;
    return CC_OK;
}

uint32_t CS_GetDeviceInfo(uint32_t i, char *buf, uint32_t size, uint32_t *isCel, uint32_t *isConn)
{
    pthread_once(&once, init);
    if (i >= NDEV)
        return E_UNKNOWN_DEVICE;
    put(buf, size, devs[i].name);
    *isCel = 1;
    *isConn = (uint32_t)devs[i].open;
    return CC_OK;
}

uint32_t CS_Open(uint32_t i, void **h)
{
    dev *d;
    pthread_once(&once, init);
    if (i >= NDEV)
        return E_UNKNOWN_DEVICE;
    d = &devs[i];
    pthread_mutex_lock(&d->mx);
    if (d->open)
        RET(E_NO_ANSWER);    /* in use by another connection */
    d->open = 1; d->qh = d->qt = 0; d->ndummy = 0;
    sim_count(1);
    *h = d;
    RET(CC_OK);
}

uint32_t CS_Close(void *h)
{
    LOCK(h);
    d->logcb = NULL; d->msgcb = d->errcb = NULL;
    while (d->in_log && !on_sim)
        pthread_cond_wait(&d->cv, &d->mx);
    d->open = 0; d->gen++; d->ndummy = 0; d->qh = d->qt = 0;
    sim_count(-1);
    RET(CC_OK);
}

uint32_t CS_SetAsyncLoggingCallback(void *h, log_cb cb, void *arg)
{
    LOCK(h);
    d->logcb = cb; d->logarg = arg; d->next_log = 0;
    while (!cb && d->in_log && !on_sim)
        pthread_cond_wait(&d->cv, &d->mx);
    RET(CC_OK);
}

uint32_t CS_SetAsyncLoggingMessageCallback(void *h, msg_cb cb, void *arg)
{
    LOCK(h);
    d->msgcb = cb; d->msgarg = arg;
    RET(CC_OK);
}

uint32_t CS_SetAsyncErrorCallback(void *h, msg_cb cb, void *arg)
{
    LOCK(h);
    d->errcb = cb; d->errarg = arg;
    RET(CC_OK);
}

uint32_t CS_AddLoggingVariabe(void *h, uint32_t addr, uint16_t type, uint32_t *id)
{
    int words = type == T_I16 || type == T_U16 ? 1 : type == T_I32 || type == T_U32 || type == T_FLT ? 2 : 0;
    LOCK(h);
    if (!words)
        RET(E_TYPE_MISMATCH);
    if (addr + words > MEMW)
        RET(E_INVALID_ADDRESS);
    if (d->ndummy >= NDUMMY)
        RET(E_BUFFERSIZE);
    d->dummy_addr[d->ndummy] = addr;
    d->dummy_type[d->ndummy] = type;
    *id = 0x7000 + d->ndummy++;
    RET(CC_OK);
}

uint32_t CS_GetSystemInfo(void *h, CS_SystemInfo *si)
{
    LOCK(h);
    *si = d->sys;
    RET(CC_OK);
}

uint32_t CS_GetFirmwareInfo(void *h, CS_FirmwareInfo *fi)
{
    LOCK(h);
    *fi = d->fw;
    RET(CC_OK);
}

uint32_t CS_GetStatus(void *h, uint32_t *state, uint16_t *dsp, CS_Error *e, uint16_t *cond)
{
    LOCK(h);
    *state = d->conv ? conv_state(d) : 1;
    *dsp = 0;
    e->depError = (uint32_t)d->err;
    e->indepError = (uint32_t)(d->err >> 32);
    e->depWarning = (uint32_t)d->warn;
    e->depInfo = vg(d, 0x4012) != d->pwm_eff;     /* a changed parameter waits for a restart */
    *cond = (uint16_t)((d->mode == 0 && d->n == 0 ? 1 : 0) | (d->mode == 0 ? 2 : 0) |
                       (vg(d, 0x4010) == 0 || d->ovr ? 4 : 0));
    RET(CC_OK);
}

uint32_t CS_ControlOverwrite(void *h, int32_t ovr)
{
    LOCK(h);
    d->ovr = ovr != 0;
    msg(d, 0, ovr ? "Control overwrite on: service interface has control" : "Control overwrite off");
    RET(CC_OK);
}

uint32_t CS_AcknowledgeError(void *h)
{
    LOCK(h);
    if (d->err) {
        hist(d, 4, 0, (double)(uint32_t)d->err, 0, "Fault acknowledged");
        msg(d, 0, "Fault acknowledged");
        d->err = 0;
    }
    RET(CC_OK);
}

uint32_t CS_GetStatusDescription(void *h, uint32_t state, char *buf, uint32_t size)
{
    LOCK(h);
    if (!d->conv && state == 1)
        put(buf, size, "Measuring");
    else if (d->conv && state >= 1 && state <= 7)
        put(buf, size, conv_state_txt[state]);
    else
        RET(E_OUTOFINDEX);
    RET(CC_OK);
}

uint32_t CS_GetErrorDescription(void *h, CS_Error *e, char *buf, uint32_t size)
{
    const char *t = NULL;
    LOCK(h);
    if (!e->depError && !e->indepError && !e->depWarning && !e->depInfo)
        t = "No error";
    else if (e->depError & 1)
        t = err_txt[0];
    else if (e->depError & 2)
        t = err_txt[1];
    else if (!e->depError && !e->indepError && (e->depWarning & 1))
        t = "Warning: converter temperature high";
    else if (!e->depError && !e->indepError && !e->depWarning && (e->depInfo & 1))
        t = "Restart required for changed parameters";
    if (!t)
        RET(E_OUTOFINDEX);
    put(buf, size, t);
    RET(CC_OK);
}

uint32_t CS_GetErrorCount(void *h, uint32_t bit, uint32_t *count)
{
    LOCK(h);
    if (bit >= 64)
        RET(E_OUTOFINDEX);
    *count = d->errcnt[bit];
    RET(CC_OK);
}

uint32_t CS_GetEventHistoryInfo(void *h, uint32_t *n)
{
    LOCK(h);
    *n = (uint32_t)d->nh;
    RET(CC_OK);
}

uint32_t CS_GetEventHistoryEntry(void *h, uint32_t i, CS_EventHistoryEntry *e, int32_t *isErr, char *buf, uint32_t size)
{
    LOCK(h);
    if (i >= (uint32_t)d->nh)
        RET(E_OUTOFINDEX);
    *e = d->h[i].e;
    *isErr = d->h[i].err;
    put(buf, size, d->h[i].txt);
    RET(CC_OK);
}

uint32_t CS_GetRunTimeInfo(void *h, uint32_t *cycles, uint32_t *total, uint32_t *up, uint32_t *run, uint32_t *n)
{
    LOCK(h);
    *cycles = d->pcycles;
    *total = (uint32_t)(d->tot_up / 1000);
    *up = (uint32_t)(d->up / 1000);
    *run = (uint32_t)(d->run_t / 1000);
    *n = d->conv ? NBIN : 0;
    RET(CC_OK);
}

uint32_t CS_GetRunTimeEntry(void *h, uint32_t i, uint32_t *hours, uint32_t *lowKrpm, uint32_t *highKrpm)
{
    LOCK(h);
    if (!d->conv || i >= NBIN)
        RET(E_OUTOFINDEX);
    *hours = (uint32_t)(d->bins[i] / 3600000);
    *lowKrpm = i * 10;
    *highKrpm = (i + 1) * 10;
    RET(CC_OK);
}

uint32_t CS_UpdateFirmware(void *h, const uint16_t *path)
{
    char p[1024];
    FILE *f;
    long len;
    LOCK(h);
    if (!path8(path, p, sizeof p) || !(f = fopen(p, "rb")))
        RET(E_FILEOPEN);
    fseek(f, 0, SEEK_END);
    len = ftell(f);
    fclose(f);
    if (len <= 0)
        RET(E_EMPTY_FW);
    if (d->mode != 0 || d->n != 0)
        RET(E_INVALIDSTATE);
    msg(d, 0, "Firmware update: %ld bytes written", len);
    restart(d, 1);
    RET(CC_OK);
}

uint32_t CS_RestartFirmware(void *h)
{
    LOCK(h);
    restart(d, 0);
    RET(CC_OK);
}

uint32_t CS_ResetEEPROM(void *h, uint16_t mask)
{
    LOCK(h);
    if (mask & 1) {
        d->pcycles = 0; d->tot_up = 0; d->run_t = 0;
        memset(d->bins, 0, sizeof d->bins);
    }
    if (mask & 2) {
        d->nh = 0;
        memset(d->errcnt, 0, sizeof d->errcnt);
    }
    if (mask & 4)
        reset_params(d);
    hist(d, 3, 0, mask, 0, "EEPROM reset");
    msg(d, 0, "EEPROM reset (mask %u)", mask);
    RET(CC_OK);
}

static void valstr(const vdef *v, tu x, char *s, size_t n)
{
    if ((v->type & 0x7f) == T_FLT) {
        snprintf(s, n, "%.7g", x.f);         /* shortest form that reads back exactly */
        if (strtof(s, NULL) != x.f)
            snprintf(s, n, "%.9g", x.f);
    }
    else if (v->type == T_I16 || v->type == T_I32)
        snprintf(s, n, "%d", x.i);
    else
        snprintf(s, n, "%u", x.u);
}

/* Parameter set file, plain text, one item a line:
     ValnedorInt stand-in parameter set v1
     layout <ParamsetLayoutNr>            must match the device on load
     serial <converter serial number>     checked on load when set 0 has PS_FLAG_SERIAL_NR_BIND
     set <i> <flags> <description>        base <i> <base description>
     param 0x<id> <value> ; <name>        every parameter, the value in its type's decimal form
   Lines starting with '#' are ignored; anything else makes the file invalid (CC_ERR_FILEFORMAT). */
uint32_t CS_SaveParameterSetToFile(void *h, const uint16_t *path)
{
    char p[1024], v[32];
    FILE *f;
    LOCK(h);
    if (!path8(path, p, sizeof p) || !(f = fopen(p, "w")))
        RET(E_FILEOPEN);
    fprintf(f, "%s\nlayout %u\nserial %s\n", MAGIC, d->fw.ParamsetLayoutNr, d->sys.Converter.Sn);
    for (int s = 0; s < NSETS; s++)
        fprintf(f, "set %d %u %s\nbase %d %s\n", s, d->psflags[s], d->desc[s][0], s, d->desc[s][1]);
    for (int k = 0; k < d->nvars; k++)
        if (d->defs[k].par && d->defs[k].type != T_NONE) {
            valstr(&d->defs[k], d->val[k], v, sizeof v);
            fprintf(f, "param 0x%04X %s ; %s\n", d->defs[k].id, v, d->defs[k].name);
        }
    RET(fclose(f) == 0 ? CC_OK : E_FILEOPEN);
}

uint32_t CS_LoadParameterSetFromFile(void *h, const uint16_t *path)
{
    char p[1024], line[256], serial[32] = "", sv[64];
    tu nv[MAXV];
    char desc[NSETS][2][60];
    uint32_t flags[NSETS], a, b;
    int ok, pos;
    FILE *f;
    LOCK(h);
    if (!path8(path, p, sizeof p) || !(f = fopen(p, "r")))
        RET(E_FILEOPEN);
    memcpy(nv, d->val, sizeof nv);
    memcpy(desc, d->desc, sizeof desc);
    memcpy(flags, d->psflags, sizeof flags);
    ok = fgets(line, sizeof line, f) && strncmp(line, MAGIC, strlen(MAGIC)) == 0;
    while (ok && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (sscanf(line, "layout %u", &a) == 1) {
            ok = a == d->fw.ParamsetLayoutNr;
        } else if (sscanf(line, "serial %31s", serial) == 1) {
        } else if (sscanf(line, "set %u %u %n", &a, &b, &pos) == 2 && a < NSETS) {
            flags[a] = b;
            put(desc[a][0], 60, line + pos);
        } else if (sscanf(line, "base %u %n", &a, &pos) == 1 && a < NSETS) {
            put(desc[a][1], 60, line + pos);
        } else if (sscanf(line, "param %x %63s", &a, sv) == 2) {
            int k = vix(d, a);
            char *end;
            double x = strtod(sv, &end);
            if (k < 0 || !d->defs[k].par || d->defs[k].type == T_NONE || *end || isnan(x)) {
                ok = 0;
            } else {
                x = x < d->defs[k].min ? d->defs[k].min : x > d->defs[k].max ? d->defs[k].max : x;
                nv[k] = d2u(d->defs[k].type, x);
            }
        } else if (line[0] && line[0] != '#') {
            ok = 0;
        }
    }
    fclose(f);
    if (!ok)
        RET(E_FILEFORMAT);
    if ((flags[0] & 2) && strcmp(serial, d->sys.Converter.Sn) != 0) {
        msg(d, 1, "Parameter set is bound to serial number %s", serial);
        RET(E_FILEFORMAT);
    }
    memcpy(d->val, nv, sizeof nv);
    memcpy(d->desc, desc, sizeof desc);
    memcpy(d->psflags, flags, sizeof flags);
    hist(d, 5, 0, 0, 0, "Parameter set loaded");
    msg(d, 0, "Parameter set loaded from file");
    RET(CC_OK);
}

uint32_t CS_GetNumberOfParameterSets(void *h, uint32_t *n)
{
    LOCK(h);
    *n = NSETS;
    RET(CC_OK);
}

uint32_t CS_GetParameterSetDescription(void *h, uint32_t set, uint32_t di, char *buf, uint32_t size, uint32_t *flags)
{
    LOCK(h);
    if (set >= NSETS || di > 1)
        RET(E_OUTOFINDEX);
    put(buf, size, d->desc[set][di]);
    *flags = d->psflags[set];
    RET(CC_OK);
}

uint32_t CS_SetParameterSetDescription(void *h, uint32_t set, uint32_t di, const char *text, uint32_t flags)
{
    LOCK(h);
    if (set >= NSETS || di > 1)
        RET(E_OUTOFINDEX);
    put(d->desc[set][di], 60, text);
    d->desc[set][di][strcspn(d->desc[set][di], "\r\n")] = 0;
    if (di == 0)
        d->psflags[set] = flags & 3;
    RET(CC_OK);
}

uint32_t CS_GetVariableCount(void *h, uint32_t *n)
{
    LOCK(h);
    *n = (uint32_t)d->nvars;
    RET(CC_OK);
}

uint32_t CS_GetVarInfo(void *h, uint32_t i, CS_VarInfo *vi)
{
    const vdef *v;
    LOCK(h);
    if (i >= (uint32_t)d->nvars)
        RET(E_OUTOFINDEX);
    v = &d->defs[i];
    memset(vi, 0, sizeof *vi);
    vi->Id = v->id;
    put(vi->Name, sizeof vi->Name, v->name);
    put(vi->Unit, sizeof vi->Unit, v->unit);
    vi->Flags = v->flags;
    vi->UserAccess = d->acc[i];
    vi->Type = v->type;
    vi->Min = d2u(v->type, v->min);
    vi->Max = d2u(v->type, v->max);
    vi->ArgumentId = v->arg;
    vi->ArgumentVal = v->argval;
    vi->IsParameter = v->par;
    RET(CC_OK);
}

uint32_t CS_GetVarEnumCount(void *h, uint32_t id, uint32_t *n)
{
    int k;
    LOCK(h);
    if ((k = vix(d, id)) < 0 || !d->defs[k].en)
        RET(E_OUTOFINDEX);
    *n = enum_get(d->defs[k].en, UINT32_MAX, NULL, NULL, 0);
    RET(CC_OK);
}

uint32_t CS_GetVarEnum(void *h, uint32_t id, uint32_t i, uint32_t *val, char *buf, uint32_t size)
{
    int k;
    LOCK(h);
    if ((k = vix(d, id)) < 0 || !d->defs[k].en || i >= enum_get(d->defs[k].en, UINT32_MAX, NULL, NULL, 0))
        RET(E_OUTOFINDEX);
    enum_get(d->defs[k].en, i, val, buf, size);
    RET(CC_OK);
}

uint32_t CS_ReadUserAccessFlagById(void *h, uint32_t id, uint32_t *acc)
{
    int k;
    LOCK(h);
    if ((k = vix(d, id)) < 0)
        RET(E_OUTOFINDEX);
    *acc = d->acc[k];
    RET(CC_OK);
}

static uint32_t read_value(dev *d, uint32_t id, tu *v, uint16_t *type)
{
    int k = vix(d, id);
    if (id >= 0x7000 && id < 0x7000u + (uint32_t)d->ndummy) {
        uint16_t *m = &d->mem[0][d->dummy_addr[id - 0x7000]];
        *type = d->dummy_type[id - 0x7000];
        v->u = *type == T_I16 ? (uint32_t)(int32_t)(int16_t)m[0] : *type == T_U16 ? m[0] : m[0] | (uint32_t)m[1] << 16;
        return CC_OK;
    }
    if (k < 0)
        return E_OUTOFINDEX;
    *type = d->defs[k].type;
    if (*type & T_ARR)
        v->f = d->ro_n ? d->ro[d->ro_n - 1] : 0;
    else
        *v = d->val[k];
    return CC_OK;
}

uint32_t CS_ReadValueById(void *h, uint32_t id, tu *v, uint16_t *type)
{
    LOCK(h);
    RET(read_value(d, id, v, type));
}

uint32_t CS_ReadValueByIdAsync(void *h, uint32_t id, read_cb cb, void *arg)
{
    tu v = { 0 };
    uint16_t type = 0;
    uint32_t st;
    LOCK(h);
    st = read_value(d, id, &v, &type);
    pthread_mutex_unlock(&d->mx);
    if (st == CC_OK && cb)
        cb(arg, st, id, v.u, type);
    return st;
}

uint32_t CS_ReadArrayById(void *h, uint32_t id, tu *buf, uint32_t *size, uint16_t *type)
{
    int k;
    uint32_t n;
    LOCK(h);
    if ((k = vix(d, id)) < 0 || !(d->defs[k].type & T_ARR))
        RET(E_TYPE_MISMATCH);
    n = (uint32_t)d->ro_n < *size ? (uint32_t)d->ro_n : *size;
    for (uint32_t i = 0; i < n; i++)
        buf[i].f = d->ro[i];
    *size = n;
    *type = d->defs[k].type;
    RET(CC_OK);
}

/* stores the value, clamped to Min/Max (then CC_ERR_OUT_OF_RANGE); an enum value must be an entry */
uint32_t CS_WriteValueById(void *h, uint32_t id, tu *val, uint16_t type, uint32_t access, int32_t setAccess)
{
    const vdef *v;
    double x, c;
    int k;
    LOCK(h);
    if ((k = vix(d, id)) < 0)
        RET(E_OUTOFINDEX);
    v = &d->defs[k];
    if (v->type == T_NONE || (v->type & T_ARR) || (v->flags & F_RO))
        RET(E_READONLY);
    if (type != v->type)
        RET(E_TYPE_MISMATCH);
    x = u2d(type, *val);
    if (isnan(x) || (type == T_ENUM && !enum_has(v->en, val->u)))
        RET(E_OUT_OF_RANGE);
    if (setAccess && access <= A_RW)
        d->acc[k] = (uint8_t)access;
    c = x < v->min ? v->min : x > v->max ? v->max : x;
    d->val[k] = c == x ? *val : d2u(type, c);
    if (id == 0x3003 && c != 0 && (d->mode == 0 || d->mode == 2))
        start_cmd(d);
    else if (id == 0x3003 && c == 0 && d->mode != 0)
        stop_cmd(d);
    RET(c == x ? CC_OK : E_OUT_OF_RANGE);
}

/* raw memory: 16-bit words, a 32-bit value has its low word at the lower address */
static uint32_t mem_chk(uint32_t devIdx, uint32_t n, uint32_t addr)
{
    if (devIdx >= NMEM)
        return E_INVALIDARGUMENT;
    return addr >= MEMW || n > MEMW - addr ? E_INVALID_ADDRESS : CC_OK;
}

uint32_t CS_ReadUInteger(void *h, uint32_t devIdx, uint16_t *buf, uint32_t n, uint32_t addr)
{
    uint32_t st;
    LOCK(h);
    if ((st = mem_chk(devIdx, n, addr)) == CC_OK)
        memcpy(buf, &d->mem[devIdx][addr], n * 2);
    RET(st);
}

uint32_t CS_WriteUInteger(void *h, uint32_t devIdx, uint16_t *buf, uint32_t n, uint32_t addr)
{
    uint32_t st;
    LOCK(h);
    if ((st = mem_chk(devIdx, n, addr)) == CC_OK)
        memcpy(&d->mem[devIdx][addr], buf, n * 2);
    RET(st);
}

uint32_t CS_WriteULInteger(void *h, uint32_t devIdx, uint32_t *buf, uint32_t n, uint32_t addr)
{
    uint32_t st;
    LOCK(h);
    if (n > MEMW / 2)
        RET(E_INVALID_ADDRESS);
    if ((st = mem_chk(devIdx, 2 * n, addr)) == CC_OK)
        for (uint32_t i = 0; i < n; i++) {
            d->mem[devIdx][addr + 2 * i] = (uint16_t)buf[i];
            d->mem[devIdx][addr + 2 * i + 1] = (uint16_t)(buf[i] >> 16);
        }
    RET(st);
}

/* ---- flash logging ------------------------------------------------------------------------------ */
static fset *fl_find(dev *d, uint32_t id, int *slot)
{
    for (int i = 0; i < d->fl_n; i++) {
        int s = (d->fl_first + i) % FL_SETS;
        if (d->fl[s].id == id) {
            if (slot)
                *slot = s;
            return &d->fl[s];
        }
    }
    return NULL;
}

static uint32_t fl_progress(dev *d)
{
    int used = 0;
    if (d->fl_state == LOG_ERASING)
        return d->fl_erase / 30;
    for (int i = 0; i < d->fl_n; i++)
        used += d->fl[(d->fl_first + i) % FL_SETS].n;
    return (uint32_t)(used * 100 / (FL_SETS * FL_MAX));
}

uint32_t CS_GetFlashLoggingState(void *h, uint16_t *state, uint32_t *progress)
{
    LOCK(h);
    if (!d->conv)
        RET(E_FEATURE_NA);
    *state = (uint16_t)d->fl_state;
    *progress = fl_progress(d);
    RET(CC_OK);
}

uint32_t CS_GetFlashLoggingInfo(void *h, uint16_t *state, uint32_t *progress, uint32_t *nSets, uint32_t *lastId)
{
    LOCK(h);
    if (!d->conv)
        RET(E_FEATURE_NA);
    *state = (uint16_t)d->fl_state;
    *progress = fl_progress(d);
    *nSets = (uint32_t)d->fl_n;
    *lastId = d->fl_lastid;
    RET(CC_OK);
}

uint32_t CS_GetFlashLoggingSetInfo(void *h, uint32_t id, CS_LoggingSetInfo *info)
{
    fset *s;
    int slot = 0;
    LOCK(h);
    if (!d->conv)
        RET(E_FEATURE_NA);
    if (!(s = fl_find(d, id, &slot)))
        RET(E_WRONG_DATASET);
    info->FwVersion = d->fw.FwVersion;
    info->FirmwareNr = d->fw.FirmwareNr;
    info->DatasetId = s->id;
    info->SectorOffset = (uint32_t)slot * 64;
    info->LengthInBytes = (uint32_t)s->n * (8 + 4 * d->fl_nv) + 16;
    info->TimeStamp_s = s->t0;
    info->MaskSizeInBytes = 4;
    RET(CC_OK);
}

uint32_t CS_StartStopFlashLogging(void *h, uint32_t on)
{
    LOCK(h);
    if (!d->conv)
        RET(E_FEATURE_NA);
    if (d->fl_state == LOG_ERASING)
        RET(E_INVALIDSTATE);
    if (on && d->fl_state != LOG_RUNNING) {
        d->fl_state = LOG_RUNNING; d->fl_open = 0; d->fl_next = d->tot_up;
        msg(d, 0, "Flash logging started");
    } else if (!on && d->fl_state == LOG_RUNNING) {
        d->fl_state = LOG_STOPPED;
        msg(d, 0, "Flash logging stopped, %d sets stored", d->fl_n);
    }
    RET(CC_OK);
}

uint32_t CS_EraseEntireLoggingFlash(void *h)
{
    LOCK(h);
    if (!d->conv)
        RET(E_FEATURE_NA);
    if (d->fl_state != LOG_STOPPED)
        RET(E_INVALIDSTATE);
    d->fl_state = LOG_ERASING; d->fl_erase = 0; d->fl_n = 0;
    msg(d, 0, "Erasing logging flash");
    RET(CC_OK);
}

typedef struct { dev *d; uint32_t id; flash_cb cb; void *arg; int gen; } fl_read;

/* reads one set back: up to FL_BATCH timestamps per callback (their values row by row), the last
   one with success; no lock is held while calling back, so the callback may start the next read */
static void *fl_reader(void *p)
{
    fl_read r = *(fl_read *)p;
    dev *d = r.d;
    free(p);
    for (int i = 0;; i += FL_BATCH) {
        uint32_t ids[FL_VARS], nv, nts = 0, op, prog;
        tu vals[FL_BATCH * FL_VARS];
        double ts[FL_BATCH] = { 0 };
        fset *s;
        pthread_mutex_lock(&d->mx);
        s = d->open && d->gen == r.gen ? fl_find(d, r.id, NULL) : NULL;
        if (!d->open || d->gen != r.gen) {
            pthread_mutex_unlock(&d->mx);
            break;
        }
        nv = s && i < s->n ? (uint32_t)d->fl_nv : 0;
        if (nv)
            nts = s->n - i < FL_BATCH ? (uint32_t)(s->n - i) : FL_BATCH;
        op = !nv ? OP_FAILED : i + (int)nts == s->n ? OP_SUCCESS : OP_INPROGRESS;
        prog = nv ? (uint32_t)((i + nts) * 100 / s->n) : 100;
        memcpy(ids, d->fl_ids, sizeof ids);
        for (uint32_t j = 0; j < nts; j++) {
            ts[j] = s->ts[i + j];
            memcpy(&vals[j * nv], s->v[i + j], nv * sizeof(tu));
        }
        pthread_mutex_unlock(&d->mx);
        if (!r.cb(r.arg, r.id, op, prog, nv, ids, nts, ts, nts * nv, vals) || op != OP_INPROGRESS)
            break;
    }
    return NULL;
}

uint32_t CS_ReadFlashLoggingSet(void *h, uint32_t id, flash_cb cb, void *arg)
{
    pthread_t t;
    pthread_attr_t at;
    fl_read *r;
    LOCK(h);
    if (!d->conv)
        RET(E_FEATURE_NA);
    if (!cb)
        RET(E_NULL_POINTER);
    if (!fl_find(d, id, NULL))
        RET(E_WRONG_DATASET);
    r = malloc(sizeof *r);
    *r = (fl_read){ d, id, cb, arg, d->gen };
    pthread_attr_init(&at);
    pthread_attr_setdetachstate(&at, PTHREAD_CREATE_DETACHED);
    if (pthread_create(&t, &at, fl_reader, r) != 0) {
        free(r);
        pthread_attr_destroy(&at);
        RET(E_INVALIDSTATE);
    }
    pthread_attr_destroy(&at);
    RET(CC_OK);
}
