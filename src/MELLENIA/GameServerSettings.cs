/*
 * Holds one API key, secret and preview and debug flags per GameServerType and copies the chosen
 * set into GameSparksSettings. A static preset table maps each server type to its settings. The
 * SelectedType setter applies a preset only when the value changes. Because the initial Live
 * selection never goes through the setter, Init must be called to apply it. A type with no preset
 * makes ApplySettings throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;
namespace MELLENIA
{
    public class GameServerSettings
    {
        /// <summary>
        /// Rejects a null or empty key or secret. The presets are built with this constructor in a
        /// static initializer, so an empty value there would fail type initialization.
        /// </summary>
        public GameServerSettings (string apiKey, string apiSecret, bool isPreview, bool isDebug)
        {
            if (string.IsNullOrEmpty (apiKey))
            {
                throw new ArgumentException ("apiKey is null or empty");
            }
            if (string.IsNullOrEmpty (apiSecret))
            {
                throw new ArgumentException ("apiSecret is null or empty");
            }

            _apiKey = apiKey;
            _apiSecret = apiSecret;
            _isPreview = isPreview;
            _isDebug = isDebug;
        }

        public string ApiKey { get { return _apiKey; } }
        public string ApiSecret { get { return _apiSecret; } }
        public bool IsPreview { get { return _isPreview; } }
        public bool IsDebug { get { return _isDebug; } }

        readonly string   _apiKey;
        readonly string   _apiSecret;
        readonly bool     _isPreview;
        readonly bool     _isDebug;

        /// <summary>
        /// Stage and Live share one key and secret and differ only in the preview flag, and every
        /// preset has debug off.
        /// </summary>
        static readonly Dictionary<GameServerType, GameServerSettings>  Presets = new Dictionary <GameServerType, GameServerSettings> ()
        {
            { GameServerType.Development,   new GameServerSettings ("YOUR_API_KEY_1", "YOUR_API_SECRET_1", true, false) },
            { GameServerType.Stage,         new GameServerSettings ("YOUR_API_KEY_2", "YOUR_API_SECRET_2", true, false) },
            { GameServerType.Live,          new GameServerSettings ("YOUR_API_KEY_2", "YOUR_API_SECRET_2", false, false) }
        };

        /// <summary>
        /// Returns null for a type with no entry in Presets.
        /// </summary>
        public static GameServerSettings GetPreset (GameServerType serverType)
        {
            GameServerSettings result = null;
            if (Presets.TryGetValue (serverType, out result))
            {
                return result;
            }
            return null;
        }

        public static GameServerType SelectedType
        {
            get { return _selectedType; }
            set
            {
                // Assigning the current value again does nothing, so reapplying the same preset
                // needs Init. The field is updated before ApplySettings runs, so if applying
                // throws, the new type stays selected anyway.
                if (value != _selectedType)
                {
                    _selectedType = value;
                    ApplySettings (_selectedType);
                }
            }
        }

        static void ApplySettings (GameServerSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException ("settings");
            }

            // Overwrites all four GameSparksSettings values at once, including DebugBuild, so a
            // debug flag set earlier is replaced by the preset's.
            GameSparksSettings.ApiKey         = settings.ApiKey;
            GameSparksSettings.ApiSecret      = settings.ApiSecret;
            GameSparksSettings.PreviewBuild   = settings.IsPreview;
            GameSparksSettings.DebugBuild     = settings.IsDebug;
        }

        static void ApplySettings (GameServerType serverType)
        {
            GameServerSettings settings = GetPreset (serverType);
            if (settings == null)
            {
                throw new InvalidOperationException ("Unknown settings preset");
            }
            ApplySettings (settings);
        }

        /// <summary>
        /// Not pushed to GameSparksSettings until Init runs or the setter assigns a different type.
        /// </summary>
        static GameServerType _selectedType = GameServerType.Live;

        public static void Init ()
        {
            ApplySettings (SelectedType);
        }
    }
}
