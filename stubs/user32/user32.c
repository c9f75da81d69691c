/* Stand-in for the two functions that LogView imports from Windows' user32.dll, which Mono on
 * Linux lacks. The build compiles it into libuser32.so beside the exe, where Mono finds it for
 * DllImport("user32.dll"). */

/* Redraw and scrolling are the window system's here: the message is taken and nothing done. */
int SendMessage(void *h_Wnd, int message, int wParam, int lParam)
{
    return 0;
}

/* No mouse button is held. */
short GetAsyncKeyState(int s32_VirtualKey)
{
    return 0;
}
