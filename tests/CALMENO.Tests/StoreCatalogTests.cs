/*
 * Checks the store's in-memory catalogue ordering and its search cache, with no server, on
 * products built by the Parts helpers. Each sort order is checked on a small set of products whose
 * prices, sale prices, ratios and ages differ, so every order gives a different sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Enums;
using CALMENO.StoreRepository;
using Xunit;

namespace CALMENO.Tests
{
    public class StoreCatalogTests
    {
        /// <summary>
        /// Builds a product in category 1 whose DateAdded is daysOld days before today; stock
        /// defaults to 10.
        /// </summary>
        static Product Item(int id, int price, int? sale, int popularity, double? ratio, int daysOld, int stock = 10)
        {
            var product = Parts.Product(id, price, sale, stock: stock);
            product.CategoryIds.Add(1);
            product.Popularity = popularity;
            product.Ratio = ratio;
            product.DateAdded = DateTime.Today.AddDays(-daysOld);
            return product;
        }

        [Fact]
        public void CategoryListFollowsTheSortOrder()
        {
            var store = Parts.Store();
            store.Catalog.City = 2;
            store.Catalog.Categories = new List<Category> { new Category { Id = 1 }, new Category { Id = 2, ForNew = true } };
            var excluded = Item(5, 100, null, 0, null, 1);
            // Product 5 is excluded for city 2, the catalogue's city, so it never appears.
            excluded.ExludedCitys.Add(new ExcludedCity { CId = 2 });
            store.Catalog.Products = new List<Product>
            {
                Item(1, 500, null, 9, 4, 10), Item(2, 900, 300, 5, 5, 40), Item(3, 700, null, 1, null, 1),
                Item(4, 100, null, 7, 3, 5, stock: 0), excluded
            };
            int[] Ids(int category) => store.GetProductsByCategory(category).Select(p => p.Id).ToArray();

            // The sort list maps its row positions 0..n-1 to values; 0 is the default order.
            Assert.Equal(Enumerable.Range(0, 5), Enum.GetValues<CatalogOrder>().Select(o => (int)o));
            // The default order of category 1 lists 1, 2 and 3; product 4 is left out with stock
            // 0, and product 5 with its excluded city.
            Assert.Equal(new[] { 1, 2, 3 }, Ids(1));
            // Category 2 is marked ForNew and lists the same products, newest first: 3 (1 day), 1
            // (10 days), 2 (40 days).
            Assert.Equal(new[] { 3, 1, 2 }, Ids(2));
            store.SortOrder = CatalogOrder.ByPriceAsc;
            // Product 2 comes first because its sale price of 300 counts, not its price of 900;
            // then come 500 and 700.
            Assert.Equal(new[] { 2, 1, 3 }, Ids(1));
            store.SortOrder = CatalogOrder.ByPriceDesc;
            Assert.Equal(new[] { 3, 1, 2 }, Ids(1));
            store.SortOrder = CatalogOrder.ByRatio;
            // Ratios 5 and 4 come first, and product 3, with no ratio, comes last.
            Assert.Equal(new[] { 2, 1, 3 }, Ids(2));
        }

        [Fact]
        public void SearchCacheKeepsTheLastFiveQueries()
        {
            var search = new Search();
            for (int i = 1; i <= 5; i++)
                search.SetSearchResult("q" + i, new List<Product> { Parts.Product(i, 100) });
            var again = new List<Product>();
            // Setting q2 again replaces its list without adding a sixth entry.
            search.SetSearchResult("q2", again);

            Assert.Same(again, search.GetSearchByString("q2"));
            Assert.NotNull(search.GetSearchByString("q1"));
            search.SetSearchResult("q6", new List<Product>());
            // Adding q6 pushes out q1, the oldest of the five.
            Assert.Null(search.GetSearchByString("q1"));
            Assert.NotNull(search.GetSearchByString("q5"));
            Assert.Equal("q6", search.LastSearch.Key);
        }
    }
}
