/*
 * Stand-in for Windows' kernel32: FileTimeToSystemTime and SystemTimeToFileTime, the two time
 * conversions DateUtil imports, for Linux. Mono maps kernel32.dll to this library through the
 * dllmap in the program's config; Windows uses its own kernel32.
 * FILETIME is 100 ns ticks since 1601-01-01 UTC in two 32-bit halves.
 */
#include <stdint.h>

typedef struct { uint32_t low, high; } FILETIME;
typedef struct {
	uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

#define TICKS_PER_MS 10000LL
#define MS_PER_DAY 86400000LL

/* days from 1601-01-01 to the given date of the proleptic Gregorian calendar */
static int64_t days_from_civil(int64_t y, int64_t m, int64_t d)
{
	y -= m <= 2;
	int64_t era = (y >= 0 ? y : y - 399) / 400;
	int64_t yoe = y - era * 400;
	int64_t doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
	int64_t doe = yoe * 365 + yoe / 4 - yoe / 100 + doy;
	return era * 146097 + doe - 584694;
}

static int is_leap(int y)
{
	return (y % 4 == 0 && y % 100 != 0) || y % 400 == 0;
}

int FileTimeToSystemTime(const FILETIME *ft, SYSTEMTIME *st)
{
	uint64_t ticks = ((uint64_t)ft->high << 32) | ft->low;
	if (ticks > INT64_MAX)
		return 0;
	int64_t ms = (int64_t)(ticks / TICKS_PER_MS);
	int64_t days = ms / MS_PER_DAY, rest = ms % MS_PER_DAY;
	/* civil_from_days, shifted to count from 1601-01-01 (a Monday) */
	int64_t z = days + 584694;
	int64_t era = z / 146097;
	int64_t doe = z - era * 146097;
	int64_t yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
	int64_t doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
	int64_t mp = (5 * doy + 2) / 153;
	int64_t d = doy - (153 * mp + 2) / 5 + 1;
	int64_t m = mp < 10 ? mp + 3 : mp - 9;
	st->wYear = (uint16_t)(yoe + era * 400 + (m <= 2));
	st->wMonth = (uint16_t)m;
	st->wDay = (uint16_t)d;
	st->wDayOfWeek = (uint16_t)((days + 1) % 7);
	st->wHour = (uint16_t)(rest / 3600000);
	st->wMinute = (uint16_t)(rest / 60000 % 60);
	st->wSecond = (uint16_t)(rest / 1000 % 60);
	st->wMilliseconds = (uint16_t)(rest % 1000);
	return 1;
}

int SystemTimeToFileTime(const SYSTEMTIME *st, FILETIME *ft)
{
	static const int month_days[] = {31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31};
	if (st->wYear < 1601 || st->wYear > 30827 || st->wMonth < 1 || st->wMonth > 12 || st->wDay < 1
		|| st->wDay > month_days[st->wMonth - 1] + (st->wMonth == 2 && is_leap(st->wYear))
		|| st->wHour > 23 || st->wMinute > 59 || st->wSecond > 59 || st->wMilliseconds > 999)
		return 0;
	int64_t ms = days_from_civil(st->wYear, st->wMonth, st->wDay) * MS_PER_DAY
		+ st->wHour * 3600000LL + st->wMinute * 60000LL + st->wSecond * 1000LL + st->wMilliseconds;
	uint64_t ticks = (uint64_t)ms * TICKS_PER_MS;
	ft->low = (uint32_t)ticks;
	ft->high = (uint32_t)(ticks >> 32);
	return 1;
}
