namespace IndoorPositioningSystem.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The strings of Resources.resx, one property a key.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager => resourceManager ?? (resourceManager = new ResourceManager(typeof(Resources)));

        internal static CultureInfo Culture { get; set; }

        internal static string AccuracyMode => ResourceManager.GetString("AccuracyMode", Culture);
        internal static string Beacon => ResourceManager.GetString("Beacon", Culture);
        internal static string BeaconDisplay_HideAll => ResourceManager.GetString("BeaconDisplay_HideAll", Culture);
        internal static string BeaconDisplay_HideUnused => ResourceManager.GetString("BeaconDisplay_HideUnused", Culture);
        internal static string BeaconDisplay_ShowAll => ResourceManager.GetString("BeaconDisplay_ShowAll", Culture);
        internal static string BeaconsHaveChangedAutoCalculatePingTabeQuery => ResourceManager.GetString("BeaconsHaveChangedAutoCalculatePingTabeQuery", Culture);
        internal static string BlockBeaconDetection => ResourceManager.GetString("BlockBeaconDetection", Culture);
        internal static string Desktop => ResourceManager.GetString("Desktop", Culture);
        internal static string DisplayBeaconCoverageHighResolution => ResourceManager.GetString("DisplayBeaconCoverageHighResolution", Culture);
        internal static string DisplayBeaconCoverageLowResolution => ResourceManager.GetString("DisplayBeaconCoverageLowResolution", Culture);
        internal static string DisplayBeaconCoverageOff => ResourceManager.GetString("DisplayBeaconCoverageOff", Culture);
        internal static string Documents => ResourceManager.GetString("Documents", Culture);
        internal static string ElevationCorrection => ResourceManager.GetString("ElevationCorrection", Culture);
        internal static string Environment => ResourceManager.GetString("Environment", Culture);
        internal static string FailedToOpenComPort => ResourceManager.GetString("FailedToOpenComPort", Culture);
        internal static string File => ResourceManager.GetString("File", Culture);
        internal static string FileFilter => ResourceManager.GetString("FileFilter", Culture);
        internal static string FileNotFound => ResourceManager.GetString("FileNotFound", Culture);
        internal static string FormatError => ResourceManager.GetString("FormatError", Culture);
        internal static string KF_Disabled => ResourceManager.GetString("KF_Disabled", Culture);
        internal static string KF_LookingForImu => ResourceManager.GetString("KF_LookingForImu", Culture);
        internal static string KF_NoImuData => ResourceManager.GetString("KF_NoImuData", Culture);
        internal static string KF_ReadyForMotion => ResourceManager.GetString("KF_ReadyForMotion", Culture);
        internal static string KF_ResetStartup => ResourceManager.GetString("KF_ResetStartup", Culture);
        internal static string KF_Running => ResourceManager.GetString("KF_Running", Culture);
        internal static string KF_Starting => ResourceManager.GetString("KF_Starting", Culture);
        internal static string KF_StaticInitialisation => ResourceManager.GetString("KF_StaticInitialisation", Culture);
        internal static string KF_Unknown => ResourceManager.GetString("KF_Unknown", Culture);
        internal static string KF_WaitingForVips => ResourceManager.GetString("KF_WaitingForVips", Culture);
        internal static string KF_ZuptActive => ResourceManager.GetString("KF_ZuptActive", Culture);
        internal static string KalmanFilter => ResourceManager.GetString("KalmanFilter", Culture);
        internal static string LogFileFilter => ResourceManager.GetString("LogFileFilter", Culture);
        internal static string Map => ResourceManager.GetString("Map", Culture);
        internal static string Mode => ResourceManager.GetString("Mode", Culture);
        internal static string NewUniversal => ResourceManager.GetString("NewUniversal", Culture);
        internal static string NmeaGga => ResourceManager.GetString("NmeaGga", Culture);
        internal static string NoData => ResourceManager.GetString("NoData", Culture);
        internal static string NotChecked => ResourceManager.GetString("NotChecked", Culture);
        internal static string Origin => ResourceManager.GetString("Origin", Culture);
        internal static string PingTable => ResourceManager.GetString("PingTable", Culture);
        internal static string PositionOutput => ResourceManager.GetString("PositionOutput", Culture);
        internal static string Recent => ResourceManager.GetString("Recent", Culture);
        internal static string RotationAngle => ResourceManager.GetString("RotationAngle", Culture);
        internal static string Site => ResourceManager.GetString("Site", Culture);
        internal static string SiteModifiedQuery => ResourceManager.GetString("SiteModifiedQuery", Culture);
        internal static string SmoothingFilterOrder_Fourth => ResourceManager.GetString("SmoothingFilterOrder_Fourth", Culture);
        internal static string SmoothingFilterOrder_Off => ResourceManager.GetString("SmoothingFilterOrder_Off", Culture);
        internal static string SmoothingFilterOrder_Second => ResourceManager.GetString("SmoothingFilterOrder_Second", Culture);
        internal static string SmoothingFilterOrder_Sixth => ResourceManager.GetString("SmoothingFilterOrder_Sixth", Culture);
        internal static string StudioLedMode => ResourceManager.GetString("StudioLedMode", Culture);
        internal static string Unknown_Beacon => ResourceManager.GetString("Unknown_Beacon", Culture);
        internal static string Unknown_Rover => ResourceManager.GetString("Unknown_Rover", Culture);
        internal static string Unknown_Type => ResourceManager.GetString("Unknown_Type", Culture);
        internal static string Upload => ResourceManager.GetString("Upload", Culture);
        internal static string UwbOnlyVips => ResourceManager.GetString("UwbOnlyVips", Culture);
        internal static string VB3iMoCap => ResourceManager.GetString("VB3iMoCap", Culture);
        internal static string VIPS_Beacon => ResourceManager.GetString("VIPS_Beacon", Culture);
        internal static string VIPS_Rover => ResourceManager.GetString("VIPS_Rover", Culture);
        internal static string VipsKfDebug => ResourceManager.GetString("VipsKfDebug", Culture);
        internal static string VipsMoCapGlobal => ResourceManager.GetString("VipsMoCapGlobal", Culture);
        internal static string VipsMoCapLocal => ResourceManager.GetString("VipsMoCapLocal", Culture);
        internal static string WaitingForData => ResourceManager.GetString("WaitingForData", Culture);
    }
}
