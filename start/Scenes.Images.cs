using UnityEngine;
using UnityEngine.UI;
using UrlImagePro;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// Pictures from URLs under Canvas/Images: three UrlImages of the server's content pictures, with
        /// buttons that load them all and clear the caches; an AsyncImageLoader that fills a RawImage and an
        /// Image; the web gallery, which puts one Image per picture under Gallery/GalleryParent.
        /// </summary>
        private static void BuildImages(GameObject canvas, GameObject world)
        {
            Transform images = Ui.Obj("Images", canvas.transform).transform;

            Transform urls = Ui.Obj("Urls", images).transform;
            Button loadAll = Ui.Button("LoadAll", urls);
            foreach (string name in new[] { "Morning", "Evening", "Night" })
            {
                UrlImage picture = Ui.Add<Image>(name, urls).gameObject.AddComponent<UrlImage>();
                picture.UrlPath = settings.ServerUrl + "/content/images/" + name.ToLowerInvariant() + ".png";
                loadAll.onClick.AddListener(picture.LoadDefaultPath);
            }
            Ui.Button("ClearCaches", urls, UrlImage.ClearCaches);

            AsyncImageLoader loader = Ui.Add<AsyncImageLoader>("Async", images);
            Ui.Set(loader, "imageUrl", settings.ServerUrl + "/content/images/evening.png");
            Ui.Set(loader, "rawImage", Ui.Add<RawImage>("Raw", loader.transform));
            Ui.Set(loader, "image", Ui.Add<Image>("Sprite", loader.transform));

            WebGalleryDownloader gallery = Ui.Add<WebGalleryDownloader>("Gallery", images);
            Ui.Set(gallery, "folderUrl", settings.ServerUrl + "/gallery");
            Ui.Set(gallery, "imagePrefab", Host.Prefab("GalleryImage").AddComponent<Image>());
        }
    }
}
