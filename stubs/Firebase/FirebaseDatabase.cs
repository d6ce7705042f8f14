// Stand-in for the Firebase SDK (Firebase.FirebaseApp, Firebase.Unity.Editor, the Realtime Database
// Firebase.Database): references read and write the database over HTTP in the Firebase REST style
// (GET/PUT <url><path>.json) at the URL set with SetEditorDatabaseUrl.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Firebase
{
    public sealed class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        internal string DatabaseUrl;
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(FirebaseApp app, string url)
        {
            app.DatabaseUrl = url;
        }
    }
}

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        public DatabaseReference RootReference => new DatabaseReference(FirebaseApp.DefaultInstance.DatabaseUrl, "", null);
    }

    public class DatabaseReference
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly string url;
        private readonly string path;
        private readonly string key;

        internal DatabaseReference(string url, string path, string key)
        {
            this.url = url;
            this.path = path;
            this.key = key;
        }

        private string Address => (url ?? "").TrimEnd('/') + (path == "" ? "/" : path) + ".json";

        public DatabaseReference Child(string name)
        {
            // In this stub the name is escaped as a single key, so a name with slashes never
            // reaches deeper levels. In Firebase, Child takes a slash-separated path and goes down
            // one level per segment.
            return new DatabaseReference(url, path + "/" + Uri.EscapeDataString(name), name);
        }

        public async Task<DataSnapshot> GetValueAsync()
        {
            var response = await http.GetAsync(Address).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return new DataSnapshot(key, await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }

        public Task SetValueAsync(object value)
        {
            return SetRawJsonValueAsync(JsonConvert.SerializeObject(value));
        }

        public async Task SetRawJsonValueAsync(string json)
        {
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await http.PutAsync(Address, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
        }
    }

    public class DataSnapshot
    {
        private readonly string json;

        internal DataSnapshot(string key, string json)
        {
            Key = key;
            this.json = json.Trim();
        }

        public string Key { get; }

        public bool Exists => json != "null";

        public string GetRawJsonValue() => Exists ? json : null;
    }
}
