/*
 * Defines a point with a heading and a millisecond timestamp, plus the payload structs that view
 * models pass to each other through the MVVM Light Messenger. Several payloads carry a delegate,
 * and a result comes back to the sender only if the receiver invokes it; FilesViewModel and
 * NavigationViewModel depend on this. Outside code cannot change these structs after construction,
 * except through the public fields OnFileLoad, ShowSaveDialog and RequestBeaconConfiguration.
 */
using System;
using Racelogic.Core;
using IndoorPositioningSystem.Properties;
using System.Runtime.InteropServices;

namespace IndoorPositioningSystem.ViewModels
{
    // VIPSPoint is a way of storing a position and the time specified when it is established
    public class VIPSPoint
    {
        public PointF Point
        {
            get; private set;
        }

        public float Heading
        {
            get; private set;
        }

        public int timeMS
        {
            get; private set;
        }

        // returns the time different between 'now' and the point time as a nonnegative float (in seconds)
        public float ageSeconds(int timeNowMS)
        {
            int timediff = timeNowMS - this.timeMS;

            // In case times have wrapped around midnight, and we don't have GPS time
            if (timediff < 0) timediff += 86400000;

            // Example: a point stamped at 86399000 ms and read at 1000 ms gives a difference of
            // -86398000. The wrap adds 86400000 to give 2000 ms, so the method returns 2.0 s.
            return timediff / 1000.0f;
        }

        /// <summary>
        /// This constructor and the others without a time argument leave timeMS at 0, so ageSeconds
        /// then measures from time zero.
        /// </summary>
        internal VIPSPoint(float x, float y)
        {
            Point   = new PointF(x, y);
            Heading = 0.0f;
            timeMS  = 0;
        }

        internal VIPSPoint(float x, float y, float heading)
        {
            Point   = new PointF(x, y);
            Heading = heading;
            timeMS  = 0;
        }

        internal VIPSPoint(float x, float y, float heading, int time)
        {
            Point   = new PointF(x, y);
            Heading = heading;
            timeMS  = time;
        }

        internal VIPSPoint()
        {
            Point   = new PointF(0.0f, 0.0f);
            Heading = 0.0f;
            timeMS  = 0;
        }
    }

    public struct CheckSiteNotModifiedMessageParam
    {
        public Action<string> OnFileLoad;
        public string FileToLoad { get; private set; }
        public bool CloseWhenFinished { get; private set; }

        /// <summary>
        /// FilesViewModel sends this with the path to open and OnFileSelected. When starting a new
        /// site it sends an empty path and OnCreateNewSite. CloseWhenFinished defaults to false.
        /// </summary>
        public CheckSiteNotModifiedMessageParam(string fileToLoad, Action<string> onFileLoad, bool closeWhenFinished = false)
        {
            FileToLoad = fileToLoad;
            OnFileLoad = onFileLoad;
            CloseWhenFinished = closeWhenFinished;
        }
    }

    public struct FileBrowseMessageParam
    {
        public string InitialFolder { get; private set; }
        public string Filter { get; private set; }
        public Action<string> OnFileSelected { get; private set; }
        public bool ShowSaveDialog;
        public FileType FileToLoad { get; private set; }

        /// <summary>
        /// FilesViewModel's browse command passes the user's Personal folder, the resource file
        /// filter and OnFileSelected. It keeps the defaults, which give an open dialog for a Site
        /// file.
        /// </summary>
        public FileBrowseMessageParam(string initialFolder, string filter, Action<string> onFileSelected, bool isSave = false, FileType fileType = FileType.Site)
        {
            InitialFolder = initialFolder;
            Filter = filter;
            OnFileSelected = onFileSelected;
            ShowSaveDialog = isSave;
            FileToLoad = fileType;
        }
    }

    public struct LoadBeaconFileMessageParam
    {
        public Action<string> OnFileSelected { get; private set; }
        public string FileName { get; private set; }

        public LoadBeaconFileMessageParam(string fileName, Action<string> onFileSelected)
        {
            FileName = fileName;
            OnFileSelected = onFileSelected;
        }
    }

    public struct ShowWarningParam
    {
        public string Message { get; private set; }

        public ShowWarningParam(string message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// The receiver asks the question and calls OnAnswer with true for yes.
    /// </summary>
    public struct YesNoQueryMessageParam
    {
        public string Question { get; private set; }
        public Action<bool> OnAnswer { get; private set; }

        public YesNoQueryMessageParam(string question, Action<bool> onAnswer)
        {
            Question = question;
            OnAnswer = onAnswer;
        }
    }

    /// <summary>
    /// The receiver answers through OnAnswer, within Send, whether the site can be saved that way.
    /// </summary>
    public struct CanSaveSiteMessageParam
    {
        /// <summary>
        /// If no receiver calls OnAnswer, the result captured in FilesViewModel stays false and its
        /// save commands stay disabled.
        /// </summary>
        public bool IsSaveAs { get; private set; }
        public Action<bool> OnAnswer { get; private set; }

        public CanSaveSiteMessageParam(bool isSaveAs, Action<bool> onAnswer)
        {
            IsSaveAs = isSaveAs;
            OnAnswer = onAnswer;
        }
    }

    public struct SaveSiteMessageParam
    {
        /// <summary>
        /// FilesViewModel sets this to true for Save As. It also sets it to true for plain Save
        /// when the site cannot be saved in place.
        /// </summary>
        public bool SaveAs { get; private set; }

        public SaveSiteMessageParam(bool saveAs)
        {
            SaveAs = saveAs;
        }
    }

    /// <summary>
    /// Carries no data, so sending an instance is itself the request. NavigationViewModel sends one
    /// when the user agrees to recalculate the ping table.
    /// </summary>
    public struct CalculatePingTableParam
    {
    }

    public struct RequestCurrentBeaconConfigurationMessageParam
    {
        /// <summary>
        /// NavigationViewModel supplies OnEnterBeaconView here to snapshot the beacons, or
        /// OnLeaveBeaconView to compare the beacons against that snapshot.
        /// </summary>
        public Action<Beacon[]> RequestBeaconConfiguration;

        public RequestCurrentBeaconConfigurationMessageParam(Action<Beacon[]> onRequestBeaconConfiguration)
        {
            RequestBeaconConfiguration = onRequestBeaconConfiguration;
        }
    }
}
