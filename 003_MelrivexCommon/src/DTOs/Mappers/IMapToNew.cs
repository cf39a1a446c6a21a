/*
 * Maps a source to a new target; the in/out variance lets a mapper for a base source, or a derived
 * target, stand in for narrower or broader uses.
 */
namespace Melrivex.Common.DTOs.Mappers
{
    public interface IMapToNew<in TSource, out TTarget>
    {
        TTarget Map(TSource source);
    }
}
