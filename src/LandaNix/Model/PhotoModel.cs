/*
 * A photo sent as a name and string data, and the id, photo and URL returned after adding one.
 */
using System.Windows;

namespace LandaNix.Model
{
    public class PhotoModel
    {
        public string Name { get; set; }
        public string Data { get; set; }
    }

    public class AddPhotoResultModel
    {
        public int Id { get; set; }

        public string Photo { get; set; }

        public string Url { get; set; }
    }
}
