// Stand-in for I2 Localization's RegisterGlobalParameters (the asset is not available here): while
// enabled, the component gives values to the "{[NAME]}" parameters of every translation.
using UnityEngine;

namespace I2.Loc
{
    public class RegisterGlobalParameters : MonoBehaviour
    {
        public virtual void OnEnable()
        {
            LocalizationManager.RegisterParameters(this);
        }

        public virtual void OnDisable()
        {
            LocalizationManager.UnregisterParameters(this);
        }

        /// <summary>The value of a parameter, or null when this component has none for it.</summary>
        public virtual string GetParameterValue(string ParamName)
        {
            return null;
        }
    }
}
