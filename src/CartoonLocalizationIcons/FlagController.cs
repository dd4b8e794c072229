/*
 * Cycles an Image through a serialized sprite list. It starts on a random sprite and then steps
 * with wrap-around, either from the arrow keys or from Arrow components calling ArrowLeft and
 * ArrowRight.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CartoonLocalizationIcons
{
    [HelpURL("https://assetstore.unity.com/packages/slug/225618")]
    public class FlagController : MonoBehaviour
    {
        [SerializeField] private Sprite[] sprites;

        private Image image;
        private int spriteIndex = 0;

        public void ArrowLeft()
        {
            spriteIndex--;

            // Wraps from the first sprite to the last; for example, index 0 with 4 sprites becomes
            // 3.
            if(spriteIndex < 0)
                spriteIndex = sprites.Length - 1;

            image.sprite = sprites[spriteIndex];
        }

        public void ArrowRight()
        {
            spriteIndex++;

            // Wraps past the last sprite back to index 0.
            if(spriteIndex == sprites.Length)
                spriteIndex = 0;

            image.sprite = sprites[spriteIndex];
        }

        void Start()
        {
            // The Image is fetched only here, so ArrowLeft and ArrowRight must not run before
            // Start.
            image = GetComponent<Image>();

            // Integer Random.Range excludes its upper bound, so the index stays within
            // 0..Length-1.
            spriteIndex = Random.Range(0, sprites.Length);
            image.sprite = sprites[spriteIndex];
        }

        void Update()
        {
            if(Input.GetKeyDown(KeyCode.LeftArrow))
            {
                ArrowLeft();
            }
            else if(Input.GetKeyDown(KeyCode.RightArrow))
            {
                ArrowRight();
            }
        }
    }
}
