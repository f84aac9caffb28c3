/*
 * Single-item read-only wrapper; covariant T lets a derived-type wrapper stand in for a base-type
 * one.
 */
namespace Valvirel.Library.Extensions;

public interface IReadItemWrapper<out T>
{
    T Item { get; }
}
