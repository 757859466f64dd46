namespace IndoorPositioningSystem
{
    /// <summary>
    /// The state of a beacon, shown as a colour on the Beacon page and the Map page.
    /// </summary>
    public enum BeaconStatus
    {
        BeaconNotSet,
        BeaconConfigured,
        Configuring,
        Error
    }
}
