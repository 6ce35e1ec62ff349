/*
 * Stand-in for the native datalog library PritatiaDatalog.dll (hdl_* entry points bound by
 * 007_PritatiaEfiDatalog/src/PritatiaDatalog.cs). The real library and its .hdl format are not
 * available; this is a small working replacement over a file format of its own. A log is held in
 * memory while open and written back whole by hdl_flush/hdl_close.
 *
 * File format (all integers little endian, floats IEEE-754 single):
 *   header:      "HDLS" | u8 major | u8 minor | u16 build | u64 date (ms since 1970)
 *                | u32 zero-time offset (ms) | u64 start mark (ms) | u64 end mark (ms)
 *                | u8 closed (1 once hdl_close wrote the log, 0 after a flush only) | u16 record types
 *   record type: u16 id | u16 length | u32 flags | u32 encoding | u32 product | u64 serial
 *                | u32 version | u16 htt version | u8 uuid[16] | u16 channels
 *   channel:     u32 id | u32 size | u8 core type | u32 flags | f32 min | f32 max | u16 strings
 *   string:      u32 string id | u16 length | bytes (no terminator)
 *   data:        until end of file: u16 record id | u64 ms | u32 length | bytes[length]
 * Data records are kept in time order. A log whose header says "not closed", or whose last data
 * record is cut short, reports truncation through hdl_get_duration (HdlUnexpectedEof).
 * Records of types flagged Unique (e.g. notes, run info) are kept by the truncating calls.
 * hdl_read: record_id IN = wanted id (0 = any), OUT = id read; buffer_length IN = buffer size,
 * OUT = bytes read (or bytes needed, with HdlInsufficientBuffer); next_record_id = following id.
 * Error codes are those of Pritatia.Efi.Sdk.Errors.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define E_EOR 12
#define E_INVALID_ARG 14
#define E_BUFFER 15
#define E_STATE 16
#define E_OPEN 17
#define E_FORMAT 18
#define E_UNKNOWN_RECORD 21
#define E_WRITE 24
#define E_EOF 29

#define F_VARIABLE 1
#define F_UNIQUE 2
#define O_ENCODING 1
#define O_ANNOTATING 4

typedef struct string_list { uint32_t string_id; uint32_t length; char *buffer; struct string_list *next; } string_list;
typedef struct { uint32_t id, size, flags; uint8_t type; float min, max; string_list *strings; } hdl_channel;
typedef struct {
    uint16_t id, length; uint32_t flags, encoding, product, version; uint64_t serial; uint16_t htt;
    uint8_t uuid[16]; uint32_t nch; hdl_channel **ch;
} hdl_record;
typedef struct { uint16_t id; uint64_t ms; uint32_t len; uint8_t *data; } hdl_data;
typedef struct {
    uint16_t record_id, next_record_id; uint32_t buffer_length; uint16_t flags; uint8_t reserved, percent_read;
    uint64_t ms_rtc; uint8_t *target_buffer;
} read_descriptor;
typedef struct {
    char *path; uint32_t mode; int writable, truncated;
    uint8_t major, minor; uint16_t build; uint64_t date, start, end; uint32_t zero;
    uint32_t nrec; hdl_record **rec; uint32_t ndata, cap; hdl_data *data; uint32_t cursor;
} hdl_log;

static __thread uint32_t hdl_errno;
static int fail(int e) { hdl_errno = (uint32_t)e; return e; }

/* ---- growable output buffer and bounded input reader ---- */
typedef struct { uint8_t *p; size_t n, cap; } obuf;
static void put(obuf *b, const void *v, size_t n) {
    if (b->n + n > b->cap) { b->cap = (b->n + n) * 2 + 256; b->p = realloc(b->p, b->cap); }
    memcpy(b->p + b->n, v, n); b->n += n;
}
static void put_le(obuf *b, uint64_t v, int n) { uint8_t t[8]; for (int i = 0; i < n; i++) t[i] = (uint8_t)(v >> (8 * i)); put(b, t, n); }
static void put_f(obuf *b, float f) { uint32_t u; memcpy(&u, &f, 4); put_le(b, u, 4); }
typedef struct { const uint8_t *p; size_t n, at; int bad; } ibuf;
static uint64_t get_le(ibuf *b, int n) {
    uint64_t v = 0;
    if (b->at + n > b->n) { b->bad = 1; return 0; }
    for (int i = 0; i < n; i++) v |= (uint64_t)b->p[b->at + i] << (8 * i);
    b->at += n; return v;
}
static float get_f(ibuf *b) { uint32_t u = (uint32_t)get_le(b, 4); float f; memcpy(&f, &u, 4); return f; }
static const uint8_t *get_bytes(ibuf *b, size_t n) {
    if (b->at + n > b->n) { b->bad = 1; return NULL; }
    b->at += n; return b->p + b->at - n;
}

