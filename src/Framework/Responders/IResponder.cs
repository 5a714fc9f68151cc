/*
 * A link of the responder chain: views, view controllers and the window.
 */
using UnityEngine;

namespace Framework.Responders
{
    public interface IResponder
    {
        IResponder Super { get; }
        GameObject gameObject { get; }
    }
}
