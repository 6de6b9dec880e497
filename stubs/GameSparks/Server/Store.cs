// Part of the in-process stand-in for the game's GameSparks server (not vendor code): its state
// folder, shared by every player run on this machine. One JSON file per player account, one per
// challenge, leaderboard and real-time room, one inbox of pushed messages per player. A lock file
// keeps two runs from writing at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GameSparks.Core;
using Newtonsoft.Json;

namespace GameSparks.StandIn
{
    using Doc = Dictionary<string, object>;

    internal class Store
    {
        public readonly string Dir;

        public Store(string dir) { Dir = dir; Directory.CreateDirectory(dir); }

        public static string DefaultDir()
        {
            var dir = Environment.GetEnvironmentVariable("GAMESPARKS_STANDIN_DIR");
            return string.IsNullOrEmpty(dir)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".gamesparks-standin")
                : dir;
        }

        /// <summary>Runs one step with the whole state folder locked against other runs.</summary>
        public T Locked<T>(Func<T> step)
        {
            for (int tries = 0; ; tries++)
            {
                try
                {
                    using (new FileStream(Path.Combine(Dir, ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                        return step();
                }
                catch (IOException) when (tries < 200) { Thread.Sleep(10); }
            }
        }

        string PathOf(string kind, string id)
        {
            var folder = Path.Combine(Dir, kind);
            Directory.CreateDirectory(folder);
            var safe = new string(id.Select(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.' ? c : '_').ToArray());
            return Path.Combine(folder, safe + ".json");
        }

        public Doc Read(string kind, string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            var path = PathOf(kind, id);
            return File.Exists(path) ? (Doc)GSData.Parse(File.ReadAllText(path)) : null;
        }

        public void Write(string kind, string id, Doc doc) => File.WriteAllText(PathOf(kind, id), JsonConvert.SerializeObject(doc));

        public void Delete(string kind, string id) => File.Delete(PathOf(kind, id));

        public IEnumerable<Doc> All(string kind)
        {
            var folder = Path.Combine(Dir, kind);
            if (!Directory.Exists(folder)) yield break;
            foreach (var file in Directory.GetFiles(folder, "*.json").OrderBy(f => f))
                yield return (Doc)GSData.Parse(File.ReadAllText(file));
        }

        public void Post(string userId, Doc message)
        {
            var inbox = Read("inbox", userId) ?? new Doc { { "messages", new List<object>() } };
            message["messageId"] = Guid.NewGuid().ToString("N");
            ((List<object>)inbox["messages"]).Add(message);
            Write("inbox", userId, inbox);
        }

        public List<object> TakeInbox(string userId)
        {
            var inbox = Read("inbox", userId);
            if (inbox == null) return new List<object>();
            File.Delete(PathOf("inbox", userId));
            return (List<object>)inbox["messages"];
        }
    }
}
