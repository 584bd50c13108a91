/*
 * Defines one value kind per archive type. Each kind is built with its own fixed id string, which
 * goes to the base kind, together with the archive type it stands for. The constructor is private,
 * so the static fields are the only instances, and All maps each archive type to its instance for
 * lookup. The Hour, Day and Month entries reuse the Hour1, Day1 and Month1 fields, so a lookup and
 * the field give the same object.
 */
using System;
using Obbelix.Helpers;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Obbelix.Devices.Wpf.Value
{
    public sealed class ArchiveValueKind : ValueKind
    {
        /// <summary>
        /// Type is set only by the private constructor, so it never changes after an instance is
        /// created.
        /// </summary>
        public ArchiveType Type { get; private set; }
        /// <summary>
        /// Hour1, Day1 and Month1 must stay declared above All. Static fields initialize in text
        /// order, so if they were moved below All they would still be null when the dictionary
        /// copies them.
        /// </summary>
        public static readonly ValueKind Hour1 = new ArchiveValueKind("5455316a-03aa-4779-98b8-ab1b5c51e0b9", ArchiveType.Hour);
        public static readonly ValueKind Day1 = new ArchiveValueKind("a1ed66e3-1b06-44b0-b3e0-b64700367f4c", ArchiveType.Day);
        public static readonly ValueKind Month1 = new ArchiveValueKind("27cff57a-b547-4a9a-8036-db97e7eacb82", ArchiveType.Month);
        /// <summary>
        /// Indexing with an archive type missing from this table throws KeyNotFoundException, so
        /// use TryGetValue where the type may be absent. Readonly guards only the reference:
        /// entries added or replaced through All are seen by every user.
        /// </summary>
        public static readonly Dictionary<ArchiveType, ValueKind> All = new Dictionary<ArchiveType, ValueKind>
        {
            {ArchiveType.Current, new ArchiveValueKind("f0ce1b7e-d497-4236-ae6c-82749b065ae2", ArchiveType.Current)},
            {ArchiveType.Next, new ArchiveValueKind("26e0c563-bea9-4bfe-b873-61aa05605087", ArchiveType.Next)},
            {ArchiveType.CurrentDay, new ArchiveValueKind("73b78cd1-9262-44f1-86c4-a020721792c1", ArchiveType.CurrentDay)},
            {ArchiveType.CurrentMonth, new ArchiveValueKind("379dd796-46ab-46d4-9b9c-561d5cfe1524", ArchiveType.CurrentMonth)},
            {ArchiveType.Year, new ArchiveValueKind("c89781fe-8bc9-49cd-bb10-9a8975b64fbf", ArchiveType.Year)},
            {ArchiveType.Second, new ArchiveValueKind("1b13384d-a4cc-4483-8a7d-9038cdb8e7a9", ArchiveType.Second)},
            {ArchiveType.Second5, new ArchiveValueKind("246e62bb-a716-4e8c-874d-c9915abe6721", ArchiveType.Second5)},
            {ArchiveType.Second15, new ArchiveValueKind("f7220db6-6c1c-4bdc-9c9b-4c0ba5d3302e", ArchiveType.Second15)},
            {ArchiveType.Second30, new ArchiveValueKind("d0099b76-f57a-4550-9339-f60906f7e3e3", ArchiveType.Second30)},
            {ArchiveType.Minute, new ArchiveValueKind("39ffb5d3-ec69-45a8-b1c5-4785ce2bd62d", ArchiveType.Minute)},
            {ArchiveType.Minute12, new ArchiveValueKind("5ae1cf8b-be30-40e5-9752-ea778948cfa8", ArchiveType.Minute12)},
            {ArchiveType.Hour, Hour1},
            {ArchiveType.Hour6, new ArchiveValueKind("e7d03252-eb54-43cb-aea6-35bab26c70af", ArchiveType.Hour6)},
            {ArchiveType.Hour8, new ArchiveValueKind("8699a873-274a-47d3-85f5-3b13d0611d55", ArchiveType.Hour8)},
            {ArchiveType.Hour12, new ArchiveValueKind("d9e6fb5b-8f33-4080-80bd-acf6a710e86b", ArchiveType.Hour12)},
            {ArchiveType.Day6, new ArchiveValueKind("12a88001-c2cc-4ca3-810b-4d4299c65859", ArchiveType.Day6)},
            {ArchiveType.Day11, new ArchiveValueKind("853b7e15-6d55-4dcc-a754-cfc76aaf2f2d", ArchiveType.Day11)},
            {ArchiveType.Day15, new ArchiveValueKind("19b4a695-3309-4371-9311-9e50cfafe42a", ArchiveType.Day15)},
            {ArchiveType.Day, Day1},
            {ArchiveType.Month, Month1},
            {ArchiveType.Month3, new ArchiveValueKind("a3af28c4-7306-4d97-a621-6396b28eb4b5", ArchiveType.Month3)},
            {ArchiveType.Month6, new ArchiveValueKind("c450ca10-9ab5-4bf9-b5a4-6145f10a3fd7", ArchiveType.Month6)},
            {ArchiveType.Year6, new ArchiveValueKind("3baf9915-acd5-402a-b4f9-a55de87de0e6", ArchiveType.Year6)},
            {ArchiveType.Year12, new ArchiveValueKind("65d2f767-2cbc-4a56-ad5e-e2d9348a7e99", ArchiveType.Year12)},
            {ArchiveType.Year24, new ArchiveValueKind("5a3d2e5c-4f5a-4adc-8d17-cedf118c4ec9", ArchiveType.Year24)}
        };
        private ArchiveValueKind(string id, ArchiveType type): base(id)
        {
            Type = type;
        }
    }
}
