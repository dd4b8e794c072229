/*
 * Copies a set of source texts and images onto display copies every frame, so any change to a
 * source shows on the next Update with no further wiring. Every reference is read each frame
 * without a null check, so each one must be assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LiveInfoDisplay : MonoBehaviour
{
    [Header("Source")]
    [SerializeField] private TMP_Text titleSource;
    [SerializeField] private TMP_Text descriptionSource;
    [SerializeField] private Image imageSource;

    [Header("Profile Source")]
    [SerializeField] private TMP_Text profileText1Source;
    [SerializeField] private TMP_Text profileText2Source;
    [SerializeField] private TMP_Text profileText3Source;
    [SerializeField] private Image profileImageSource;

    [Header("Display")]
    [SerializeField] private TMP_Text titleDisplay;
    [SerializeField] private TMP_Text descriptionDisplay;
    [SerializeField] private Image imageDisplay;

    [Header("Profile Display")]
    [SerializeField] private TMP_Text profileText1Display;
    [SerializeField] private TMP_Text profileText2Display;
    [SerializeField] private TMP_Text profileText3Display;
    [SerializeField] private Image profileImageDisplay;

    void Update()
    {
        titleDisplay.text = titleSource.text;
        descriptionDisplay.text = descriptionSource.text;

        imageDisplay.sprite = imageSource.sprite;
        // Copying the colour carries tint and alpha, so fades on the source also show on the copy.
        imageDisplay.color = imageSource.color;
        // enabled and the object's own active state are mirrored too, so hiding a source image hides
        // its copy and not only changes the sprite.
        imageDisplay.enabled = imageSource.enabled && imageSource.gameObject.activeSelf;

        profileText1Display.text = profileText1Source.text;
        profileText2Display.text = profileText2Source.text;
        profileText3Display.text = profileText3Source.text;

        profileImageDisplay.sprite = profileImageSource.sprite;
        profileImageDisplay.color = profileImageSource.color;
        // Unlike imageDisplay above, this copy's visibility follows only the source component's
        // enabled flag.
        profileImageDisplay.enabled = profileImageSource.enabled;
    }
}
