/*
 * Stand-in for the three Windows user32 calls common.NativeMethods declares (ShowScrollBar,
 * ShowWindow, SetForegroundWindow), for running under Mono on Linux; common.dll.config maps
 * "user32.dll" to this library. Windows draws those itself; here each call reports success.
 */
int ShowScrollBar(void *window, int bar, int show) { (void)window; (void)bar; (void)show; return 1; }
int ShowWindow(void *window, int command) { (void)window; (void)command; return 1; }
int SetForegroundWindow(void *window) { (void)window; return 1; }
