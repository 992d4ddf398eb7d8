namespace CALMENO.ClassLibrary.Utils
{
    /// <summary>
    /// What a main-page banner opens: its uri names a category, a product page or a content page.
    /// </summary>
    public enum BannerLinkType
    {
        Category = 0,
        Product = 1,
        WebLink = 2
    }
}
