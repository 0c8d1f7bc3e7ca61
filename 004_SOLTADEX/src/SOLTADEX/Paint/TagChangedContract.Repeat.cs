/*
 * Pairs an integer tag type with a tag string, neither is checked, and the string stays null until
 * set.
 */
namespace SOLTADEX.Paint
{
    public class TagChangedContract
    {
        private int tagType;

        public int TagType
        {
            get { return tagType; }
            set { tagType = value; }
        }

        private string tag;

        public string Tag
        {
            get { return tag; }
            set { tag = value; }
        }
    }
}
