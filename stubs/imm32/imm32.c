/*
 * Stands in for Windows' imm32.dll on Mono/Linux, for the calls PowerGui's TextView makes on every
 * key (PowerGui.Text.ImeWin.SetIMEWindow). There is no Windows input method editor here, so no
 * window has an input context: ImmGetContext gives none, and the calls on a context fail.
 */
#include <stddef.h>

void *ImmGetContext(void *hwnd)
{
	return NULL;
}

int ImmSetCompositionWindow(void *himc, void *form)
{
	return 0;
}

int ImmSetCompositionFont(void *himc, void *logfont)
{
	return 0;
}

int ImmReleaseContext(void *hwnd, void *himc)
{
	return 0;
}
