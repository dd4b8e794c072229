// Stand-in for I2 Localization's Localize component (the asset is not available here): translates its
// term, lets its callback change the translation (Localize.MainTranslation), applies the global
// parameters and writes the result to the TMP_Text or Text on the same object.
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        /// <summary>The translation being applied; valid (and changeable) during the callback.</summary>
        public static string MainTranslation;

        /// <summary>The component whose callback is running.</summary>
        public static Localize CurrentLocalizeComponent;

        [SerializeField]
        private string mTerm = "";

        /// <summary>Called during localization, before the translation is applied.</summary>
        public UnityEvent LocalizeEvent = new UnityEvent();

        public string Term
        {
            get => mTerm;
            set => SetTerm(value);
        }

        public void SetTerm(string primary)
        {
            mTerm = primary;
            OnLocalize(true);
        }

        private void OnEnable()
        {
            OnLocalize();
        }

        public void OnLocalize(bool Force = false)
        {
            if (!isActiveAndEnabled || string.IsNullOrEmpty(mTerm))
            {
                return;
            }
            MainTranslation = LocalizationManager.GetTranslation(mTerm, true, 0, true, false, null, null, true);
            CurrentLocalizeComponent = this;
            LocalizeEvent.Invoke();
            CurrentLocalizeComponent = null;
            string translation = LocalizationManager.ApplyGlobalParameters(MainTranslation);
            if (translation == null)
            {
                return;
            }
            TMP_Text tmp = GetComponent<TMP_Text>();
            if (tmp != null)
            {
                tmp.text = translation;
                return;
            }
            UnityEngine.UI.Text text = GetComponent<UnityEngine.UI.Text>();
            if (text != null)
            {
                text.text = translation;
            }
        }
    }
}
