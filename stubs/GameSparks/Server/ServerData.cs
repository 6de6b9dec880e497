// Part of the in-process stand-in for the game's GameSparks server (not vendor code): the server's
// data files. Where the game ships the same data as an embedded default (Resources/DefaultConfigs
// beside the built game), that file is read; the server's own data is in GameSparksData/ beside it
// (stubs/GameSparks/Data). Placeholders for downloadables are written into the state folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameSparks.Core;

namespace GameSparks.StandIn
{
    using Doc = Dictionary<string, object>;

    internal class ServerData
    {
        static readonly string[] TextExtensions = { ".json", ".txt", ".bytes" };
        public static string ResourcesDir => Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string OwnDir => Path.Combine(AppContext.BaseDirectory, "GameSparksData");

        /// <summary>The game's embedded default "DefaultConfigs/name", or null when it is not there.</summary>
        public static string DefaultConfigPath(string name) =>
            TextExtensions.Select(e => Path.Combine(ResourcesDir, "DefaultConfigs", name + e)).FirstOrDefault(File.Exists);

        public static string OwnPath(string name) => Path.Combine(OwnDir, name + ".json");

        /// <summary>Reads a data file: "res:name" is a game default, otherwise one of the server's own.</summary>
        public static Doc Load(string source, out string error)
        {
            var path = source.StartsWith("res:") ? DefaultConfigPath(source.Substring(4)) : OwnPath(source);
            error = path != null && File.Exists(path) ? null : "missing data file " + (path ?? Path.Combine(ResourcesDir, "DefaultConfigs", source.Substring(4)));
            return error == null ? (Doc)GSData.Parse(File.ReadAllText(path)) : null;
        }

        /// <summary>Seconds since 1970 of the file's last change: the sync date the client compares with its cache.</summary>
        public static int SyncDate(string source)
        {
            var path = source.StartsWith("res:") ? DefaultConfigPath(source.Substring(4)) : OwnPath(source);
            return path == null ? 1 : (int)(File.GetLastWriteTimeUtc(path) - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>The packs: the game's default content data {scriptData:{bundles:[...]}}.</summary>
        public static List<Doc> Bundles(out string error)
        {
            var content = Load("res:defaultContentData", out error);
            var scriptData = content?.TryGetValue("scriptData", out var sd) == true ? sd as Doc : null;
            return (scriptData?.TryGetValue("bundles", out var b) == true ? b as List<object> : null)?.Cast<Doc>().ToList()
                ?? new List<Doc>();
        }

        /// <summary>The pack with this id, or null.</summary>
        public static Doc Bundle(string bundleId) => Bundles(out _).FirstOrDefault(b => Str(b, "bundleId") == bundleId);

        static IEnumerable<Doc> Tracks(Doc bundle)
        {
            foreach (var level in new[] { 1, 2, 3 })
                foreach (var track in LevelTracks(bundle, level)) yield return track;
            if (bundle.TryGetValue("wrongTracks", out var w) && w is List<object> wrong)
                foreach (var track in wrong.OfType<Doc>()) yield return track;
        }

        /// <summary>A pack's level (its "level1", "level2" or "level3"), or null.</summary>
        public static Doc Level(Doc bundle, int level) => bundle != null && bundle.TryGetValue("level" + level, out var l) ? l as Doc : null;

        static IEnumerable<Doc> LevelTracks(Doc bundle, int level) =>
            Level(bundle, level) is Doc d && d.TryGetValue("tracks", out var t) && t is List<object> list
                ? list.OfType<Doc>() : Enumerable.Empty<Doc>();

        public static string FirstTrackCode(Doc bundle, int level) =>
            bundle == null ? null : LevelTracks(bundle, level).Select(t => Str(t, "code")).FirstOrDefault(c => !string.IsNullOrEmpty(c));

        /// <summary>Every short code the data names, with the kind of file it stands for ("wav" for audio, else "png").</summary>
        public static Dictionary<string, string> Downloadables()
        {
            var codes = new Dictionary<string, string>();
            void Add(string code, string kind) { if (!string.IsNullOrEmpty(code) && !codes.ContainsKey(code)) codes[code] = kind; }
            foreach (var bundle in Bundles(out _))
            {
                foreach (var key in new[] { "packArt", "coverCode", "coverCodeAdditional", "coverCodeSquare" }) Add(Str(bundle, key), "png");
                foreach (var track in Tracks(bundle)) { Add(Str(track, "code"), "wav"); Add(Str(track, "albumArtworkCode"), "png"); }
            }
            var avatars = Load("res:dafaultAvatarsData", out _);
            if (avatars != null && avatars.TryGetValue("avatars", out var a) && a is List<object> list)
                foreach (var avatar in list.OfType<Doc>()) Add(Str(avatar, "shortCode"), "png");
            Add("moozzo_avatar", "png"); // the picture of the game's own bot friend (PlayerGame.MoozzoProfilePicture)
            return codes;
        }

        public static string Str(Doc d, string key) => d != null && d.TryGetValue(key, out var v) ? v as string : null;

        /// <summary>The blank placeholder file for a kind of downloadable, written once into the state folder.</summary>
        public static string Placeholder(string stateDir, string kind)
        {
            var folder = Path.Combine(stateDir, "downloadables");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "blank." + kind);
            if (!File.Exists(path)) File.WriteAllBytes(path, kind == "wav" ? SilentWav(60, 8000) : BlankPng);
            return path;
        }

        /// <summary>A 1x1 transparent PNG.</summary>
        static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        /// <summary>A silent mono 8-bit PCM WAV of the given length.</summary>
        static byte[] SilentWav(int seconds, int rate)
        {
            int n = seconds * rate;
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + n); w.Write("WAVE".ToCharArray());
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
                w.Write(rate); w.Write(rate); w.Write((short)1); w.Write((short)8);
                w.Write("data".ToCharArray()); w.Write(n);
                for (int i = 0; i < n; i++) w.Write((byte)128);
                w.Flush();
                return ms.ToArray();
            }
        }
    }
}