static hdl_record *find_record(hdl_log *l, uint16_t id) {
    for (uint32_t i = 0; i < l->nrec; i++) if (l->rec[i]->id == id) return l->rec[i];
    return NULL;
}
static void add_string(hdl_channel *c, uint32_t id, const char *s, size_t n) {
    string_list *e = calloc(1, sizeof *e), **tail = &c->strings;
    e->string_id = id; e->length = (uint32_t)n; e->buffer = malloc(n + 1);
    memcpy(e->buffer, s, n); e->buffer[n] = 0;
    while (*tail) tail = &(*tail)->next;
    *tail = e;
}
/* inserts a data record after every record with a timestamp <= ms (keeps time order) */
static hdl_data *insert_data(hdl_log *l, uint16_t id, uint64_t ms, const uint8_t *buf, uint32_t len) {
    if (l->ndata == l->cap) { l->cap = l->cap * 2 + 64; l->data = realloc(l->data, l->cap * sizeof *l->data); }
    uint32_t at = l->ndata;
    while (at > 0 && l->data[at - 1].ms > ms) at--;
    memmove(l->data + at + 1, l->data + at, (l->ndata - at) * sizeof *l->data);
    l->ndata++;
    hdl_data *d = &l->data[at];
    d->id = id; d->ms = ms; d->len = len; d->data = malloc(len ? len : 1);
    if (len) memcpy(d->data, buf, len);
    return d;
}

static uint64_t now_ms(void) { struct timespec t; clock_gettime(CLOCK_REALTIME, &t); return (uint64_t)t.tv_sec * 1000 + t.tv_nsec / 1000000; }

/* ---- file load / save ---- */
static int load(hdl_log *l) {
    FILE *f = fopen(l->path, "rb");
    if (!f) return E_OPEN;
    fseek(f, 0, SEEK_END); long sz = ftell(f); fseek(f, 0, SEEK_SET);
    uint8_t *raw = malloc(sz > 0 ? (size_t)sz : 1);
    size_t got = fread(raw, 1, (size_t)sz, f); fclose(f);
    ibuf b = { raw, got, 0, 0 };
    const uint8_t *magic = get_bytes(&b, 4);
    if (!magic || memcmp(magic, "HDLS", 4)) { free(raw); return E_FORMAT; }
    l->major = (uint8_t)get_le(&b, 1); l->minor = (uint8_t)get_le(&b, 1); l->build = (uint16_t)get_le(&b, 2);
    l->date = get_le(&b, 8); l->zero = (uint32_t)get_le(&b, 4);
    l->start = get_le(&b, 8); l->end = get_le(&b, 8);
    l->truncated = get_le(&b, 1) != 1;
    uint32_t nrec = (uint32_t)get_le(&b, 2);
    for (uint32_t i = 0; i < nrec && !b.bad; i++) {
        hdl_record *r = calloc(1, sizeof *r);
        r->id = (uint16_t)get_le(&b, 2); r->length = (uint16_t)get_le(&b, 2);
        r->flags = (uint32_t)get_le(&b, 4); r->encoding = (uint32_t)get_le(&b, 4);
        r->product = (uint32_t)get_le(&b, 4); r->serial = get_le(&b, 8);
        r->version = (uint32_t)get_le(&b, 4); r->htt = (uint16_t)get_le(&b, 2);
        const uint8_t *u = get_bytes(&b, 16); if (u) memcpy(r->uuid, u, 16);
        r->nch = (uint32_t)get_le(&b, 2);
        r->ch = calloc(r->nch ? r->nch : 1, sizeof *r->ch);
        for (uint32_t c = 0; c < r->nch && !b.bad; c++) {
            hdl_channel *ch = r->ch[c] = calloc(1, sizeof *ch);
            ch->id = (uint32_t)get_le(&b, 4); ch->size = (uint32_t)get_le(&b, 4); ch->type = (uint8_t)get_le(&b, 1);
            ch->flags = (uint32_t)get_le(&b, 4); ch->min = get_f(&b); ch->max = get_f(&b);
            uint32_t ns = (uint32_t)get_le(&b, 2);
            for (uint32_t s = 0; s < ns && !b.bad; s++) {
                uint32_t sid = (uint32_t)get_le(&b, 4), n = (uint32_t)get_le(&b, 2);
                const uint8_t *t = get_bytes(&b, n);
                if (t) add_string(ch, sid, (const char *)t, n);
            }
        }
        l->rec = realloc(l->rec, (l->nrec + 1) * sizeof *l->rec);
        l->rec[l->nrec++] = r;
    }
    if (b.bad) { free(raw); return E_FORMAT; }
    while (b.at < b.n) {
        uint16_t id = (uint16_t)get_le(&b, 2); uint64_t ms = get_le(&b, 8); uint32_t len = (uint32_t)get_le(&b, 4);
        const uint8_t *p = get_bytes(&b, len);
        if (b.bad || !find_record(l, id)) { l->truncated = 1; break; }
        insert_data(l, id, ms, p, len);
    }
    free(raw);
    return 0;
}

