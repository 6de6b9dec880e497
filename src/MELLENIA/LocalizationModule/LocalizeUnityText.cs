/*
 * Keeps a legacy UI Text showing Localization.Get(LocalizationKey). The text is set on enable, at
 * Start, after the first frame and on each EvLocaleUpdated.
 */
using TMPro;
using UnityEngine;
using MELLENIA.Utils;
using MELLENIA.BackendConnection;
using System.Collections;
using UnityEngine.UI;
using MELLENIA.LocalizationModule;

namespace MELLENIA.LocalizationModule
{
    [RequireComponent(typeof(Text))]
    public class LocalizeUnityText : MonoBehaviour
    {
        public string LocalizationKey;
        Text _textMesh;
        bool _localized = false;

        IEnumerator Start() //если локала уже проинята бэком, то запускаем таймер что бы проапдейтить еще раз после того как создасться сам объект.
        {
            // Subscribing here rather than in OnEnable keeps the handler attached while the object
            // is disabled; it is removed only in OnDestroy.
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

        /// <summary>
        /// OnEnable runs before Start, so the first text is set before the event subscription
        /// exists.
        /// </summary>
        public void OnEnable()
        {
            if (!_localized)
            {
                SetupLabel();
            }
        }

        void SetupLabel()
        {
            if (gameObject == null)
            {
                Localization.Instance.EvLocaleUpdated -= OnLocalizationChanged;
                return;
            }
            if (_textMesh == null)
            {
                _textMesh = GetComponent<Text>();
            }

            if (_textMesh == null)
            {
                return;
            }

            // An unknown or empty key leaves the label showing the trimmed key text.
            _textMesh.text = Localization.Instance.Get(LocalizationKey);
            _localized = true;
        }

        public void OnDestroy()
        {
            Localization.Instance.EvLocaleUpdated -= OnLocalizationChanged;
        }

    }
}
