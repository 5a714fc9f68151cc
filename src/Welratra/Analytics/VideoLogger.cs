/*
 * A Logger with nothing added, so it behaves exactly as Logger.
 */
using Facebook.Unity;
using Welratra.Tuner.Components;
using UnityEngine;

namespace Welratra.Analytics {
    public class VideoLogger : Logger {
    }

}