static int save(hdl_log *l, int closing) {
    obuf b = { 0 };
    put(&b, "HDLS", 4); put_le(&b, l->major, 1); put_le(&b, l->minor, 1); put_le(&b, l->build, 2);
    put_le(&b, l->date, 8); put_le(&b, l->zero, 4); put_le(&b, l->start, 8); put_le(&b, l->end, 8);
    put_le(&b, closing && !l->truncated ? 1 : 0, 1); put_le(&b, l->nrec, 2);
    for (uint32_t i = 0; i < l->nrec; i++) {
        hdl_record *r = l->rec[i];
        put_le(&b, r->id, 2); put_le(&b, r->length, 2); put_le(&b, r->flags, 4); put_le(&b, r->encoding, 4);
        put_le(&b, r->product, 4); put_le(&b, r->serial, 8); put_le(&b, r->version, 4); put_le(&b, r->htt, 2);
        put(&b, r->uuid, 16); put_le(&b, r->nch, 2);
        for (uint32_t c = 0; c < r->nch; c++) {
            hdl_channel *ch = r->ch[c];
            uint32_t ns = 0;
            for (string_list *s = ch->strings; s; s = s->next) ns++;
            put_le(&b, ch->id, 4); put_le(&b, ch->size, 4); put_le(&b, ch->type, 1); put_le(&b, ch->flags, 4);
            put_f(&b, ch->min); put_f(&b, ch->max); put_le(&b, ns, 2);
            for (string_list *s = ch->strings; s; s = s->next) { put_le(&b, s->string_id, 4); put_le(&b, s->length, 2); put(&b, s->buffer, s->length); }
        }
    }
    for (uint32_t i = 0; i < l->ndata; i++) {
        put_le(&b, l->data[i].id, 2); put_le(&b, l->data[i].ms, 8); put_le(&b, l->data[i].len, 4); put(&b, l->data[i].data, l->data[i].len);
    }
    FILE *f = fopen(l->path, "wb");
    int ok = f && fwrite(b.p, 1, b.n, f) == b.n;
    if (f && fclose(f)) ok = 0;
    free(b.p);
    return ok ? 0 : E_WRITE;
}

/* first/last timestamps of data records that are not of a Unique type */
static int data_span(hdl_log *l, uint64_t *first, uint64_t *last) {
    int any = 0;
    for (uint32_t i = 0; i < l->ndata; i++) {
        hdl_record *r = find_record(l, l->data[i].id);
        if (r && (r->flags & F_UNIQUE)) continue;
        if (!any) *first = l->data[i].ms;
        *last = l->data[i].ms; any = 1;
    }
    return any;
}

