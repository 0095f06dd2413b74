/*
 * A stand-in for jg7to.dll, the link to a GPS device on a serial port, on a host that has neither:
 * the device's memory is a text file named by the environment variable JG7TO_DEVICE (its format is
 * in the README). g7to_i reads the waypoints and track points asked for, whatever the port; the
 * getters fill FrmGPSDownload's RECORD (packed, fixed ANSI strings); g7to_minmax gives the bounds of
 * what was read; g7to_lasterror is non-zero when no device answered (variable unset, file missing)
 * or its memory held a line that is no record. What it reports goes into the two text boxes whose
 * windows g7to_i is given, through Mono's embedding API (the mono executable exports those symbols).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include <time.h>
#include <mono/metadata/image.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>
#include <mono/metadata/appdomain.h>

#define ERR_NONE     0
#define ERR_NODEVICE 1
#define ERR_RECORD   2

/* FrmGPSDownload.RECORD as marshaled: sequential, Pack = 1, ByValTStr sizes with the NUL. */
#pragma pack(push, 1)
typedef struct {
	char type;             /* 0 waypoint, 1 track point, 'N' first point of a segment */
	char ident[41];
	char ns;
	double la;
	char ew;
	double lo;
	int monthn;
	char day_week[4];
	char datetime[26];
	int dayofmonth;
	int year;
	int ht;
	int mt;
	int st;
	int dla;
	int mla;
	int dlo;
	int mlo;
	int tnthsla;
	int tnthslo;
	double minla;
	double minlo;
	double secla;
	double seclo;
	float ProxDist;
	short icon_smbl;
	short icon_dspl;
	unsigned char color;
	char topclass;
	unsigned char status;
	char subclass[13];
	int alt;
	int dpth;
	char state[3];
	char cc[3];
	char name[31];
	char comment[51];
	char facility[31];
	char city[25];
	char addr[51];
	char cross_road[51];
	float altitude;
} RECORD;
#pragma pack(pop)

typedef struct {
	RECORD *rec;
	int count;
	int size;
} RECORDS;

static RECORDS waypoints, trackpoints;
static int lasterror;

/* Appends text to the text box of that window, as the program's own worker thread writes to it. */
static void report(intptr_t hWnd, const char *text)
{
	MonoImage *swf = mono_image_loaded("System.Windows.Forms");
	MonoClass *control, *textbox;
	MonoObject *exc = NULL, *box;
	void *from[] = { &hWnd }, *append[1];

	if (!hWnd || !swf)
		return;
	control = mono_class_from_name(swf, "System.Windows.Forms", "Control");
	textbox = mono_class_from_name(swf, "System.Windows.Forms", "TextBoxBase");
	box = mono_runtime_invoke(mono_class_get_method_from_name(control, "FromHandle", 1), NULL, from, &exc);
	if (exc || !box)
		return;
	append[0] = mono_string_new(mono_domain_get(), text);
	mono_runtime_invoke(mono_class_get_method_from_name(textbox, "AppendText", 1), box, append, &exc);
}

static RECORD *add(RECORDS *list)
{
	if (list->count == list->size) {
		list->size = list->size ? list->size * 2 : 64;
		list->rec = realloc(list->rec, list->size * sizeof(RECORD));
	}
	return &list->rec[list->count++];
}

/* Whole degrees, whole and decimal minutes, thousandths of a minute and seconds of one coordinate. */
static void degrees(double value, int *d, int *m, int *thousandths, double *minutes, double *seconds)
{
	double a = fabs(value);

	*d = (int)a;
	*minutes = (a - *d) * 60.0;
	*m = (int)*minutes;
	*thousandths = (int)((*minutes - *m) * 1000.0 + 0.5);
	*seconds = (*minutes - *m) * 60.0;
}

/* Fills the position, time and height of a record from "yyyy-mm-dd hh:mm:ss lat lon altitude"; 0 when
 * the text holds no such record. *rest is set to what follows the altitude. */
static int fill(RECORD *r, const char *text, const char **rest)
{
	static const char *days[] = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
	static const char *months[] = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
	struct tm tm;
	time_t t;
	float altitude;
	int n = 0;

	if (sscanf(text, "%d-%d-%d %d:%d:%d %lf %lf %f %n", &r->year, &r->monthn, &r->dayofmonth,
		&r->ht, &r->mt, &r->st, &r->la, &r->lo, &altitude, &n) < 9 || n == 0)
		return 0;
	if (r->monthn < 1 || r->monthn > 12)
		return 0;
	*rest = text + n;
	memset(&tm, 0, sizeof(tm));
	tm.tm_year = r->year - 1900;
	tm.tm_mon = r->monthn - 1;
	tm.tm_mday = r->dayofmonth;
	tm.tm_hour = r->ht;
	tm.tm_min = r->mt;
	tm.tm_sec = r->st;
	t = timegm(&tm);
	gmtime_r(&t, &tm);
	strcpy(r->day_week, days[tm.tm_wday]);
	snprintf(r->datetime, sizeof(r->datetime), "%s %s %02d %02d:%02d:%02d %04d", days[tm.tm_wday],
		months[r->monthn - 1], r->dayofmonth, r->ht, r->mt, r->st, r->year);
	r->ns = r->la < 0 ? 'S' : 'N';
	r->ew = r->lo < 0 ? 'W' : 'E';
	degrees(r->la, &r->dla, &r->mla, &r->tnthsla, &r->minla, &r->secla);
	degrees(r->lo, &r->dlo, &r->mlo, &r->tnthslo, &r->minlo, &r->seclo);
	r->altitude = altitude;
	r->alt = (int)lround(altitude / 0.3048);
	r->status = 1;
	return 1;
}

