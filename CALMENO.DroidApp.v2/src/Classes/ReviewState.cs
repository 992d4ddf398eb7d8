/*
 * Plain holder for a review's ratio, text and image URI.
 */
namespace CALMENO.DroidApp.v2.Classes
{
    public class ReviewState
    {
        public int Ratio { get; set; }
        public string Text { get; set; }
        public string ImageUri { get; set; }
    }
}
