// Stand-in for Unity Gaming Services Core and Analytics: initialisation completes at once; analytics events are kept in memory and nothing leaves the machine.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    /// <summary>
    /// Options are kept in a dictionary by key; each analytics event's parameters are copied into
    /// the in-memory list, which is emptied whenever UnityEngine.Engine.Resetting fires.
    /// </summary>
    public class InitializationOptions
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public InitializationOptions SetOption(string key, object value)
        {
            values[key] = value;
            return this;
        }
    }

    public static class UnityServices
    {
        public static Task InitializeAsync(InitializationOptions options = null) => Task.CompletedTask;
    }
}

namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsOptionsExtensions
    {
        public static InitializationOptions SetEnvironmentName(this InitializationOptions self, string environmentName) =>
            self.SetOption("com.unity.services.core.environment-name", environmentName);
    }
}

namespace Unity.Services.Analytics
{
    public class ConsentCheckException : Exception
    {
        public ConsentCheckException(string message) : base(message) { }
    }

    public sealed class AnalyticsService
    {
        public static AnalyticsService Instance { get; } = new AnalyticsService();

        private AnalyticsService() => UnityEngine.Engine.Resetting += recordedEvents.Clear;

        public List<(string name, Dictionary<string, object> parameters)> recordedEvents { get; } = new List<(string, Dictionary<string, object>)>();

        public void CustomData(string eventName, IDictionary<string, object> eventParams) =>
            recordedEvents.Add((eventName, new Dictionary<string, object>(eventParams ?? new Dictionary<string, object>())));
    }
}
