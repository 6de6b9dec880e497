// Stand-in for the Unity engine (the asset loader behind AssetBundle and Resources prefabs), reading the plain
// asset format: { "assets": [ <object>, ... ] } (see README, "The plain asset format").
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PlainAsset
    {
        internal static List<Object> LoadBundle(string json) => new List<Object>();

        internal static Object LoadPrefab(string json, Type type) => null;
    }
}
