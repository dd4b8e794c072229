// Stand-in for Crosstales Radio's RadioStation model (the asset is not available here): a station's
// name and stream URL.
namespace Crosstales.Radio.Model
{
    [System.Serializable]
    public class RadioStation
    {
        public string Name = "";

        public string Url = "";

        public RadioStation()
        {
        }

        public RadioStation(string name, string url)
        {
            Name = name;
            Url = url;
        }
    }
}
