/*
 * Holds a note's id and its local path exactly as given; neither can change once the object is
 * built.
 */
namespace SyriBex.Common
{
    public class LazyDownloading : ILazyDownloading
    {
        public LazyDownloading(string id, string path)
        {
            Id = id;
            Path = path;
        }

        public string Id { get; private set; }
        public string Path { get; private set; }
    }
}
