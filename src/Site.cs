using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace IndoorPositioningSystem
{
    /// <summary>
    /// The beacons of a site.
    /// </summary>
    public class SystemConfiguration
    {
        public List<Beacon> Beacons { get; set; } = new List<Beacon>();
    }

    /// <summary>
    /// A site: its beacons, the global position and rotation of its local frame, and its ping
    /// table. Saved and loaded as plain XML.
    /// </summary>
    public class Site : INotifyPropertyChanged
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Site));

        private List<List<byte>> pingTable;

        public Site() : this(VariantType.Generic)
        {
        }

        public Site(VariantType variant)
        {
            Variant = variant;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public VariantType Variant { get; set; }
        public SystemConfiguration SystemConfiguration { get; set; } = new SystemConfiguration();
        public double LatitudeRadians { get; set; }
        public double LongitudeRadians { get; set; }
        public double AltitudeMetres { get; set; }
        public double RotationAngleRadians { get; set; }

        /// <summary>
        /// One row per beacon used for ranging: its identifier, then the identifiers of the other
        /// ranging beacons, nearest first.
        /// </summary>
        public List<List<byte>> PingTable
        {
            get => pingTable;
            set
            {
                pingTable = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PingTable)));
            }
        }

        /// <summary>
        /// The file the site was loaded from or last saved to; null for a new site.
        /// </summary>
        [XmlIgnore]
        public string FileName { get; private set; }

        /// <summary>
        /// Throws when the file can't be read or holds no site.
        /// </summary>
        public static Site LoadConfigurationFile(string fileName)
        {
            using (var reader = new StreamReader(fileName))
            {
                var site = (Site)Serializer.Deserialize(reader);
                site.FileName = fileName;
                return site;
            }
        }

        internal void Save(string fileName)
        {
            File.WriteAllText(fileName, ToXml());
            FileName = fileName;
        }

        internal string ToXml()
        {
            using (var writer = new StringWriter())
            {
                Serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }

        internal void CalculatePingTable()
        {
            List<Beacon> ranging = SystemConfiguration.Beacons.Where(b => b.IsUsedForRanging).ToList();
            PingTable = ranging.Select(beacon => new[] { beacon.FriendlyIdentifier }
                .Concat(ranging.Where(other => other != beacon)
                    .OrderBy(other => Distance(beacon, other))
                    .Select(other => other.FriendlyIdentifier))
                .ToList()).ToList();
        }

        private static double Distance(Beacon a, Beacon b)
        {
            double x = a.XMetres - b.XMetres, y = a.YMetres - b.YMetres, z = a.UpMetres - b.UpMetres;
            return Math.Sqrt(x * x + y * y + z * z);
        }
    }
}
