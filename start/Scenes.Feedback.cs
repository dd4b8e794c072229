/*
 * Builds the feedback form and wires its name, category, text, send button and popup into the one
 * FeedbackCollector on the form object.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// The main scene's feedback form under Canvas/Feedback: name, category, text, the send button
        /// and the popup. The form posts to the local server's form.
        /// </summary>
        private static void BuildFeedback(GameObject canvas, GameObject world)
        {
            Transform form = Ui.Obj("Feedback", canvas.transform).transform;
            FeedbackCollector feedback = form.gameObject.AddComponent<FeedbackCollector>();
            // The form's base address is settings.ServerUrl followed by "/forms/".
            Ui.Set(feedback, "kGFormBaseURL", settings.ServerUrl + "/forms/");

            Ui.Set(feedback, "inpName", Ui.Add<TMP_InputField>("Name", form));
            TMP_Dropdown category = Ui.Add<TMP_Dropdown>("Category", form);
            category.captionText = Ui.Tmp("Label", category.transform);
            // There are four categories in this order, so each one's position is its dropdown
            // index, from 0 for General to 3 for Other.
            category.AddOptions(new List<string> { "General", "Bug Report", "Feature Request", "Other" });
            Ui.Set(feedback, "ddlCategory", category);
            Ui.Set(feedback, "inpFeedback", Ui.Add<TMP_InputField>("Text", form));

            Button submit = Ui.Button("SubmitButton", form);
            Ui.Set(feedback, "btnSubmit", submit);
            // The submit button's label starts as "Send Feedback" and is handed to the collector
            // as btnSubmitText.
            Ui.Set(feedback, "btnSubmitText", Ui.Tmp("Label", submit.transform, "Send Feedback"));

            Transform popup = Ui.Obj("Popup", form).transform;
            Ui.Set(feedback, "popupPanel", popup.gameObject);
            Ui.Set(feedback, "popupText", Ui.Tmp("Message", popup));
        }
    }
}
