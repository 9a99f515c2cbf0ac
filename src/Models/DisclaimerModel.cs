/*
 * A named block of text with a flag for its visibility.
 */
namespace MelveLia.Models
{
    public class DisclaimerModel
    {
        public string Name { get; set; }
        public string Content { get; set; }
        public bool IsVisible { get; set; }
    }
}
