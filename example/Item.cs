/*
 * Immutable item record with value equality that the items API accepts and returns.
 */
namespace Melrinix.Example
{
    public record Item(int Id, string Name);
}
