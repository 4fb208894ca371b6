using System.IO;

namespace Civil3DConnect.Utilities;

public class AppUtils
{
    public static string GetAppPath()
    {
        // Trims trailing slashes, so the result has no trailing separator; callers must add one
        // when joining paths.
        return Path.GetDirectoryName(typeof(AppUtils).Assembly.Location).TrimEnd("\\/".ToCharArray());
    }
}
