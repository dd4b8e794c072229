/*
 * Lets a UI Image show a picture loaded from a path. SetPath shows a spinner and hides the image.
 * It then passes the path to a registered IUrlImageHandler if its Load returns true, or otherwise
 * through UrlProxy to LoadQueue. ApplySprite sets the sprite and fades the image back in. Cancel
 * tells whichever loader was used to drop the request. Paths set before Start are only stored, and
 * they load once Start has found the Image and built the spinner.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UrlImagePro
{
    /// <summary>
    /// When Load returns true, UrlImage skips LoadQueue and routes later cancellations to this
    /// handler's Cancel.
    /// </summary>
    public interface IUrlImageHandler
    {
        bool Load(UrlImage urlImage);
        void Cancel(UrlImage urlImage);
    }

    public class UrlImage : MonoBehaviour
    {
        #region Serializable Field
        [SerializeField] private SpinnerSettings _spinner;

        /// <summary>
        /// only inserted by editor
        /// </summary>
        public string UrlPath;


        /// <summary>
        /// spinner size (used if no spinner graphic is supplied)
        /// </summary>
        public static float SpinnerSize = 50;
        #endregion

        #region private Fields
        Image _image;
        static Material _material;
        /// <summary>
        /// HideSpinner uses this to fade in only loads that took more than one frame.
        /// </summary>
        int _startedLoadingFrame;
        Graphic _spinnerGraphic;
        bool _started;
        /// <summary>
        /// Records which loader owns the current request so Cancel notifies the right one; None
        /// means there is nothing to cancel.
        /// </summary>
        ImageType _imageType = ImageType.None;
        bool _applied;
        public static IUrlImageHandler UrlImageHandler;
        /// <summary>
        /// LoadQueue applies this again to detect stale loads, so it should return the same string
        /// for the same input.
        /// </summary>
        public static Func<string, string> UrlProxy;
        private static Material GetSpinnerMaterial()
        {
            if (_material != null)
            {
                return _material;
            }
            _material = new Material(Shader.Find("UrlImagePro/Spinner"));
            _material.color = Color.white;

            return _material;
        }
        #endregion

        #region public static Fields
        public static bool LogsEnabled = true;
        #endregion

        #region unity methods
        private void Start()
        {
            _image = GetComponent<Image>();

            CreateSpinner();
            _started = true;

            if (Path != null)
            {
                SetPath(Path);
            }
        }

        private void OnEnable()
        {
            Invoke(nameof(CheckSprite), 0.1f);
        }

        private void CheckSprite()
        {
            if (_started && _image != null && _applied && _image.sprite == null && Path != null)
            {
                // Sprite shouldn't be null after applying it, but sometimes it ends up being null. In such cases - force reload of the sprite
                var oldPath = Path;
                Cancel();
                SetPath(oldPath);
            }
        }


        private void CreateSpinner()
        {
            // Without an assigned graphic, a child Image of SpinnerSize using the shared spinner
            // material is built; it stays hidden until ShowSpinner.
            if (_spinner.Graphic == null)
            {
                // create spinner
                var gameObject = new GameObject("Spinner");
                var rectTransform = gameObject.AddComponent<RectTransform>();
                rectTransform.SetParent(transform);

                rectTransform.anchoredPosition = new Vector2(0.5f, 0.5f);

                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, SpinnerSize);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, SpinnerSize);

                rectTransform.localScale = Vector3.one;
                var image = gameObject.AddComponent<Image>();
                image.material = GetSpinnerMaterial();
                _spinnerGraphic = image;
                _spinnerGraphic.enabled = false;
            }
            else
            {
                _spinnerGraphic = _spinner.Graphic;
            }
        }
        #endregion

        [Serializable]
        public class SpinnerSettings
        {
            public Graphic Graphic;
        }

        #region public methods
        [ContextMenu("Load")]
        public void LoadDefaultPath()
        {
            SetPath(UrlPath);
        }

        [ContextMenu("Clear Caches")]
        private void ClearCachesMenu()
        {
            ClearCaches();
        }
        public static void ClearCaches()
        {
            LoadQueue.ClearFileCache();
            LoadQueue.ClearMemoryCache();
        }

        public void SetPath(string path)
        {
            Path = path;
            if (_started)
            {
                if(_imageType != ImageType.None)
                {
                    Cancel();
                }
                // Set again because Cancel clears Path.
                Path = path;
                ShowSpinner();

                if (UrlImageHandler != null && UrlImageHandler.Load(this))
                {
                    _imageType = ImageType.Custom;
                    return;
                }

                _imageType = ImageType.Url;
                if(UrlProxy != null)
                {
                    path = UrlProxy(path);
                }
                // A path that is not an absolute URI after proxying makes LoadQueue throw
                // UriFormatException.
                LoadQueue.SetPath(this, path);
            }
        }
        #endregion

        #region private methods
        void ShowSpinner()
        {

            if (_spinnerGraphic != null)
            {
                _spinnerGraphic.enabled = true;
            }
            _image.CrossFadeAlpha(0, 0, false);
            _startedLoadingFrame = Time.frameCount;
        }


        void HideSpinner()
        {
            if (_spinnerGraphic != null)
            {
                _spinnerGraphic.enabled = false;
            }

            // If loading started on frame 100, applying on frame 101 (or on frame 100 itself, as
            // with a memory-cache hit) shows the image at once; frame 102 or later fades it in
            // over 0.2 s.
            bool crossFade = (Time.frameCount - _startedLoadingFrame) > 1;

            if (_image != null)
            {
                _image.CrossFadeAlpha(1, crossFade ? 0.2f : 0f, false);
            }
        }
        #endregion

        #region public Properties
        public string Path
        {
            get; private set;
        }
        #endregion

        #region public methods

        public void ApplySprite(Sprite sprite)
        {
            // Unity's == treats a destroyed component as null, so sprites arriving after
            // destruction are ignored.
            if (this == null)
            {
                return; // after destroy
            }
            if (_image != null)
            {
                _image.sprite = sprite;
                _applied = true;
            }
            HideSpinner();
        }

        /// <summary>
        /// Path is cleared after LoadQueue.Cancel, which makes any download still in flight for
        /// this image discard its result; a later SetPath then starts with no owner.
        /// </summary>
        public void Cancel()
        {
            if(_imageType == ImageType.Custom && UrlImageHandler != null)
            {
                UrlImageHandler.Cancel(this);
            }
            if(_imageType == ImageType.Url)
            {
                LoadQueue.Cancel(this);
            }
            _imageType = ImageType.None;
            _applied = false;
            Path = null;
            HideSpinner();
        }


        private enum ImageType
        {
            None,
            Url,
            Custom
        }

        #endregion
    }
}
