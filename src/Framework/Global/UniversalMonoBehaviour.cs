using Framework.Global;

namespace Framework.Global
{
    /// <summary>
    /// Universal mono behaviour.
    /// </summary>
    public class UniversalMonoBehaviour : Singleton<UniversalMonoBehaviour>
    {
	}
}
