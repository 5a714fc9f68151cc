/*
 * The stream of a session.
 */
namespace Welratra.Model.Stream
{
    public interface IStreamModel
    {
    }
}
