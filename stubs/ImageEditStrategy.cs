using System.Windows.Media;

// Stand-in for the image editor's helper of the UI control suite. Decoding bytes or a file into a
// picture needs the UI framework's renderer, which is not rebuilt: only a value that already is
// a picture is taken.
namespace DevExpress.Xpf.Editors {
    public static class ImageEditStrategy {
        public static ImageSource GetImageFromData(object data) {
            return data as ImageSource;
        }
    }
}
