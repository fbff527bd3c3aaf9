namespace Coop.Naval.PortScreen.Data
{
    /// <summary>
    /// The four port screen modes. The values travel on the wire, so keep their order.
    /// </summary>
    public enum PortScreenMode
    {
        Trade,
        Loot,
        ManageFleet,
        ManageOtherFleet,
    }
}
