/*
 * Drives a Unity server-selection screen. On Awake it reads the saved server type and debug flag
 * from PlayerPrefs, applies them through GameServerSettings and GameSparksSettings, fills the
 * dropdown with the enum names, and shows the restored choices in the dropdown and toggle. The
 * dropdown and toggle handlers apply each change at once and save it back under the same
 * PlayerPrefs keys. The other public methods start the game scene, delete player data or pass the
 * tutorial.
 */
using System;
using System.Collections.Generic;
using MELLENIA;
using MELLENIA.SingleAccountLogin;
using GameSparks.Api.Requests;
using GameSparks.Core;
using GameSparks.Unity;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MELLENIA.SelectServer
{
    public class SelectServerModule : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs keys for the selected server type and the debug flag.
        /// </summary>
        const string SELECTED_API = "54af5c9aeefd47b8755648cb5cf5d560";
        const string SELECTED_API_DEBUG = "91fe61f8beccbef965234960bec93af2";
        private GameServerType[] _selectionValues;
        private string[] _selectionOptions;
        public Dropdown SelectBackendDropdown;
        public Toggle IsDebugToggle;
        [SerializeField]
        private bool isDebug = true;
        private GameServerType _selectedOption = GameServerType.Stage;

        public void StartGame()
        {
            SceneManager.LoadScene("new GUI");
        }

        public void OnBackendSelected()
        {
            // The dropdown index matches _selectionValues because the options come from
            // Enum.GetNames, which lists them in the same order as Enum.GetValues.
            GameServerType selectedOption = _selectionValues[SelectBackendDropdown.value];
            UpdateSettings (selectedOption);
            PlayerPrefs.SetInt (SELECTED_API, (int)selectedOption);
        }

        public void OnDebugValueChanged()
        {
            // Sets DebugBuild directly, and any later preset change through GameServerSettings
            // overwrites it with the preset's IsDebug.
            GameSparksSettings.DebugBuild = IsDebugToggle.isOn;
            PlayerPrefs.SetInt(SELECTED_API_DEBUG, IsDebugToggle.isOn ? 1 : 0);
        }

        private void Awake()
        {
            GameSparksSettings instance = GameSparksSettings.Instance;
            LoadSettingsPreviouslySelected();
            _selectionValues = (GameServerType[])Enum.GetValues(typeof(GameServerType));
            List<string> options = new List<string>(Enum.GetNames(typeof(GameServerType)));
            SelectBackendDropdown.ClearOptions();
            SelectBackendDropdown.AddOptions(options);
            SelectBackendDropdown.value = Array.IndexOf(_selectionValues, _selectedOption);
            IsDebugToggle.isOn = isDebug;
        }
        

        private void LoadSettingsPreviouslySelected()
        {
            // Uses 2 when nothing is stored. The cast is unchecked, so a stored number with no
            // preset makes the SelectedType setter throw, unless it equals the current selection.
            _selectedOption = (GameServerType)PlayerPrefs.GetInt(SELECTED_API, 2);
            UpdateSettings(_selectedOption);
            // Debug is on when nothing is stored, and any stored value other than 1 means off.
            isDebug = PlayerPrefs.GetInt(SELECTED_API_DEBUG, 1) == 1;
            // Runs after UpdateSettings so the saved flag wins over the DebugBuild value the
            // preset just wrote.
            GameSparksSettings.DebugBuild = isDebug;
        }

        private void UpdateSettings(GameServerType serverType)
        { 
            GameServerSettings.SelectedType = serverType;
        }

        public void DeletePlayerData()
        {
            AccountLogin.DeletePlayerData(true);
        }

        public void PassTutorial()
        {
            TutorialManager.Instance.PassTutorial();
        }
    }
}
