/* Stand-in for Shell32's SHChangeNotify, which this machine lacks. There is no Explorer to tell that
   file associations changed, so it does nothing. The build makes it libShell32.so, the library that
   Mono loads for [DllImport("Shell32.dll")]. */
int SHChangeNotify(int eventId, int flags, void *item1, void *item2)
{
    (void)eventId;
    (void)flags;
    (void)item1;
    (void)item2;
    return 0;
}
