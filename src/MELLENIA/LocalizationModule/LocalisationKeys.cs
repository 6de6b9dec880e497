/*
 * Holds only string constants, each equal to its own name. A value must change only together with
 * the matching key in the localisation data. The constants are kept in alphabetical order, so
 * related keys group by prefix.
 */
namespace MELLENIA.LocalizationModule
{
    /// <summary>
    /// Localisation keys of the start-up texts; each value is the key in the localisation data.
    /// </summary>
    public static class LocalisationKeys
    {
        /// <summary>
        /// Keys of the no, retry and yes button captions.
        /// </summary>
        public const string button_no = "button_no";
        public const string button_retry = "button_retry";
        public const string button_yes = "button_yes";
        /// <summary>
        /// Title and message keys of the existing-player popup, each with a _confirm variant.
        /// </summary>
        public const string existingplayerpopup_message = "existingplayerpopup_message";
        public const string existingplayerpopup_message_confirm = "existingplayerpopup_message_confirm";
        public const string existingplayerpopup_title = "existingplayerpopup_title";
        public const string existingplayerpopup_title_confirm = "existingplayerpopup_title_confirm";
        /// <summary>
        /// The loadingview_ keys: status lines, a hint text and a loading text.
        /// </summary>
        public const string loadingview_checking_packs = "loadingview_checking_packs";
        public const string loadingview_connectingtoserver = "loadingview_connectingtoserver";
        public const string loadingview_downloading_packs = "loadingview_downloading_packs";
        public const string loadingview_hint_text = "loadingview_hint_text";
        public const string loadingview_load_complete = "loadingview_load_complete";
        public const string loadingview_loading_text = "loadingview_loading_text";
        public const string loadingview_logged_in = "loadingview_logged_in";
        public const string loadingview_logging_in = "loadingview_logging_in";
        public const string loadingview_requesting_data = "loadingview_requesting_data";
        public const string loadingview_starting_up = "loadingview_starting_up";
        public const string loadingview_update_cache = "loadingview_update_cache";
        /// <summary>
        /// Title and text keys of the no-connection popup.
        /// </summary>
        public const string noconnectionpopup_text = "noconnectionpopup_text";
        public const string noconnectionpopup_title = "noconnectionpopup_title";
    }
}
