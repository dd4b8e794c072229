/*
 * Localization callback that replaces {PLAYER_COLOR} in the translation being processed with the
 * translated "Color/Red" term, skipping empty translations.
 */
using UnityEngine;

namespace I2.Loc
{
	public class CallbackNotification : MonoBehaviour
	{
		public void OnModifyLocalization ()
		{
			if (string.IsNullOrEmpty(Localize.MainTranslation))
				return;

			string Red = LocalizationManager.GetTranslation("Color/Red");

			// Modify the translation
			Localize.MainTranslation = Localize.MainTranslation.Replace("{PLAYER_COLOR}", Red );
		}
	}
}
