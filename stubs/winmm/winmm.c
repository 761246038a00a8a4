/* Stand-in for Windows' winmm.dll: only timeBeginPeriod and timeEndPeriod, which ucClient
 * calls around every Sleep(1) of its socket loops. Linux timers need no period to be set,
 * so both calls only check the period: TIMERR_NOERROR (0), or TIMERR_NOCANDO (97) for 0.
 * Built by the client project into libwinmm.so beside Dornerel.API.Future.Client.dll. */
unsigned int timeBeginPeriod(unsigned int period) { return period == 0 ? 97 : 0; }
unsigned int timeEndPeriod(unsigned int period) { return period == 0 ? 97 : 0; }
