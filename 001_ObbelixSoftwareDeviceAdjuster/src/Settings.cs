/*
 * Holds the local application settings, which are read from and written to one XML file at the
 * default settings path under a LocalSettings root element. The settings fall into behavior,
 * connection and page sections. The page section keeps lists of Guid ids for the current and
 * archive pages. Load starts from a fresh default object, and Save writes the current instance
 * back to the same path.
 */
namespace Obbelix.Software.DeviceAdjuster {
    [System.Xml.Serialization.XmlRoot("LocalSettings")]
    sealed class Settings {
        [System.Xml.Serialization.XmlElement()]
        public readonly BehaviorInfo Behavior = new();

        [System.Xml.Serialization.XmlElement()]
        public readonly ConnectionInfo Connection = new();

        [System.Xml.Serialization.XmlElement()]
        public readonly PagesInfo Pages = new();

        public sealed class BehaviorInfo {
            [System.Xml.Serialization.XmlAttribute()]
            public bool AutoIdentifyDevice { get; set; }
        }

        /// <summary>
        /// Holds the link kind, the COM port, and the TCP host and port, all as XML attributes. A
        /// new object has a null port name, a null host and port zero.
        /// </summary>
        public sealed class ConnectionInfo {
            [System.Xml.Serialization.XmlAttribute()]
            public Model.LinkKind Kind { get; set; }

            [System.Xml.Serialization.XmlAttribute()]
            public bool AutoConnect { get; set; }

            [System.Xml.Serialization.XmlAttribute()]
            public bool SlowLink { get; set; }

            [System.Xml.Serialization.XmlAttribute()]
            public string ComPort { get; set; }

            [System.Xml.Serialization.XmlAttribute()]
            public string TcpHost { get; set; }

            [System.Xml.Serialization.XmlAttribute()]
            public int TcpPort { get; set; }
        }

        public sealed class PagesInfo {
            [System.Xml.Serialization.XmlElement()]
            public readonly CurrentsInfo Currents = new();

            [System.Xml.Serialization.XmlElement()]
            public readonly ArchivesInfo Archives = new();

            public sealed class CurrentsInfo {
                /// <summary>
                /// Serialized as an array element with one Id entry per Guid. The list is empty on
                /// a new object.
                /// </summary>
                [System.Xml.Serialization.XmlArray()]
                [System.Xml.Serialization.XmlArrayItem("Id")]
                public readonly System.Collections.Generic.List<System.Guid> DeselectedParams = new();
            }

            public sealed class ArchivesInfo {
                [System.Xml.Serialization.XmlArray()]
                [System.Xml.Serialization.XmlArrayItem("Id")]
                public readonly System.Collections.Generic.List<System.Guid> DeselectedParams = new();
            }
        }

        public static Settings Load() {
            // The fresh instance supplies the defaults and is the object the loader fills.
            var result = new Settings();
            // The as cast gives null when the loader returns null or a non-Settings object.
            // Elsewhere, a null loader result marks a failed load.
            return Obbelix.Helpers.XmlStorage.LoadFromXmlFile(result, Obbelix.Helpers.PathHelper.DefaultSettingsFilePath) as Settings;
        }

        public bool Save() {
            // Returns the success flag reported by the storage helper.
            return Obbelix.Helpers.XmlStorage.SaveToXmlFile(this, Obbelix.Helpers.PathHelper.DefaultSettingsFilePath);
        }
    }
}
