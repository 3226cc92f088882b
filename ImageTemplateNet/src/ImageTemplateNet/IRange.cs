/*
 * Read-only pair of start and end values of one type.
 */
namespace ImageTemplateNet
{
    public interface IRange<T>
    {
        T Start { get; }
        T End { get; }
    }
}