/* drops the non-Unique data records with lo <= ms <= hi */
static void drop_range(hdl_log *l, uint64_t lo, uint64_t hi) {
    uint32_t w = 0;
    for (uint32_t i = 0; i < l->ndata; i++) {
        hdl_record *r = find_record(l, l->data[i].id);
        if (l->data[i].ms >= lo && l->data[i].ms <= hi && !(r && (r->flags & F_UNIQUE))) { free(l->data[i].data); continue; }
        l->data[w++] = l->data[i];
    }
    l->ndata = w;
    if (l->cursor > l->ndata) l->cursor = l->ndata;
}

static void free_log(hdl_log *l) {
    for (uint32_t i = 0; i < l->nrec; i++) {
        for (uint32_t c = 0; c < l->rec[i]->nch; c++) {
            for (string_list *s = l->rec[i]->ch[c]->strings, *n; s; s = n) { n = s->next; free(s->buffer); free(s); }
            free(l->rec[i]->ch[c]);
        }
        free(l->rec[i]->ch); free(l->rec[i]);
    }
    for (uint32_t i = 0; i < l->ndata; i++) free(l->data[i].data);
    free(l->rec); free(l->data); free(l->path); free(l);
}

/* ---- API ---- */
uint32_t hdl_get_errno(void) { return hdl_errno; }

/* Encoding creates a new log; Annotating opens one for editing; Decoding only reads. */
void *hdl_open(const char *path, uint32_t flags) {
    if (!path) { fail(E_INVALID_ARG); return NULL; }
    hdl_log *l = calloc(1, sizeof *l);
    l->path = strdup(path); l->mode = flags;
    l->writable = (flags & (O_ENCODING | O_ANNOTATING)) != 0;
    if (flags & O_ENCODING) {
        l->major = 1; l->date = now_ms();
        FILE *f = fopen(path, "wb");
        if (!f) { free_log(l); fail(E_OPEN); return NULL; }
        fclose(f);
        return l;
    }
    int e = load(l);
    if (e) { free_log(l); fail(e); return NULL; }
    return l;
}

void *hdl_log_version(hdl_log *l, uint8_t *major, uint8_t *minor, uint16_t *build) { *major = l->major; *minor = l->minor; *build = l->build; return l; }

int hdl_flush(hdl_log *l) { return l->writable ? fail(save(l, 0)) : fail(E_STATE); }

/* Writes a log that was created or edited; a new log gets its start/end marks from its data. */
uint32_t hdl_close(hdl_log *l) {
    int e = 0;
    if (!l) return (uint32_t)fail(E_INVALID_ARG);
    if (l->writable) {
        if ((l->mode & O_ENCODING) && !data_span(l, &l->start, &l->end)) l->start = l->end = 0;
        e = save(l, 1);
    }
    free_log(l);
    return (uint32_t)fail(e);
}

uint32_t hdl_read(hdl_log *l, read_descriptor *rd) {
    while (l->cursor < l->ndata && rd->record_id && l->data[l->cursor].id != rd->record_id) l->cursor++;
    if (l->cursor >= l->ndata) { rd->next_record_id = 0; rd->percent_read = 100; return (uint32_t)fail(E_EOR); }
    hdl_data *d = &l->data[l->cursor];
    if (d->len > rd->buffer_length || !rd->target_buffer) { rd->buffer_length = d->len; return (uint32_t)fail(E_BUFFER); }
    memcpy(rd->target_buffer, d->data, d->len);
    rd->record_id = d->id; rd->buffer_length = d->len; rd->ms_rtc = d->ms;
    l->cursor++;
    rd->next_record_id = l->cursor < l->ndata ? l->data[l->cursor].id : 0;
    rd->percent_read = (uint8_t)(l->cursor * 100ULL / l->ndata);
    return 0;
}

