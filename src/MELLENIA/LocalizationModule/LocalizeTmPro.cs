/*
 * Keeps a TextMeshPro label showing the localized string for LocalizationKey. The text is set on
 * enable, at Start, again at the end of the first frame and on each EvLocaleUpdated. The component
 * unsubscribes from the event on destroy.
 */
using TMPro;
using UnityEngine;
using MELLENIA.Utils;
using MELLENIA.BackendConnection;
using System.Collections;
using UnityEngine.UI;
using MELLENIA.LocalizationModule;
using MELLENIA.Cache;

namespace MELLENIA.LocalizationModule
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class LocalizeTmPro : MonoBehaviour
    {
        public string LocalizationKey;
        TextMeshProUGUI _textMesh;
        /// <summary>
        /// False until the first SetupLabel; OnEnable uses it to avoid rewriting the text on every
        /// re-enable.
        /// </summary>
        bool _localized = false;

        IEnumerator Start() //если локала уже проинята бэком, то запускаем таймер что бы проапдейтить еще раз после того как создасться сам объект.
        {
            Localization.Instance.EvLocaleUpdated += OnLocalizationChanged;
            SetupLabel();
            yield return new WaitForEndOfFrame();
            SetupLabel();
        }

        public void OnLocalizationChanged()
        {
            _localized = false;
            SetupLabel();
        }

        public void OnEnable()
        {
            if (!_localized)
            {
                SetupLabel();
            }
        }

        void SetupLabel()
        {
            // Detaches the handler instead of touching the label when a call arrives after the
            // object is gone.
            if (gameObject == null)
            {
                Localization.Instance.EvLocaleUpdated -= OnLocalizationChanged;
                return;
            }
            if (_textMesh == null)
            {
                _textMesh = GetComponent<TextMeshProUGUI>();
            }

            if (_textMesh == null)
            {
                return;
            }

            // A missing key shows the key text itself, because Get falls back to it.
            _textMesh.text = Localization.Instance.Get(LocalizationKey);
            _localized = true;
        }

        public void OnDestroy()
        {
            Localization.Instance.EvLocaleUpdated -= OnLocalizationChanged;
        }
    }
}
