/*
 * Lists the app's fragment screens, from catalog through contacts.
 */
namespace CALMENO.DroidApp.v2.Classes {
    public enum FragmentType {
        Catalog,
        Category,
        Product,
        Cart,
        Checkout,
        Favourites,
        Profile,
        Contacts
    }
}
