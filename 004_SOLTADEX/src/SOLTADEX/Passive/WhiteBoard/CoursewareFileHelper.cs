/*
 * Decides whether a file name is an image by its extension, ignoring case.
 */
namespace SOLTADEX.Passive.WhiteBoard;

public static class CoursewareFileHelper {
    public static bool IsImage(string fileName) {
        string fileNameLower = fileName.ToLower();
        bool result = false;

        // For example, "Slide1.JPG" lowercases to "slide1.jpg" and matches.
        if (fileNameLower.EndsWith(".png") || fileNameLower.EndsWith(".jpg") || fileNameLower.EndsWith(".bmp") ||
            fileNameLower.EndsWith(".gif")) {
            result = true;
        }

        return result;
    }
}
