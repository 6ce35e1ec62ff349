/*
 * Writes the sample logs of 010_DatalogViewer/SampleLogs through the stand-in
 * datalog library's own write entry points. Run once by hand:
 *   gcc -O2 -o /tmp/make_samples make_samples.c PritatiaDatalog.c -lm && /tmp/make_samples <dir>
 */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

void *hdl_open(const char *path, uint32_t flags);
uint32_t hdl_close(void *l);
void *hdl_add_record_type(void *l, uint16_t id, uint16_t length, uint32_t flags);
int hdl_add_record_source(void *r, uint32_t product, uint64_t serial, uint32_t version, uint16_t htt);
void *hdl_add_channel(void *r, uint32_t id, uint32_t size, uint8_t type, uint32_t flags);
int hdl_add_range(void *c, float min, float max);
int hdl_add_channel_string(void *c, uint32_t id, const char *s);
int hdl_write_user_stamped(void *l, uint16_t ms_offset, uint16_t id, const uint8_t *buf, uint32_t len);
int hdl_add_note(void *l, uint16_t record_id, uint32_t str_id, const char *note);
int hdl_annotate(void *l, uint16_t record_id, uint16_t channel_id, uint64_t rtc, const uint8_t *buf, uint16_t len);

enum { NAME = 0x45, NOTES = 0x49, FORMAT = 0x4A, UNITS = 0x4B, U16 = 5, FLOAT = 11 };
enum { PRODUCT = 11 /* TerminatorX */, VERSION = 0x01040120 /* 1.4.12 */ };

static void channel(void *rec, uint32_t id, uint32_t size, uint8_t type, float min, float max, const char *name, const char *units, const char *fmt) {
    void *c = hdl_add_channel(rec, id, size, type, 0);
    hdl_add_range(c, min, max);
    hdl_add_channel_string(c, NAME, name);
    hdl_add_channel_string(c, UNITS, units);
    hdl_add_channel_string(c, FORMAT, fmt);
}

/* a run: idle, a pull to redline, back to idle; 10 Hz */
static int make(const char *path, uint64_t serial, int seconds, float peak, const char *notes) {
    void *l = hdl_open(path, 1);
    if (!l) return 1;
    hdl_add_record_source(hdl_add_record_type(l, 0x800D, 0, 2), PRODUCT, serial, VERSION, 3);
    hdl_add_record_type(l, 0x800E, 54, 2);
    void *rec = hdl_add_record_type(l, 1, 10, 0);
    hdl_add_record_source(rec, PRODUCT, serial, VERSION, 3);
    channel(rec, 2, 2, U16, 0, 8000, "RPM", "rpm", "0");
    channel(rec, 3, 4, FLOAT, 0, 300, "MAP", "kPa", "0.0");
    channel(rec, 4, 4, FLOAT, -40, 150, "Coolant Temp", "C", "0.0");

    uint8_t runinfo[54];
    memset(runinfo, 0, sizeof runinfo);
    hdl_write_user_stamped(l, 0, 0x800E, runinfo, sizeof runinfo);
    hdl_add_note(l, 0x8000, NOTES, notes);
    for (int i = 0; i < seconds * 10; i++) {
        float t = i / 10.0f, pull = t < 2 ? 0 : t < 2 + seconds / 2.0f ? (t - 2) / (seconds / 2.0f) : 0;
        uint16_t rpm = (uint16_t)(850 + (peak - 850) * pull + 15 * sinf(t * 7));
        float map = 32 + 68 * pull + 1.5f * sinf(t * 5), clt = 82 + 0.4f * t;
        uint8_t buf[10];
        memcpy(buf, &rpm, 2); memcpy(buf + 2, &map, 4); memcpy(buf + 6, &clt, 4);
        hdl_write_user_stamped(l, i ? 100 : 0, 1, buf, sizeof buf);
        if (i == 20) hdl_annotate(l, 1, 2, 2000, (const uint8_t *)"launch", 6);
    }
    return (int)hdl_close(l);
}

int main(int argc, char **argv) {
    char p[1024];
    const char *dir = argc > 1 ? argv[1] : ".";
    snprintf(p, sizeof p, "%s/Sample-Street-Pull.hdl", dir);
    int e = make(p, 100234, 10, 6200, "Street pull in 3rd gear, 93 octane, 24 C ambient.");
    snprintf(p, sizeof p, "%s/Sample-Dyno-Run.hdl", dir);
    e |= make(p, 100234, 12, 6800, "Dyno run after timing change: +2 deg at WOT.");
    return e;
}