/* Copies a name into a fixed string, cut to its size. */
static void copy(char *to, size_t size, const char *from)
{
	snprintf(to, size, "%s", from);
}

/*
 * Reads the device's memory: the waypoints when bWaypoints, the track points when bTracks. Routes
 * are not kept in the device file, so bRoutes reads nothing. The port only names the device in what
 * is reported.
 */
void g7to_i(int nComPort, int bWaypoints, int bTracks, int bRoutes, intptr_t hWndStdout, intptr_t hWndStderr)
{
	const char *path = getenv("JG7TO_DEVICE");
	char line[512], track[51] = "", msg[600];
	int segment = 1, number = 0;
	FILE *f;

	waypoints.count = trackpoints.count = 0;
	lasterror = ERR_NONE;
	f = path && *path ? fopen(path, "r") : NULL;
	if (!f) {
		lasterror = ERR_NODEVICE;
		snprintf(msg, sizeof(msg), "COM%d: no GPS device answers.\n", nComPort);
		report(hWndStderr, msg);
		return;
	}
	while (fgets(line, sizeof(line), f)) {
		char word[16] = "";
		const char *rest = line;
		int n = 0;

		number++;
		line[strcspn(line, "\r\n")] = 0;
		if (sscanf(line, "%15s %n", word, &n) < 1 || word[0] == '#')
			continue;
		if (!strcmp(word, "track")) {
			copy(track, sizeof(track), line + n);
			segment = 1;
		} else if (!strcmp(word, "segment")) {
			segment = 1;
		} else if (!strcmp(word, "waypoint") || !strcmp(word, "point")) {
			RECORD r;
			int point = word[0] == 'p';

			memset(&r, 0, sizeof(r));
			if (!fill(&r, line + n, &rest) || (!point && !*rest)) {
				lasterror = ERR_RECORD;
				break;
			}
			if (point && bTracks) {
				r.type = segment ? 'N' : 1;
				copy(r.comment, sizeof(r.comment), track);
				*add(&trackpoints) = r;
			} else if (!point && bWaypoints) {
				r.type = 0;
				copy(r.ident, sizeof(r.ident), rest);
				copy(r.name, sizeof(r.name), rest);
				*add(&waypoints) = r;
			}
			if (point)
				segment = 0;
		} else {
			lasterror = ERR_RECORD;
			break;
		}
	}
	fclose(f);
	if (lasterror) {
		waypoints.count = trackpoints.count = 0;
		snprintf(msg, sizeof(msg), "COM%d: the device sent a record it cannot read (line %d of %s).\n", nComPort, number, path);
		report(hWndStderr, msg);
		return;
	}
	snprintf(msg, sizeof(msg), "%d waypoints, %d track points", waypoints.count, trackpoints.count);
	report(hWndStdout, msg);
}

int g7to_waypoints(void)
{
	return waypoints.count;
}

int g7to_trackpoints(void)
{
	return trackpoints.count;
}

/* nWaypoint counts from 1; NULL, and rec left as it was, outside the waypoints read. */
RECORD *g7to_getwaypoint(int nWaypoint, RECORD *rec)
{
	if (nWaypoint < 1 || nWaypoint > waypoints.count)
		return NULL;
	*rec = waypoints.rec[nWaypoint - 1];
	return rec;
}

RECORD *g7to_gettrackpoint(int nTrackpoint, RECORD *rec)
{
	if (nTrackpoint < 1 || nTrackpoint > trackpoints.count)
		return NULL;
	*rec = trackpoints.rec[nTrackpoint - 1];
	return rec;
}

int g7to_lasterror(void)
{
	return lasterror;
}

/* The bounds of the waypoints and track points read; returns how many points they hold, and leaves
 * the values as they were when there are none. */
int g7to_minmax(double *minlat, double *maxlat, double *minlon, double *maxlon)
{
	RECORDS *lists[] = { &waypoints, &trackpoints };
	int i, j, n = 0;

	for (i = 0; i < 2; i++) {
		for (j = 0; j < lists[i]->count; j++, n++) {
			RECORD *r = &lists[i]->rec[j];
			if (!n || r->la < *minlat)
				*minlat = r->la;
			if (!n || r->la > *maxlat)
				*maxlat = r->la;
			if (!n || r->lo < *minlon)
				*minlon = r->lo;
			if (!n || r->lo > *maxlon)
				*maxlon = r->lo;
		}
	}
	return n;
}
