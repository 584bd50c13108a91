/*
 * A value kind that describes read and write access to current values. Three shared instances
 * cover the access modes, and all of them pass the same id to the base kind.
 */
namespace Obbelix.Devices.Wpf.Value
{
    public sealed class CurrentValueKind : ValueKind
    {
        public enum AccessMode
        {
            Read,
            Write,
            ReadWrite
        }
        public AccessMode Access { get; private set; }
        /// <summary>
        /// ReadWrite counts as both readable and writeable, so IsReadable and IsWriteable are both
        /// true for it.
        /// </summary>
        public bool IsReadable
        {
            get
            {
                return this.Access == AccessMode.Read || this.Access == AccessMode.ReadWrite;
            }
        }
        public bool IsWriteable
        {
            get
            {
                return this.Access == AccessMode.Write || this.Access == AccessMode.ReadWrite;
            }
        }
        public static readonly ValueKind ReadOnly = new CurrentValueKind(AccessMode.Read);
        public static readonly ValueKind WriteOnly = new CurrentValueKind(AccessMode.Write);
        public static readonly ValueKind ReadWrite = new CurrentValueKind(AccessMode.ReadWrite);

        /// <summary>
        /// Access alone tells the three instances apart.
        /// </summary>
        private CurrentValueKind(AccessMode access) : base("5a7f1b5f-db1c-4728-a7ed-b2ae10f11b49")
        {
            Access = access;
        }
    }
}
