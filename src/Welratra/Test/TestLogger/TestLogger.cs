/*
 * Editor-only helper that sends one sample analytics event, with mixed-type and nested payload
 * values, through the general logger.
 */
using Welratra.Analytics;
using System.Collections.Generic;
using UnityEngine;

namespace Welratra.Test.TestLogger
{
    public class TestLogger : MonoBehaviour
    {
        /// <summary>
        /// ContextMenu lets TestLog be run from the component's menu in the Unity Inspector.
        /// </summary>
        [ContextMenu("Test Log")]
        public void TestLog()
        {
            Dictionary<string, object> childPayload = new Dictionary<string, object>
            {
                { "test_payload_1", "string_fox" },
                { "test_payload_2", 2}
            };

            // The nested dictionary and numeric versus string values show how the logger
            // serializes mixed payloads.
            Dictionary<string, object> eventPayload = new Dictionary<string, object>
            {
                { "test_payload_1", "string_fox" },
                { "test_payload_2", "3" },
                { "test_payload_3", childPayload }
            };

            WelratraLoggers.Instance.GeneralLogger.Log("test_event", eventPayload, false);
        }
    }
}
