/*
 * Plain row and column pair used as a mutable value-type cell position.
 */
namespace Obbelix.Devices.Wpf.View.Internal
{
    internal struct Coord
    {
        public Coord(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row;
        public int Column;
    }
}
