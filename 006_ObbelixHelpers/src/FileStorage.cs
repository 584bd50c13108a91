using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Obbelix.Helpers
{
    /// <summary>
    /// Root directory to storing user data for application
    /// SingleFileStorage or PoolFileStorage
    /// </summary>
    public abstract class FileStorage
    {
        #region Consts

        #endregion

        #region Fields

        #endregion

        #region Constructor

        /// <summary>
        /// FileStorage constructor.
        /// Use it in successors to set directory path
        /// </summary>
        /// <param name="directoryPath">Full path to storage directory path</param>
        protected internal FileStorage(string directoryPath)
        {
            // check directory path
            if (string.IsNullOrEmpty(directoryPath))
            {
                throw new ArgumentNullException(nameof(directoryPath));
            }

            // and store
            this.DirectoryPath = directoryPath;
        }

        #endregion

        #region Types

        #endregion

        #region Public

        #region Properties

        /// <summary>
        /// Full path to storage directory path
        /// </summary>
        public string DirectoryPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns true if storage is exists in the file system
        /// </summary>
        public virtual bool IsActive => Directory.Exists(DirectoryPath);

        #endregion

        #region Methods

        /// <summary>
        /// Flush the root storage phisicaly to the file system
        /// </summary>
        public virtual void Flush()
        {
            DirectoryHelper.Create(DirectoryPath);
        }

        /// <summary>
        /// Remove the storage and all containing directories and files
        /// </summary>
        public virtual void Remove()
        {
            DirectoryHelper.Delete(this.DirectoryPath);
        }

        #endregion

        #endregion

        #region Internal

        #region Properties

        #endregion

        #region Methods

        #endregion

        #endregion
    }

    /// <summary>
    /// Represents simple file storage object.
    /// Use 'DirectoryPath' to create and use additional directories or files
    /// </summary>
    public sealed class SingleFileStorage : FileStorage
    {
        /// <summary>
        /// Public constructor to create SingleFileStorage in application files
        /// </summary>
        /// <param name="directoryPath">Full path to storage directory path</param>
        public SingleFileStorage(string directoryPath) : base(directoryPath)
        {
        }
    }

    /// <summary>
    /// Represents storage object for multi applications.
    /// Use 'Items' to get list of sub storages for different applications
    /// </summary>
    public sealed class PoolFileStorage : FileStorage
    {
        /// <summary>
        /// Public constructor to create PoolFileStorage in application files
        /// </summary>
        /// <param name="directoryPath">Full path to storage directory path</param>
        public PoolFileStorage(string directoryPath) : base(directoryPath)
        {
        }

        #region Properties

        /// <summary>
        /// Get actual list of sub-storages
        /// </summary>
        public List<Item> Items
        {
            // Reading this property deletes subfolders with no valid storage info, so it changes
            // the file system.
            get
            {
                // storages list
                var items = new List<Item>();

                // if storage is incative then
                if (!IsActive)
                {
                    // return empty list
                    return items;
                }

                // get all directories list as array to allow iterate it
                // and allow enumerating changes while loop iteratine
                foreach (var directory in Directory.GetDirectories(DirectoryPath).ToArray())
                {
                    // read sub storage item
                    var item = Item.TryLoad(directory, this);
                    if (item != null)
                    {
                        // add valid storage
                        items.Add(item);
                    }
                    else
                    {
                        // remove bad storage
                        Directory.Delete(directory, recursive: true);
                    }
                }

                // return storages list
                return items;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The name depends only on the lowercased token, so tokens differing only in case share
        /// one folder.
        /// </summary>
        public static string GetStorageNameByToken(string token)
        {
            // make lower case with invariant culture,
            // bacuase the hashed strings must not differ on differently localized computers
            return token.ToLowerInvariant().Md5FromAsciiString().MultiByteToString(8);
        }

        /// <summary>
        /// Remove inactive storages in the directory
        /// </summary>
        public void Vacuum()
        {
            // enumerate and remove items
            foreach (var item in Items.Where(i => !i.IsActive))
            {
                // Removes folders that were not used for 180 days or more, as judged by
                // Item.IsActive.
                item.Remove();
            }
        }

        public sealed class Item : FileStorage
        {
            private readonly XmlStorageModel model;

            public PoolFileStorage Root
            {
                get;
                private set;
            }

            /// <summary>
            /// Private constructor to create from storage directory
            /// </summary>
            /// <param name="directoryPath">Sub storage directory path</param>
            /// <param name="root">Root pool storage</param>
            /// <param name="model">Loaded storage data model</param>
            private Item(string directoryPath, PoolFileStorage root, XmlStorageModel model) : base(directoryPath)
            {
                // check model
                if (!model.IsValid)
                {
                    // An Item is only built from a model with a non-empty AppFilePath, so
                    // AppFilePath is never empty on a live item.
                    throw new ArgumentOutOfRangeException(nameof(model));
                }

                // store root item
                if (root == null)
                {
                    throw new ArgumentNullException(nameof(root));
                }
                this.Root = root;

                // store data model
                this.model = model;
            }

            /// <summary>
            /// Public constructor to create sub-storage directory in the root pool directory storage
            /// </summary>
            /// <param name="root">Root pool storage</param>
            /// <param name="appFilePath">Application file path</param>
            /// <param name="token">Token to build the sub storage name</param>
            public Item(PoolFileStorage root, string appFilePath, string token)
                : this(GetDirectoryPathByToken(root.DirectoryPath, token), root, new XmlStorageModel
                {
                    AppFilePath = appFilePath,
                    LastUsageTime = DateTime.Now
                })
            {
            }

            public string AppFilePath
            {
                get
                {
                    return model.AppFilePath;
                }
            }

            public DateTime LastUsageTime
            {
                get
                {
                    return model.LastUsageTime;
                }
            }

            public override bool IsActive
            {
                get
                {
                    // check physical existance
                    if (!base.IsActive)
                    {
                        return false;
                    }

                    // check last usage time
                    if (Math.Abs((DateTime.Now - this.LastUsageTime).TotalDays) >= 180)
                    {
                        return false;
                    }

                    return true;
                }
            }

            public override void Flush()
            {
                // The root folder must exist before the item folder is created inside it.
                Root.Flush();
                base.Flush();
                // The usage time is refreshed before saving, so the item being flushed is never
                // removed by the Vacuum that follows.
                model.LastUsageTime = DateTime.Now;
                model.Save(DirectoryPath);
                // Every flush also clears stale and broken sibling storages.
                Root.Vacuum();
            }

            /// <summary>
            /// Try to load sub storage item from the directory
            /// </summary>
            /// <param name="directoryPath">Sub storage directory path</param>
            /// <param name="root">Root pool storage</param>
            /// <returns>
            /// 'null' if 'Item' is invalid
            /// </returns>
            internal static Item TryLoad(string directoryPath, PoolFileStorage root)
            {
                // create new model
                var model = new XmlStorageModel();

                // load it
                if (!model.Load(directoryPath))
                {
                    // A missing or invalid info file returns null, and the Items getter then
                    // deletes that folder.
                    return null;
                }

                // create valid item
                return new Item(directoryPath, root, model);
            }

            public static string GetDirectoryPathByToken(string directoryPath, string token)
            {
                // The folder path depends only on the root path and token, so the same token
                // always finds the same storage.
                return Path.Combine(directoryPath, GetStorageNameByToken(token));
            }

            /// <summary>
            /// This object will be serialized in '.storageInfo' file in the directory
            /// </summary>
            [XmlRoot("Storage")]
            private sealed class XmlStorageModel
            {
                private const string STORAGE_INFO_FILE_NAME = ".storageInfo";

                [XmlAttribute]
                public string AppFilePath
                {
                    get;
                    set;
                }

                [XmlElement]
                public DateTime LastUsageTime
                {
                    get;
                    set;
                }

                /// <summary>
                /// Check model for validity?
                /// </summary>
                public bool IsValid
                {
                    get
                    {
                        return !string.IsNullOrEmpty(this.AppFilePath);
                    }
                }

                /// <summary>
                /// Try to load
                /// </summary>
                /// <param name="directoryPath">Sub storage directory path</param>
                /// <returns>True if load is success</returns>
                public bool Load(string directoryPath)
                {
                    // if something is wrong
                    AppFilePath = string.Empty;
                    // Defaults are set first so a failed load leaves the model invalid instead of
                    // holding stale values.
                    LastUsageTime = DateTime.MinValue;

                    // load and
                    // return with respecting valid of loaded object
                    return XmlStorage.LoadFromXmlFile(this, Path.Combine(directoryPath, STORAGE_INFO_FILE_NAME)) != null
                        ? IsValid : false;
                }

                /// <summary>
                /// Save to directory
                /// </summary>
                /// <param name="directoryPath">Sub storage directory path</param>
                public void Save(string directoryPath)
                {
                    XmlStorage.SaveToXmlFile(this, Path.Combine(directoryPath, STORAGE_INFO_FILE_NAME));
                }
            }
        }
        #endregion
    }
}
