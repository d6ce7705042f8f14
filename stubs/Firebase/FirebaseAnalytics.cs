// Stand-in for Firebase Analytics (Firebase.Analytics): the analytics service prints each logged
// event as one line, `analytics <event> <name>=<value> ...`, through the host.
using System.Globalization;
using System.Linq;

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string Text;

        public Parameter(string name, string value)
        {
            Text = name + "=" + value;
        }

        public Parameter(string name, long value) : this(name, value.ToString(CultureInfo.InvariantCulture))
        {
        }
    }

    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            UnityEngine.Host.Print("analytics " + name + string.Concat(parameters.Select(p => " " + p.Text)));
        }
    }
}
