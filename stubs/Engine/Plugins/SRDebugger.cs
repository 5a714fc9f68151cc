// Stand-in for SRDebugger / SRF (options registry and option attributes; no debug panel), for the .NET build.
using System;
using System.Collections.Generic;

namespace SRDebugger
{
    public class SortAttribute : Attribute
    {
        public int SortPriority { get; }
        public SortAttribute(int priority) { SortPriority = priority; }
    }

    public class IncrementAttribute : Attribute
    {
        public double Increment { get; }
        public IncrementAttribute(double increment) { Increment = increment; }
    }

    public class NumberRangeAttribute : Attribute
    {
        public double Min { get; }
        public double Max { get; }
        public NumberRangeAttribute(double min, double max) { Min = min; Max = max; }
    }
}

namespace SRDebugger.Internal
{
    public class InternalOptionsRegistry
    {
        public readonly List<object> OptionContainers = new List<object>();
        /// <summary>
        /// This only records the container, and no options panel is built from it in this stub,
        /// unlike SRDebugger, which shows the container's members as options.
        /// </summary>
        public void AddOptionContainer(object obj) { if (!OptionContainers.Contains(obj)) OptionContainers.Add(obj); }
    }
}

namespace SRF.Service
{
    public static class SRServiceManager
    {
        static readonly Dictionary<Type, object> s_Services = new Dictionary<Type, object>();
        static SRServiceManager() => StandIn.Plugins.OnReset += s_Services.Clear;

        public static T GetService<T>() where T : class
        {
            if (!s_Services.TryGetValue(typeof(T), out var service)) s_Services[typeof(T)] = service = Activator.CreateInstance(typeof(T), true);
            return (T)service;
        }
    }
}

namespace SRF.UI
{
    // Only imported by the project; a type makes the namespace exist in the assembly.
    internal static class NamespaceMarker { }
}
