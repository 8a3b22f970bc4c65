// Stand-ins for the gallery (NativeGallery) and the share sheet (NativeShare): the gallery writes
// to <persistentDataPath>/Gallery/<album>/<file name>; the share sheet logs what it would share.
// Only the members the scripts call.
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public delegate void MediaSaveCallback(string error);

    static void Save(byte[] bytes, string album, string filename, MediaSaveCallback callback)
    {
        var dir = Path.Combine(Application.persistentDataPath, "Gallery", album);
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, filename), bytes);
        callback?.Invoke(null);
    }

    /// <summary>Writes the texture as PNG.</summary>
    public static void SaveImageToGallery(Texture2D image, string album, string filename, MediaSaveCallback callback = null)
    {
        Save(image.EncodeToPNG(), album, filename, callback);
    }

    public static void SaveVideoToGallery(byte[] mediaBytes, string album, string filename, MediaSaveCallback callback = null)
    {
        Save(mediaBytes, album, filename, callback);
    }
}

public class NativeShare
{
    public void ShareScreenshotWithText(string text, string subject, bool option, string path)
    {
        Debug.Log("NativeShare: screenshot " + path + " \"" + text + "\"");
    }
    public void ShareVideoWithText(string text, string subject, bool option, string path)
    {
        Debug.Log("NativeShare: video " + path + " \"" + text + "\"");
    }
}
