/* Stand-in for COM activation (ole32's CoCreateInstance) and for the native memory engine behind
 * CLSID CFFA5067-4D6A-4ED1-8484-415A1D649932, for running the interop library under Mono on Linux,
 * where there is no COM. Built to libole32.so, which Mono loads in place of ole32.dll.
 * It answers the called members only. The engine runs synchronously on the caller's thread; its
 * items are the running processes (/proc), and its cleaning frees no memory. */
#include <dirent.h>
#include <iconv.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct Unknown { void **vtbl; } Unknown;
typedef HRESULT (*QueryInterfaceFn)(Unknown *, const GUID *, void **);
typedef uint32_t (*RefFn)(Unknown *);

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define CONNECT_E_NOCONNECTION ((HRESULT)0x80040200)

static const GUID CLSID_CMemoryProcess = {0xCFFA5067, 0x4D6A, 0x4ED1, {0x84, 0x84, 0x41, 0x5A, 0x1D, 0x64, 0x99, 0x32}};
static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IDispatch = {0x00020400, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IMemoryProcess = {0xAFF21037, 0x739A, 0x4829, {0xB6, 0x56, 0xFD, 0x35, 0xDD, 0x31, 0xB7, 0xE3}};
static const GUID IID_IMemoryProcessEvents = {0xBFF4FFA3, 0xBFA0, 0x46F9, {0xBE, 0x48, 0xDC, 0x5A, 0x69, 0xA3, 0xFE, 0x4E}};
static const GUID IID_IConnectionPointContainer = {0xB196B284, 0xBAB4, 0x101A, {0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07}};
static const GUID IID_IConnectionPoint = {0xB196B286, 0xBAB4, 0x101A, {0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07}};

/* Event slots of the sink's _IMemoryProcessEvents vtable, after IUnknown and IDispatch. */
enum { ON_ERROR = 7, ON_PROGRESS, ON_SCAN_START, ON_SCANING_ITEM, ON_SCAN_FINISH, ON_CLEAN_START, ON_CLEAN_FINISH };

/* One object with three interfaces: the engine (IMemoryProcess), its IConnectionPointContainer,
 * and its one connection point, which has an identity of its own but shares the count. */
typedef struct Engine {
    void **process, **container, **point;
    uint32_t refs;
    Unknown **sinks; /* cookie - 1 is the index; NULL once unadvised */
    size_t sink_count;
    char **items;
    size_t item_count;
    int running, aborted; /* running: ON_SCAN_START, ON_CLEAN_START or 0 */
} Engine;

#define ENGINE(p, field) ((Engine *)((char *)(p) - offsetof(Engine, field)))

static int same(const GUID *a, const GUID *b) { return memcmp(a, b, sizeof(GUID)) == 0; }
static HRESULT not_implemented(void) { return E_NOTIMPL; }

static void forget_items(Engine *e)
{
    for (size_t i = 0; i < e->item_count; i++)
        free(e->items[i]);
    free(e->items);
    e->items = NULL;
    e->item_count = 0;
}

static uint32_t add_ref(Engine *e) { return ++e->refs; }

static uint32_t release(Engine *e)
{
    if (--e->refs)
        return e->refs;
    for (size_t i = 0; i < e->sink_count; i++)
        if (e->sinks[i])
            ((RefFn)e->sinks[i]->vtbl[2])(e->sinks[i]);
    free(e->sinks);
    forget_items(e);
    free(e);
    return 0;
}

static HRESULT query(Engine *e, void *asked, const GUID *iid, void **out)
{
    *out = NULL;
    if (same(iid, &IID_IConnectionPoint))
        *out = &e->point;
    else if (asked == &e->point)
        *out = same(iid, &IID_IUnknown) ? &e->point : NULL;
    else if (same(iid, &IID_IUnknown) || same(iid, &IID_IDispatch) || same(iid, &IID_IMemoryProcess))
        *out = &e->process;
    else if (same(iid, &IID_IConnectionPointContainer))
        *out = &e->container;
    if (!*out)
        return E_NOINTERFACE;
    add_ref(e);
    return S_OK;
}

/* Calls one event slot on every advised sink; a is the argument where the event takes one. */
static void raise(Engine *e, int slot, intptr_t a)
{
    for (size_t i = 0; i < e->sink_count; i++) {
        Unknown *sink = e->sinks[i];
        if (!sink)
            continue;
        ((RefFn)sink->vtbl[1])(sink);
        if (slot == ON_SCAN_START || slot == ON_CLEAN_START)
            ((HRESULT (*)(Unknown *))sink->vtbl[slot])(sink);
        else if (slot == ON_SCAN_FINISH || slot == ON_CLEAN_FINISH)
            ((HRESULT (*)(Unknown *, int16_t))sink->vtbl[slot])(sink, (int16_t)a);
        else if (slot == ON_SCANING_ITEM)
            ((HRESULT (*)(Unknown *, uint16_t *))sink->vtbl[slot])(sink, (uint16_t *)a);
        else
            ((HRESULT (*)(Unknown *, int32_t))sink->vtbl[slot])(sink, (int32_t)a);
        ((RefFn)sink->vtbl[2])(sink);
    }
}

/* A BSTR: UTF-16 text after a 4-byte length in bytes, NUL-terminated; returns the text pointer. */
static uint16_t *to_bstr(const char *text)
{
    size_t in_left = strlen(text), out_left = 2 * in_left;
    uint32_t *block = malloc(4 + out_left + 2);
    char *in = (char *)text, *out = (char *)(block + 1);
    iconv_t cd = iconv_open("UTF-16LE", "UTF-8");
    iconv(cd, &in, &in_left, &out, &out_left);
    iconv_close(cd);
    *block = (uint32_t)(out - (char *)(block + 1));
    *(uint16_t *)out = 0;
    return (uint16_t *)(block + 1);
}

/* Runs a scan or a clean over the kept items: its start event, per item (and for a scan the item's
 * name) the progress, then its finish event (the next slot) with the abort flag. */
static void run(Engine *e, int start)
{
    add_ref(e);
    e->running = start;
    e->aborted = 0;
    raise(e, start, 0);
    for (size_t i = 0; i < e->item_count && !e->aborted; i++) {
        if (start == ON_SCAN_START) {
            uint16_t *item = to_bstr(e->items[i]);
            raise(e, ON_SCANING_ITEM, (intptr_t)item);
            free((uint32_t *)item - 1);
        }
        raise(e, ON_PROGRESS, (intptr_t)((i + 1) * 100 / e->item_count));
    }
    e->running = 0;
    raise(e, start == ON_SCAN_START ? ON_SCAN_FINISH : ON_CLEAN_FINISH, e->aborted ? -1 : 0);
    release(e);
}

static HRESULT scaning_start(void **self)
{
    Engine *e = ENGINE(self, process);
    forget_items(e);
    DIR *dir = opendir("/proc");
    struct dirent *entry;
    while (dir && (entry = readdir(dir))) {
        char path[300], name[256];
        if (strspn(entry->d_name, "0123456789") != strlen(entry->d_name))
            continue;
        snprintf(path, sizeof path, "/proc/%s/comm", entry->d_name);
        FILE *comm = fopen(path, "r");
        if (!comm)
            continue; /* the process has ended */
        if (fgets(name, sizeof name, comm)) {
            name[strcspn(name, "\n")] = 0;
            e->items = realloc(e->items, (e->item_count + 1) * sizeof *e->items);
            e->items[e->item_count++] = strdup(name);
        }
        fclose(comm);
    }
    if (dir)
        closedir(dir);
    run(e, ON_SCAN_START);
    return S_OK;
}

static HRESULT cleaning_start(void **self)
{
    Engine *e = ENGINE(self, process);
    if (!e->item_count) {
        add_ref(e);
        raise(e, ON_ERROR, 1); /* nothing scanned to clean */
        release(e);
    } else
        run(e, ON_CLEAN_START);
    return S_OK;
}

/* Stops the running scan or clean after its current item; does nothing when it is not running. */
static HRESULT scaning_abort(void **self)
{
    Engine *e = ENGINE(self, process);
    e->aborted |= e->running == ON_SCAN_START;
    return S_OK;
}

static HRESULT cleaning_abort(void **self)
{
    Engine *e = ENGINE(self, process);
    e->aborted |= e->running == ON_CLEAN_START;
    return S_OK;
}

static HRESULT clear_params(void **self)
{
    forget_items(ENGINE(self, process));
    return S_OK;
}

static HRESULT find_connection_point(void **self, const GUID *iid, void **out)
{
    Engine *e = ENGINE(self, container);
    *out = NULL;
    if (!same(iid, &IID_IMemoryProcessEvents))
        return CONNECT_E_NOCONNECTION;
    *out = &e->point;
    add_ref(e);
    return S_OK;
}

static HRESULT advise(void **self, Unknown *unknown, uint32_t *cookie)
{
    Engine *e = ENGINE(self, point);
    Unknown *sink;
    HRESULT hr = ((QueryInterfaceFn)unknown->vtbl[0])(unknown, &IID_IMemoryProcessEvents, (void **)&sink);
    if (hr != S_OK)
        return hr;
    e->sinks = realloc(e->sinks, (e->sink_count + 1) * sizeof *e->sinks);
    e->sinks[e->sink_count++] = sink;
    *cookie = (uint32_t)e->sink_count;
    return S_OK;
}

static HRESULT unadvise(void **self, uint32_t cookie)
{
    Engine *e = ENGINE(self, point);
    if (cookie == 0 || cookie > e->sink_count || !e->sinks[cookie - 1])
        return CONNECT_E_NOCONNECTION;
    Unknown *sink = e->sinks[cookie - 1];
    e->sinks[cookie - 1] = NULL;
    ((RefFn)sink->vtbl[2])(sink);
    return S_OK;
}

static HRESULT process_query(void **self, const GUID *iid, void **out) { return query(ENGINE(self, process), self, iid, out); }
static uint32_t process_add_ref(void **self) { return add_ref(ENGINE(self, process)); }
static uint32_t process_release(void **self) { return release(ENGINE(self, process)); }
static HRESULT container_query(void **self, const GUID *iid, void **out) { return query(ENGINE(self, container), self, iid, out); }
static uint32_t container_add_ref(void **self) { return add_ref(ENGINE(self, container)); }
static uint32_t container_release(void **self) { return release(ENGINE(self, container)); }
static HRESULT point_query(void **self, const GUID *iid, void **out) { return query(ENGINE(self, point), self, iid, out); }
static uint32_t point_add_ref(void **self) { return add_ref(ENGINE(self, point)); }
static uint32_t point_release(void **self) { return release(ENGINE(self, point)); }

static void *process_vtbl[] = {
    process_query, process_add_ref, process_release,
    not_implemented, not_implemented, not_implemented, not_implemented, /* IDispatch */
    scaning_start, scaning_abort, cleaning_start, cleaning_abort, clear_params,
};
static void *container_vtbl[] = {
    container_query, container_add_ref, container_release, not_implemented, find_connection_point,
};
static void *point_vtbl[] = {
    point_query, point_add_ref, point_release, not_implemented, not_implemented, advise, unadvise, not_implemented,
};

HRESULT CoCreateInstance(const GUID *clsid, Unknown *outer, uint32_t context, const GUID *iid, void **out)
{
    (void)outer;
    (void)context;
    *out = NULL;
    if (!same(clsid, &CLSID_CMemoryProcess))
        return REGDB_E_CLASSNOTREG;
    Engine *e = calloc(1, sizeof *e);
    e->process = process_vtbl;
    e->container = container_vtbl;
    e->point = point_vtbl;
    e->refs = 1;
    HRESULT hr = query(e, &e->process, iid, out);
    release(e);
    return hr;
}
