namespace BannerlordCoopServer.Tui
{
    /// <summary>
    /// One player as shown in the roster pane.
    /// </summary>
    internal struct PlayerInfo
    {
        /// <summary>
        /// Id, Name and State form the roster row "#Id Name  (State)".
        /// </summary>
        public int Id;
        public string Name;
        public string State;
        public string Addr;
    }
}
