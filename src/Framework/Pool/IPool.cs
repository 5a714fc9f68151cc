/*
 * A pool that PoolLookUp keeps by name.
 */
namespace Framework.Pool
{
    public interface IPool
    {
    }
}
