namespace IndoorPositioningSystem
{
    /// <summary>
    /// A beacon of the site, placed in the site's local frame in metres.
    /// </summary>
    public class Beacon
    {
        public byte FriendlyIdentifier { get; set; }
        public double XMetres { get; set; }
        public double YMetres { get; set; }
        public double UpMetres { get; set; }
        public bool IsUsedForRanging { get; set; } = true;
        public BeaconStatus Status { get; set; }

        public Beacon Clone()
        {
            return (Beacon)MemberwiseClone();
        }
    }
}
