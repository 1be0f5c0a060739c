/*
 * Stands in for Windows' user32.dll on Mono/Linux, for the calls PowerGui makes to measure on the
 * screen: GetDC(NULL) and ReleaseDC (PowerGui.Utils.User32, used by ScreenGraphics, DpiConverter
 * and DocExchange.ToImage).
 *
 * A device context here is what Mono's System.Drawing takes as one: a GDI+ graphics of libgdiplus,
 * here on a one pixel bitmap of its own, so Graphics.FromHdc measures with libgdiplus' resolution.
 */
#include <stddef.h>

typedef void *GpBitmap;
typedef void *GpGraphics;

extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, GpBitmap *bitmap);
extern int GdipGetImageGraphicsContext(GpBitmap image, GpGraphics *graphics);
extern int GdipDeleteGraphics(GpGraphics graphics);
extern int GdipDisposeImage(GpBitmap image);

typedef struct {
	unsigned int GdiplusVersion;
	void *DebugEventCallback;
	int SuppressBackgroundThread;
	int SuppressExternalCodecs;
} GdiplusStartupInput;
extern int GdiplusStartup(unsigned long *token, const GdiplusStartupInput *input, void *output);

#define PixelFormat32bppARGB 0x26200A
#define MAX_DCS 64

/* The contexts handed out and not yet released, with the bitmap each draws on. */
static struct { GpGraphics graphics; GpBitmap bitmap; } dcs[MAX_DCS];

void *GetDC(void *hwnd)
{
	static int started;
	int i;
	/* The program may ask before System.Drawing has started libgdiplus. */
	if (!started) {
		GdiplusStartupInput input = { 1, NULL, 0, 0 };
		unsigned long token;
		GdiplusStartup(&token, &input, NULL);
		started = 1;
	}
	for (i = 0; i < MAX_DCS; i++) {
		if (dcs[i].graphics == NULL) {
			if (GdipCreateBitmapFromScan0(1, 1, 0, PixelFormat32bppARGB, NULL, &dcs[i].bitmap) != 0)
				return NULL;
			if (GdipGetImageGraphicsContext(dcs[i].bitmap, &dcs[i].graphics) != 0) {
				GdipDisposeImage(dcs[i].bitmap);
				dcs[i].graphics = NULL;
				return NULL;
			}
			return dcs[i].graphics;
		}
	}
	return NULL;
}

int ReleaseDC(void *hwnd, void *hdc)
{
	int i;
	for (i = 0; i < MAX_DCS; i++) {
		if (hdc != NULL && dcs[i].graphics == hdc) {
			GdipDeleteGraphics(dcs[i].graphics);
			GdipDisposeImage(dcs[i].bitmap);
			dcs[i].graphics = NULL;
			return 1;
		}
	}
	return 0;
}
