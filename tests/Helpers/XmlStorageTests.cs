/*
 * Round-trips objects through the XML storage helpers. A tree of nodes is saved whole to a
 * document, stream or file and loaded back with derived types, nullable and enum values intact.
 * Settings objects are saved member by member into one element. Node carries a Note attribute
 * through the IXmlStorageObject hooks. A foreign root, broken markup or a missing file gives null,
 * while an unknown InstanceType makes a document load throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Obbelix.Helpers;
using Xunit;

namespace Obbelix.Tests.Helpers
{
    public class XmlStorageTests
    {
        public enum Kind { Meter, Modem }

        [Flags]
        public enum Rights { None = 0, Read = 1, Write = 2 }

        /// <summary>Settings saved member by member, as the views' settings are.</summary>
        public class Settings
        {
            /// <summary>
            /// Fixed length three, so the member test can check that an empty middle entry keeps
            /// its position.
            /// </summary>
            public string[] Names = new string[3];
            public Rights Rights;
        }

        /// <summary>
        /// Adds only a const and a static field, which member saving and loading must pass over
        /// without harm.
        /// </summary>
        public sealed class VersionedSettings : Settings
        {
            public const int Version = 2;
            public static readonly string Prefix = "obx";
        }

        [XmlRoot("Tree")]
        public class Node : IXmlStorageObject
        {
            [XmlAttribute("Caption")]
            public string Caption { get; set; }

            [XmlElement("Id")]
            public Guid Id { get; set; }

            [XmlArray("Childs")]
            [XmlArrayItem("Node")]
            public List<Node> Childs { get; } = new List<Node>();

            /// <summary>
            /// A field with no XML attributes; the two hooks below write and read it as the
            /// element's Note attribute.
            /// </summary>
            public string Note;

            void IXmlStorageObject.LoadFromXmlElementNotify(XmlElement element) => Note = element.GetAttribute("Note");

            void IXmlStorageObject.SaveToXmlElementNotify(XmlElement element) => element.SetAttribute("Note", Note);
        }

        public sealed class DeviceNode : Node
        {
            [XmlElement("Kind")]
            public Kind Kind { get; set; }

            [XmlElement("Address")]
            public uint? Address { get; set; }

            [XmlElement("Period")]
            public double Period { get; set; }
        }

        /// <summary>
        /// Builds a root, a group with a non-ASCII caption, and two DeviceNodes. One has every
        /// value set and a Note; the other has a null Address and Kind left at its default.
        /// </summary>
        static Node Tree()
        {
            var root = new Node { Caption = "Root", Id = Guid.NewGuid(), Note = "root" };
            var group = new Node { Caption = "Группа", Id = Guid.NewGuid() };
            group.Childs.Add(new DeviceNode { Caption = "Meter", Kind = Kind.Modem, Address = 12345678, Period = 0.5, Note = "dev" });
            group.Childs.Add(new DeviceNode { Caption = "NoAddress", Address = null });
            root.Childs.Add(group);
            return root;
        }

        static Node SaveAndLoad(Node tree)
        {
            using (var stream = new MemoryStream())
            {
                var document = new XmlDocument();
                tree.SaveToXmlDocument(document);
                document.Save(stream);
                // Save left the stream at its end, so it is rewound for the load to read from the
                // first byte.
                stream.Position = 0;
                return (Node)new Node().LoadFromXmlStream(stream);
            }
        }

        [Fact]
        public void ObjectTreeComesBackWithDerivedNodesAndValues()
        {
            var tree = Tree();
            var loaded = SaveAndLoad(tree);

            Assert.Equal("Root", loaded.Caption);
            Assert.Equal(tree.Id, loaded.Id);
            Assert.Equal("root", loaded.Note);
            var group = Assert.Single(loaded.Childs);
            Assert.Equal("Группа", group.Caption);
            Assert.Equal(2, group.Childs.Count);

            // DeviceNodes come back as their own type inside the base-typed Childs list, with
            // their Note restored by the hooks.
            var meter = Assert.IsType<DeviceNode>(group.Childs[0]);
            Assert.Equal("Meter", meter.Caption);
            Assert.Equal(Kind.Modem, meter.Kind);
            Assert.Equal(12345678u, meter.Address);
            Assert.Equal(0.5, meter.Period);
            Assert.Equal("dev", meter.Note);

            var other = Assert.IsType<DeviceNode>(group.Childs[1]);
            Assert.Null(other.Address);
            // Kind was never set on this node, so Meter, the enum's zero value, must survive the
            // trip.
            Assert.Equal(Kind.Meter, other.Kind);
        }

        [Fact]
        public void FileRoundTripAndForeignOrBrokenFilesGiveNull()
        {
            // The file sits in a subfolder that does not exist yet, so the save that reports true
            // also created it.
            var dir = Path.Combine(Path.GetTempPath(), "obbelix-tests-" + Guid.NewGuid().ToString("N"));
            try
            {
                var file = Path.Combine(dir, "sub", "tree.xml");
                Assert.True(Tree().SaveToXmlFile(file));
                var loaded = (Node)new Node().LoadFromXmlFile(file);
                Assert.Equal("Meter", loaded.Childs[0].Childs[0].Caption);

                // Another root name is not this object's document.
                File.WriteAllText(file, "<Other Caption=\"x\" />");
                Assert.Null(new Node().LoadFromXmlFile(file));

                File.WriteAllText(file, "<Tree");
                // A truncated document and a missing file both give null instead of an exception.
                Assert.Null(new Node().LoadFromXmlFile(file));
                Assert.Null(new Node().LoadFromXmlFile(Path.Combine(dir, "missing.xml")));
            }
            finally
            {
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void UnknownInstanceTypeFailsTheLoad()
        {
            var document = new XmlDocument();
            Tree().SaveToXmlDocument(document);
            var item = (XmlElement)document.SelectSingleNode("/Tree/Childs/Node/Childs/Node");
            item.SetAttribute("InstanceType", "No.Such.Type");

            // Unlike the file load, a document load with an unresolvable InstanceType throws.
            Assert.Throws<InvalidOperationException>(() => new Node().LoadFromXmlDocument(document));
        }

        static T SaveAndLoadMembers<T>(T settings) where T : Settings, new()
        {
            var element = new XmlDocument().CreateElement("Settings");
            settings.SaveToXmlElementMembers(element);
            var loaded = new T();
            loaded.LoadFromXmlElementMembers(element);
            return loaded;
        }

        [Fact]
        public void MembersKeepFixedArrayPositionsAndCombinedFlags()
        {
            // Read | Write has no named member, so a combined flag value must survive as well as
            // single ones.
            var loaded = SaveAndLoadMembers(new Settings { Names = new[] { "a", "", "c" }, Rights = Rights.Read | Rights.Write });

            Assert.Equal(new[] { "a", "", "c" }, loaded.Names);
            Assert.Equal(Rights.Read | Rights.Write, loaded.Rights);
        }

        [Fact]
        public void MembersOfAClassWithConstAndStaticFieldsSaveAndLoad()
        {
            var loaded = SaveAndLoadMembers(new VersionedSettings { Names = new[] { "a", "b", "c" }, Rights = Rights.Read });

            Assert.Equal(new[] { "a", "b", "c" }, loaded.Names);
            Assert.Equal("obx", VersionedSettings.Prefix);
        }
    }
}
