// Stand-in of the Umeng analytics SDK: each call is kept in a list that tests can read and printed
// as one log line. Nothing is sent anywhere.
using System.Collections.Generic;
using System.Linq;

namespace Umeng
{
    public static class Analytics
    {
        public static readonly List<string> Calls = new List<string>();

        static void Record(string line)
        {
            Calls.Add(line);
            System.Console.Error.WriteLine("[analytics] " + line);
        }

        public static void StartWithAppKeyAndChannelId(string appKey, string channelId) => Record("start " + appKey + " channel=" + channelId);
        public static void Event(string eventId) => Record("event " + eventId);
        public static void Event(string eventId, string label) => Record("event " + eventId + " " + label);
        public static void Event(string eventId, Dictionary<string, string> attributes)
            => Record("event " + eventId + " {" + string.Join(", ", attributes.Select(kv => kv.Key + "=" + kv.Value)) + "}");
        public static void onPause() => Record("pause");
        public static void onResume() => Record("resume");
        public static void onKillProcess() => Record("kill");
    }
}
