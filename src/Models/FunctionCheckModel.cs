/*
 * A named text item with a background image reference and a position, both held as strings.
 */
namespace MelveLia.Models
{
    public class FunctionCheckModel
    {
        public string Name { get; set; }
        public string Content { get; set; }
        public string BackgroundImageRef { get; set; }
        public string Position { get; set; }
    }
}
