/*
 * Chooses where application files are stored: a cloud directory next to the application image, a
 * private per-user directory, or the image directory in portable mode. Each location is wrapped in
 * a Controller, which builds a pooled or single FileStorage and calls Flush on it the first time
 * it is requested for writing. Status records whether the application file lies in a synced cloud
 * folder and whether it is read-only, and Actual picks the cloud storage for any status above
 * None. Default creates one shared instance lazily, and the default Info values can only be
 * changed before that happens.
 */
using System;
using System.IO;
using System.Linq;

namespace Obbelix.Helpers
{
    public sealed class CloudStorage
    {
        public sealed class Info
        {
            /// <summary>
            /// The private default is the per-user app data directory, with the image file path as
            /// pool token, so Controller builds a pooled storage for it. The cloud default is the
            /// image directory without a token.
            /// </summary>
            public static readonly Info DefaultPrivate = new Info(DirectoryHelper.GetAppDataPath(ProcessHelper.DefaultApplicationTechName), ProcessHelper.ImageFilePath);
            public static readonly Info DefaultCloud = new Info(ProcessHelper.ImageDirectoryPath);

            /// <summary>
            /// An empty directoryPath throws; a null poolToken makes Controller use
            /// SingleFileStorage.
            /// </summary>
            public Info(string directoryPath, string poolToken = null)
            {
                if (string.IsNullOrEmpty(directoryPath))
                {
                    throw new ArgumentNullException(nameof(directoryPath));
                }
                PoolToken = poolToken;
                DirectoryPath = directoryPath;
            }

            public string DirectoryPath { get; private set; }
            public string PoolToken { get; private set; }
        }

        private sealed class Controller
        {
            private bool isFlushed;
            private readonly FileStorage storage;

            public Controller(CloudStorage parent, Info info)
            {
                if (info == null)
                {
                    throw new ArgumentNullException(nameof(info));
                }
                if (parent == null)
                {
                    throw new ArgumentNullException(nameof(parent));
                }
                if (info.PoolToken != null)
                {
                    // The pooled item is tied to the application file path and the token.
                    storage = new PoolFileStorage.Item(new PoolFileStorage(info.DirectoryPath), parent.appFilePath, info.PoolToken);
                }
                else
                {
                    storage = new SingleFileStorage(info.DirectoryPath);
                }
            }
            /// <summary>
            /// Only the first request that includes Write calls Flush; reads and later writes get
            /// the same storage without it.
            /// </summary>
            public FileStorage GetStorage(FileAccess access)
            {
                if (access.HasFlag(FileAccess.Write) && !isFlushed)
                {
                    storage.Flush();
                    isFlushed = true;
                }
                return storage;
            }
        }

        private readonly string appFilePath;
        private readonly Controller cloudController;
        private readonly Controller privateController;
        private readonly Controller portableController;

        private static Info defaultCloudInfo = Info.DefaultCloud;
        private static Info defaultPrivateInfo = Info.DefaultPrivate;
        private static CloudStorage defaultStorage;

        public bool IsPortableMode { get; set; }

        /// <summary>
        /// Both Info arguments must be non-null, because Controller throws on null. The portable
        /// controller always uses the image directory without a token.
        /// </summary>
        public CloudStorage(string appFilePath, Info privateInfo, Info cloudInfo)
        {
            if (string.IsNullOrEmpty(appFilePath))
            {
                throw new ArgumentNullException(nameof(appFilePath));
            }
            this.appFilePath = appFilePath;
            Status = GetStatusByFilePath(appFilePath);
            cloudController = new Controller(this, cloudInfo);
            privateController = new Controller(this, privateInfo);
            portableController = new Controller(this, new Info(ProcessHelper.ImageDirectoryPath));
        }
        public CloudStatus Status { get; private set; }
        public FileStorage GetCloud(FileAccess access)
        {
            return cloudController.GetStorage(access);
        }
        public FileStorage GetPrivate(FileAccess access)
        {
            return IsPortableMode ? portableController.GetStorage(access) : privateController.GetStorage(access);
        }
        /// <summary>
        /// Any Status above None selects the cloud storage; otherwise the private or portable one
        /// is used. Both are requested with ReadWrite, which triggers the one-time Flush.
        /// </summary>
        public FileStorage Actual => Status > CloudStatus.None ? GetCloud(FileAccess.ReadWrite) : GetPrivate(FileAccess.ReadWrite);
        /// <summary>
        /// The setter throws once Default has built its instance, because that instance has already
        /// read these values.
        /// </summary>
        public static Info DefaultPrivateInfo
        {
            get => defaultPrivateInfo;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                if (defaultStorage != null)
                {
                    throw new InvalidOperationException("storage is already created");
                }
                defaultPrivateInfo = value;
            }
        }
        public static Info DefaultCloudInfo
        {
            get => defaultCloudInfo;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                if (defaultStorage != null)
                {
                    throw new InvalidOperationException("storage is already created");
                }
                defaultCloudInfo = value;
            }
        }
        /// <summary>
        /// Built on first access from the current default Info values, then reused.
        /// </summary>
        public static CloudStorage Default => defaultStorage = defaultStorage ?? new CloudStorage(ProcessHelper.ImageFilePath, DefaultPrivateInfo, DefaultCloudInfo);
        /// <summary>
        /// True when any path that DirectoryHelper.SplitPaths returns for the directory contains
        /// one of the sync log files in checkFiles.
        /// </summary>
        public static bool IsCloudDirectoryPath(string directoryPath)
        {
            string[] checkFiles = { ".owncloudsync.log", ".nextcloudsync.log" };
            return DirectoryHelper.SplitPaths(directoryPath).Any(parentPath => checkFiles.Any(f => File.Exists(Path.Combine(parentPath, f))));
        }
        /// <summary>
        /// Returns None outside a cloud folder; inside one, a read-only file gives ReadOnly and a
        /// writable file gives Admin.
        /// </summary>
        public static CloudStatus GetStatusByFilePath(string filePath)
        {
            if (!IsCloudDirectoryPath(Path.GetDirectoryName(filePath)))
            {
                return CloudStatus.None;
            }
            FileInfo file = new FileInfo(filePath);
            return file.IsReadOnly ? CloudStatus.ReadOnly : CloudStatus.Admin;
        }
    }
}
