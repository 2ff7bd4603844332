/*
 * Data holder with a single integer height.
 */
namespace Music
{
    public class ImageAttributes
    {
        public int height { get; set; }
    }
}
