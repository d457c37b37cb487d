// Stand-in for the phone's share sheet plug-in: prints what would be shared.
namespace SocialConnector
{
    public static class SocialConnector
    {
        public static void Share(string text, string url, string imagePath)
        {
            System.Console.WriteLine("share: " + text.Replace("\n", " ") + " | " + url + " | " + imagePath);
        }
    }
}
