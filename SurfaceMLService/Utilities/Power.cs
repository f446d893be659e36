namespace SurfaceMLService.Utilities
{
    public static class Power
    {
        /// <summary>
        /// Global user presence as stored by WindowsEventDataSource (the values of Win32API.USER_ACTIVITY_PRESENCE).
        /// </summary>
        public enum GlobalUserPresenceStates
        {
            /// <summary>
            /// Zero stands for a present user. The other presence values have no name here.
            /// </summary>
            UserPresent = 0,
        }
    }
}
