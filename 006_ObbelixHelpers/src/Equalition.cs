/*
 * A delegate for a caller-supplied equality test of two values, contravariant in T.
 */
namespace Obbelix.Helpers
{
    public delegate bool Equalition<in T>(T a, T b);
}
