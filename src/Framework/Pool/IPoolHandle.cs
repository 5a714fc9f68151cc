/*
 * The owner of a pool item: told when the pool takes every item back.
 */
namespace Framework.Pool
{
    public interface IPoolHandle
    {
        void OnReset();
    }
}