uint32_t hdl_get_record_count(hdl_log *l, uint32_t *rc) { *rc = l->nrec; return 0; }
uint32_t hdl_get_record_ids(hdl_log *l, uint16_t *recs, uint32_t *count) {
    if (*count < l->nrec) { *count = l->nrec; return (uint32_t)fail(E_BUFFER); }
    for (uint32_t i = 0; i < l->nrec; i++) recs[i] = l->rec[i]->id;
    *count = l->nrec;
    return 0;
}
void *hdl_get_record(hdl_log *l, uint16_t id) {
    hdl_record *r = find_record(l, id);
    if (!r) fail(E_UNKNOWN_RECORD);
    return r;
}
uint32_t hdl_get_record_length(hdl_record *r) { return r->length; }
uint32_t hdl_get_record_disposition(hdl_record *r, uint32_t *encoding, uint32_t *flags) { *encoding = r->encoding; *flags = r->flags; return 0; }
uint32_t hdl_get_channel_count(hdl_record *r) { return r->nch; }
uint32_t hdl_get_source(hdl_record *r, uint32_t *product, uint64_t *serial, uint32_t *version, uint16_t *htt) {
    *product = r->product; *serial = r->serial; *version = r->version; *htt = r->htt; return 0;
}
uint32_t hdl_get_source_as_uuid(hdl_record *r, uint8_t *uuid, uint32_t len) {
    if (len < 16) return (uint32_t)fail(E_BUFFER);
    memcpy(uuid, r->uuid, 16); return 0;
}
void *hdl_get_channel(hdl_record *r, uint32_t index) { if (index >= r->nch) { fail(E_INVALID_ARG); return NULL; } return r->ch[index]; }
uint32_t hdl_get_pritatia_id(hdl_channel *c) { return c->id; }
uint32_t hdl_get_data_type(hdl_channel *c, uint32_t *bytes, uint32_t *flags) { *bytes = c->size; *flags = c->flags; return c->type; }
uint32_t hdl_get_range(hdl_channel *c, float *min, float *max) { *min = c->min; *max = c->max; return 0; }
void *hdl_get_channel_notes(hdl_channel *c) { return c->strings; }
uint64_t hdl_get_date(hdl_log *l) { return l->date; }
uint32_t hdl_get_zerotime_offset(hdl_log *l) { return l->zero; }
uint64_t hdl_get_size(hdl_log *l) {
    uint64_t n = 4 + 4 + 8 + 4 + 16 + 1 + 2;
    for (uint32_t i = 0; i < l->nrec; i++) {
        n += 48;
        for (uint32_t c = 0; c < l->rec[i]->nch; c++) {
            n += 23;
            for (string_list *s = l->rec[i]->ch[c]->strings; s; s = s->next) n += 6 + s->length;
        }
    }
    for (uint32_t i = 0; i < l->ndata; i++) n += 14 + l->data[i].len;
    return n;
}

/* replaces the data of the first record with this id (the unique records: notes, run info) */
uint32_t hdl_update(hdl_log *l, uint16_t id, const uint8_t *buf, uint32_t len) {
    if (!l->writable) return (uint32_t)fail(E_STATE);
    for (uint32_t i = 0; i < l->ndata; i++) {
        if (l->data[i].id != id) continue;
        free(l->data[i].data);
        l->data[i].data = malloc(len ? len : 1); memcpy(l->data[i].data, buf, len); l->data[i].len = len;
        return 0;
    }
    return (uint32_t)fail(E_UNKNOWN_RECORD);
}

static uint64_t last_ms(hdl_log *l) { return l->ndata ? l->data[l->ndata - 1].ms : 0; }
static int write_at(hdl_log *l, uint64_t ms, uint16_t id, const uint8_t *buf, uint32_t len) {
    hdl_record *r = find_record(l, id);
    if (!l->writable) return fail(E_STATE);
    if (!r) return fail(E_UNKNOWN_RECORD);
    if (!(r->flags & F_VARIABLE) && len != r->length) return fail(E_INVALID_ARG);
    insert_data(l, id, ms, buf, len);
    return 0;
}
/* stamped with the wall clock, as ms since the log's date */
int hdl_write(hdl_log *l, uint16_t id, const uint8_t *buf, uint32_t len) { return write_at(l, now_ms() - l->date, id, buf, len); }
/* stamped ms_offset after the latest record */
int hdl_write_user_stamped(hdl_log *l, uint16_t ms_offset, uint16_t id, const uint8_t *buf, uint32_t len) { return write_at(l, last_ms(l) + ms_offset, id, buf, len); }

