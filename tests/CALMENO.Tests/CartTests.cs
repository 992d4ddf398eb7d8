/*
 * Unit tests for cart and bonus arithmetic that build carts and stores in memory from hand-made
 * products. The Parts helpers give every test the same logger, a RESTClient aimed at a closed
 * local port and products stocked in city 2, so no sum here depends on a server reply.
 * CartSumTests fills Cart._rows directly and sets City, Increment, Promocode and bonus percents
 * before asking for totals. Each result is checked against arithmetic written out in the
 * assertion, so the expected value shows how it is made.
 */
using System;
using System.IO;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Static;
using CALMENO.Logging;
using CALMENO.RestLibrary;
using CALMENO.StoreRepository;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// The store's parts, with a client whose base address is a closed loopback port, so that a
    /// call made by mistake never leaves the machine.
    /// </summary>
    static class Parts
    {
        /// <summary>
        /// One logger writing under the temp folder, shared by every client and store the helpers
        /// create.
        /// </summary>
        public static Logger Log { get; } = new Logger(Path.GetTempPath());

        public static RESTClient Client()
        {
            // The environment variable is process-wide, so it also applies to any other client
            // built later in the same run.
            Environment.SetEnvironmentVariable("CALMENO_API_URL", "http://127.0.0.1:9/");
            return new RESTClient(Log);
        }

        public static Store Store()
        {
            // Each call passes a new Guid string, so no two stores get the same value for that
            // argument.
            return new Store(Log, Client(), "tests", Path.GetTempPath(), Guid.NewGuid().ToString());
        }

        /// <summary>
        /// A product with stock in city 2; country 1 is Russia.
        /// </summary>
        public static Product Product(int id, int price, int? sale = null, int country = 1, int stock = 10)
        {
            // The single CityStock is for city 2, the city the cart tests set, with 10 units
            // unless stock says otherwise.
            return new Product
            {
                Id = id, SKU = "SKU" + id, Name = "Товар " + id, MainPrice = price, MainSalePrice = sale, Country = country,
                Stocks = { new CityStock { CityId = 2, Quantity = stock } }
            };
        }
    }

    public class CartSumTests
    {
        static Cart CartOf(int increment, params CartLine[] lines)
        {
            // City 2 matches the stock Parts.Product creates; Increment is a percent markup, as
            // the 1000 to 1100 example below shows.
            var cart = new Cart(Parts.Client(), Parts.Log, null) { City = 2, Increment = increment };
            cart._rows.AddRange(lines);
            return cart;
        }

        [Fact]
        public void ResultTakesTheBestOfSalePromoAndPersonalDiscount()
        {
            // With a 10% city increment the full prices are 1100, 550 and (fixed) 300.
            var cart = CartOf(10,
                new CartLine { Product = Parts.Product(1, 1000, sale: 800), Quantity = 2 },
                new CartLine { Product = Parts.Product(2, 500), Quantity = 1 },
                new CartLine { Product = new Product { Id = 3, MainPrice = 300, FixedPrice = true }, Quantity = 1 });
            cart.Promocode = new Promocode { Promo = "P10", Discount = 10 };

            // Full sum: non-fixed prices are raised by the 10% increment, so 1000 becomes 1100 and
            // 500 becomes 550, while the fixed 300 stays.
            Assert.Equal(2 * 1100 + 550 + 300, cart.AllFullSum());
            // Store sum uses the sale price raised by the increment: 800 × 1.1 = 880, two units of
            // it.
            Assert.Equal(2 * 880 + 550 + 300, cart.AllStoreSum());
            // Sale 880 beats promo 990 and personal 935; personal 467 beats promo 495.
            Assert.Equal(2 * 880 + 467 + 300, cart.AllResultSum(15));
            // Without a personal discount the 10% promo wins for product 2: 550 − 55 = 495.
            Assert.Equal(2 * 880 + 495 + 300, cart.AllResultSum(null));
            Assert.Equal(2 * 1100 + 550 + 300 - (2 * 880 + 467 + 300), cart.AllResultDiscount(15));
            // Only product 1 has a sale: 1100 − 880 = 220 per unit.
            Assert.Equal(2 * 220, cart.AllDiscountSaleOnly(15));
            // Promo alone is 10% of each full price, 110 per unit of product 1 and 55 of product
            // 2; the fixed price gets none.
            Assert.Equal(2 * 110 + 55, cart.AllDiscountPromoOnly(15));
            // 15% of 1100 is 165; 15% of 550 is 82.5, which comes out as 83 here, matching 550 −
            // 467 above.
            Assert.Equal(2 * 165 + 83, cart.AllDiscountPersonalOnly(15));
        }

        [Fact]
        public void PromoPriceCoversItsQuantityLimitOnceTheStoreSumIsReached()
        {
            var product = Parts.Product(1, 1000);
            var cart = CartOf(0, new CartLine { Product = product, Quantity = 5 });
            cart.Promocode = new Promocode { ProductsWithReducedPrice = { new ProductPromoPrice { ProductId = 1, PromoPrice = 600, QuantityLimit = 2 } } };

            // The promo price 600 covers only the first 2 of 5 units; the other 3 stay at 1000.
            Assert.Equal(2 * 600 + 3 * 1000, cart.AllResultSum(null));
            // The catalogue product and the stored line stay as they were.
            Assert.Null(product.MainSalePrice);
            Assert.Equal(5, cart._rows[0].Quantity);

            // A threshold of 5001 is above the 5000 store sum of five units at 1000, so the promo
            // price no longer applies and the total is 5 × 1000.
            cart.Promocode.ProductPromoPriceSum = 5001;
            Assert.Equal(5000, cart.AllResultSum(null));
        }

        [Fact]
        public void BonusDebitIsCappedByTheCartBonusAndTheBalance()
        {
            var store = Parts.Store();
            store.Cart.City = 2;
            store.Cart._rows.Add(new CartLine { Product = Parts.Product(1, 1000, country: 1), Quantity = 1 });
            store.Cart._rows.Add(new CartLine { Product = Parts.Product(2, 1000, country: 3), Quantity = 1 });
            store.Cart.BaseBonusPercent = 10;
            store.Cart.ImportBonusPercent = 5;
            store.Profile.User.UserDiscount = new UserDiscount { CurrentBonus = 120 };

            // 10% of the local product and 5% of the imported one.
            Assert.Equal(150, store.MaxBonusSum);
            // Str2Int turns the text into a number; a debit of 500 is cut to the 120 balance,
            // which is below the 150 cap.
            store.BonusDebit = "500".Str2Int();
            Assert.Equal(120, store.BonusDebit);
            Assert.Equal(2000 - 120, store.CartResultSum);
            // Bonus credit is the cart bonus left after the debit: 150 − 120 = 30.
            Assert.Equal(150 - 120, store.BonusCredit);

            // Text that doesn't parse ends with no debit taken, so the full 2000 is due.
            store.BonusDebit = "5x".Str2Int();
            Assert.Equal(2000, store.CartResultSum);
        }
    }
}
