/*
 * Stores where a node sits in a tree of GUID-identified objects: its full Id plus one 16-bit hash
 * per parent. The class also converts this to and from a compact text form. FromNode builds a path
 * from a live node. ToString writes it, and FromString parses it back, returning null for any
 * malformed part. GuidTreeNodeHelper.Find compares ParentHashes depth by depth, starting from the
 * search's first node, using GetShortGuidHash.
 */
using System;
using System.Text;
using System.Linq;
using System.Globalization;

namespace Obbelix.Helpers.Model
{
    /// <summary>
    /// Путь до определенного объекта из древовидного объекта имеющего GUID - идентификатор    
    /// </summary>
    public sealed class GuidTreeNodePath
    {
        /// <summary>
        /// Split needs an array. PATH_SEPARATOR is the same "/" used when writing.
        /// </summary>
        private static readonly string[] pathSeparator = {"/"};
        private const string PATH_SEPARATOR = "/";

        /// <summary>
        /// Путь до определенного объекта из корня
        /// </summary>
        private GuidTreeNodePath(Guid id, params ushort[] parentHashes)
        {
            if (parentHashes == null) throw new ArgumentNullException(nameof(parentHashes));

            Id = id;
            ParentHashes = parentHashes;
        }

        /// <summary>
        /// Полный идентификатор объекта
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Сокращенные хеши родительских объектов
        /// </summary>
        public ushort[] ParentHashes { get; private set; }
        
        /// <summary>
        /// Путь в формате строки
        /// </summary>
        public override string ToString()
        {                    
            var nmae = new StringBuilder();

            // Hashes are written with no separator between them. For example, parents hashed
            // 0x00ab and 0x1f02 give "00ab1f02/" before the Id, which is why FromString cuts fixed
            // four-character chunks.
            foreach(var hash in ParentHashes)
                nmae.Append(hash.ToString("X4").ToLowerInvariant());
            
            nmae.Append(PATH_SEPARATOR);
            nmae.Append(Id);           

            return nmae.ToString();
        }

        internal static ushort GetShortGuidHash(Guid guid)
        {
            byte key = 0;
            ushort result = 0xffff;
     
            // Each of the 16 bytes is XORed with its index and added to the sum. The ushort starts
            // at 0xffff and wraps, so a first byte of 0x10 takes it to 0x000f.
            foreach (var b in guid.ToByteArray())
                result += unchecked((byte)(b ^ key++));

            return result;
        }

        /// <summary>
        /// Создает путь из строкового представления
        /// </summary>
        /// <returns>Путь, null если путь имеет неверный формат</returns>
        public static GuidTreeNodePath FromString(string text)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));

            var pathBlocks = text.Split(pathSeparator, StringSplitOptions.None);
            // Exactly one "/" is accepted. An empty hash part is still valid and yields a path
            // with no parents.
            if (pathBlocks.Length != 2)
                return null;

            if (!Guid.TryParse(pathBlocks[1], out var id))
                return null;

            var parentHashesText = pathBlocks[0];

            // Each hash takes exactly four hex digits, so any other length cannot be split evenly.
            if (parentHashesText.Length % 4 != 0)
                return null;

            var parentHashes = new ushort[parentHashesText.Length / 4];
            for (var i = 0; i < parentHashes.Length; i++)
                if (!ushort.TryParse(parentHashesText.Substring(i * 4, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parentHashes[i]))
                    return null;

            return new GuidTreeNodePath(id, parentHashes);
        }

        /// <summary>
        /// Создает путь из объекта 
        /// </summary>
        public static GuidTreeNodePath FromNode<T>(IGuidTreeNode<T> node) where T : IGuidTreeNode<T>
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            return new GuidTreeNodePath(
                node.Id, node.GetParents().Select(p => GetShortGuidHash(p.Id)).ToArray());
        }
    }
}
