// Stand-in for the picture type of the UI framework, which doesn't run here and isn't rebuilt:
// an empty class, so that the library builds and its callers can make pictures.
namespace System.Windows.Media {
    public class ImageSource {
    }
}
