namespace IndoorPositioningSystem
{
    /// <summary>
    /// The kind of system a site is made for.
    /// </summary>
    public enum VariantType
    {
        Generic
    }
}