void *hdl_add_record_type(hdl_log *l, uint16_t id, uint16_t length, uint32_t flags) {
    if (!l->writable || find_record(l, id)) { fail(l->writable ? E_INVALID_ARG : E_STATE); return NULL; }
    hdl_record *r = calloc(1, sizeof *r);
    r->id = id; r->length = length; r->flags = flags; r->ch = calloc(1, sizeof *r->ch);
    l->rec = realloc(l->rec, (l->nrec + 1) * sizeof *l->rec);
    l->rec[l->nrec++] = r;
    return r;
}
int hdl_add_record_encoding(hdl_record *r, uint32_t encoding) { r->encoding = encoding; return 0; }
int hdl_add_record_source(hdl_record *r, uint32_t product, uint64_t serial, uint32_t version, uint16_t htt) {
    r->product = product; r->serial = serial; r->version = version; r->htt = htt; return 0;
}
void *hdl_add_channel(hdl_record *r, uint32_t id, uint32_t size, uint8_t type, uint32_t flags) {
    hdl_channel *c = calloc(1, sizeof *c);
    c->id = id; c->size = size; c->type = type; c->flags = flags;
    r->ch = realloc(r->ch, (r->nch + 1) * sizeof *r->ch);
    r->ch[r->nch++] = c;
    return c;
}
int hdl_add_range(hdl_channel *c, float min, float max) { c->min = min; c->max = max; return 0; }
int hdl_add_channel_string(hdl_channel *c, uint32_t id, const char *s) { add_string(c, id, s, strlen(s)); return 0; }

/* annotation record payload: u16 record id | u16 channel id | bytes */
int hdl_annotate(hdl_log *l, uint16_t record_id, uint16_t channel_id, uint64_t rtc, const uint8_t *buf, uint16_t len) {
    if (!find_record(l, 0x8004) && !hdl_add_record_type(l, 0x8004, 0, F_VARIABLE)) return (int)hdl_errno;
    uint8_t *p = malloc(4u + len);
    p[0] = (uint8_t)record_id; p[1] = (uint8_t)(record_id >> 8); p[2] = (uint8_t)channel_id; p[3] = (uint8_t)(channel_id >> 8);
    memcpy(p + 4, buf, len);
    int e = write_at(l, rtc, 0x8004, p, 4u + len);
    free(p);
    return e;
}

/* appends (string id, note) to the string block held by record_id, in the string-stream layout
 * u32 id | u32 size incl. terminator | bytes | 0, ended by u32 0 | u32 0 */
int hdl_add_note(hdl_log *l, uint16_t record_id, uint32_t str_id, const char *note) {
    if (!find_record(l, record_id) && !hdl_add_record_type(l, record_id, 0, F_VARIABLE | F_UNIQUE)) return (int)hdl_errno;
    hdl_data *d = NULL;
    for (uint32_t i = 0; i < l->ndata && !d; i++) if (l->data[i].id == record_id) d = &l->data[i];
    if (!d) { int e = write_at(l, l->ndata ? l->data[0].ms : 0, record_id, NULL, 0); if (e) return e; return hdl_add_note(l, record_id, str_id, note); }
    obuf b = { 0 };
    uint32_t keep = d->len >= 8 ? d->len - 8 : d->len, n = (uint32_t)strlen(note);
    put(&b, d->data, keep);
    put_le(&b, str_id, 4); put_le(&b, n ? n + 1 : 0, 4);
    if (n) put(&b, note, n + 1);
    put_le(&b, 0, 8);
    free(d->data); d->data = b.p; d->len = (uint32_t)b.n;
    return 0;
}

int hdl_truncate_start(hdl_log *l, uint64_t start) {
    if (!l->writable) return fail(E_STATE);
    if (start > 0) drop_range(l, 0, start - 1);
    l->start = start; return 0;
}
int hdl_truncate_end(hdl_log *l, uint64_t end) {
    if (!l->writable) return fail(E_STATE);
    drop_range(l, end + 1, UINT64_MAX);
    l->end = end; return 0;
}
int hdl_set_zerotime_offset(hdl_log *l, uint32_t offset) { if (!l->writable) return fail(E_STATE); l->zero = offset; return 0; }

/* the stored start/end marks; a truncated log gives its data span and HdlUnexpectedEof */
int hdl_get_duration(hdl_log *l, uint64_t *start, uint64_t *end) {
    if (!l->truncated) { *start = l->start; *end = l->end; return 0; }
    if (!data_span(l, start, end)) *start = *end = 0;
    return fail(E_EOF);
}
