/*
 * Fills one row of the online user list with a DJ or user emoji, the name wrapped in a TextMeshPro
 * color tag, and an avatar sprite taken from ProfileManager's options.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UserListEntry : MonoBehaviour
{
    [SerializeField]
    private TMP_Text userNameText;

    [SerializeField]
    private Image avatarImage;

    public void Setup(
        string playerName,
        string color,
        bool isDJ,
        int avatarIndex
    )
    {
        string prefix =
            isDJ ? "📻 " : "👤 ";

        // color is inserted raw into the rich-text tag; "#FF0000" gives
        // "<color=#FF0000>Name</color>".
        userNameText.text =
            prefix +
            "<color=" + color + ">" +
            playerName +
            "</color>";

        // If the image, the profile manager or its options are missing, the name is still shown
        // and the sprite is left unchanged.
        if (avatarImage == null)
            return;

        if (
            ProfileManager.Instance == null
        )
        {
            return;
        }

        if (
            ProfileManager
            .Instance
            .avatarOptions == null
        )
        {
            return;
        }

        // An out-of-range index falls back to the first avatar; index 9 with four options shows
        // option 0.
        if (
            avatarIndex < 0 ||
            avatarIndex >=
            ProfileManager
            .Instance
            .avatarOptions.Length
        )
        {
            avatarIndex = 0;
        }

        avatarImage.sprite =
            ProfileManager
            .Instance
            .avatarOptions[avatarIndex];
    }
}
