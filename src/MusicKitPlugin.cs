/*
 * Declares a component derived from UnitySingleton with no members of its own.
 */
using UnityEngine;
using MELLENIA.GUI;
using MELLENIA.Cache;
using MELLENIA.Constants;
using MELLENIA.Utils;
using MELLENIA.PlayerProfile;
using MELLENIA.Analytics;

public class MusicKitPlugin : UnitySingleton<MusicKitPlugin> {
}
