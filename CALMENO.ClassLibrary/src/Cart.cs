using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CALMENO.ClassLibrary
{
    /// <summary>
    /// One cart row and its money. Per unit there are four prices: the full price (the city's
    /// MainPrice), the store price (the sale price), the promo price (the full price less the
    /// promo code's percent) and the personal price (the full price less the personal discount
    /// percent). Discounts do not add up: the result price is the lowest of the four. Percent
    /// prices are rounded down to whole roubles, and fixed-price products and certificates get no
    /// discount. Every sum is a unit price times Quantity. The rows are taken but not needed: no
    /// price depends on the other lines.
    /// </summary>
    public class CartLine
    {
        /// <summary>
        /// Goods made here earn the base bonus percent, others the import percent; the code is
        /// "Россия" in ProductStaticDefinitions.Country.
        /// </summary>
        const int LocalCountry = 1;

        public Product Product { get; set; }
        public int Quantity { get; set; }

        /// <summary>
        /// A separate line that shares the product.
        /// </summary>
        public CartLine Copy()
        {
            return (CartLine)MemberwiseClone();
        }

        int FullPrice(int cityId, int priceIncrement)
        {
            return Product.GetMainPriceForCityID(cityId, priceIncrement);
        }

        int StorePrice(int cityId, int priceIncrement)
        {
            return Product.GetResultPriceForCityID(cityId, priceIncrement);
        }

        int PercentOff(int cityId, int priceIncrement, int? percent)
        {
            var full = FullPrice(cityId, priceIncrement);
            if (Product.Fixed)
                return full;
            return full * (100 - (percent ?? 0)) / 100;
        }

        public int GetRowFullSum(int cityId, int priceIncrement)
        {
            return FullPrice(cityId, priceIncrement) * Quantity;
        }

        public int GetRowStoreSum(int cityId, int priceIncrement, List<CartLine> rows)
        {
            return StorePrice(cityId, priceIncrement) * Quantity;
        }

        public int GetResultProductPrice(int cityId, Promocode promocode, int? discount, int priceIncrement, List<CartLine> rows)
        {
            return Math.Min(StorePrice(cityId, priceIncrement),
                Math.Min(PercentOff(cityId, priceIncrement, promocode?.Discount), PercentOff(cityId, priceIncrement, discount)));
        }

        public int GetRowResultSum(int cityId, Promocode promocode, int? discount, int priceIncrement, List<CartLine> rows)
        {
            return GetResultProductPrice(cityId, promocode, discount, priceIncrement, rows) * Quantity;
        }

        public int GetRowResultSumSaleOnly(int cityId, Promocode promocode, int? discount, int priceIncrement, List<CartLine> rows)
        {
            return GetRowStoreSum(cityId, priceIncrement, rows);
        }

        public int GetRowResultSumPromoOnly(int cityId, Promocode promocode, int? discount, int priceIncrement, List<CartLine> rows)
        {
            return PercentOff(cityId, priceIncrement, promocode?.Discount) * Quantity;
        }

        public int GetRowResultSumDiscountOnly(int cityId, Promocode promocode, int? discount, int priceIncrement, List<CartLine> rows)
        {
            return PercentOff(cityId, priceIncrement, discount) * Quantity;
        }

        /// <summary>
        /// Bonus points of the row: its result sum times the base or import percent, rounded down.
        /// </summary>
        public int GetRowBonusSumByCountry(int cityId, Promocode promocode, int? discount, int priceIncrement, List<CartLine> rows, int baseBonusPercent, int importBonusPercent)
        {
            var percent = Product.ResultCountry == LocalCountry ? baseBonusPercent : importBonusPercent;
            return GetRowResultSum(cityId, promocode, discount, priceIncrement, rows) * percent / 100;
        }

        public bool NotAvailableForExpress(int cityId)
        {
            return Product.IsNotAvailableForExpress(cityId);
        }
    }

    /// <summary>
    /// The cart kept in a local file.
    /// </summary>
    public class CartJson
    {
        public DateTime UpdatedDate { get; set; }
        public List<CartRowJson> CartRows { get; set; } = new List<CartRowJson>();
    }

    public class CartRowJson
    {
        public string SKU { get; set; }
        public int Quantity { get; set; }
    }

    /// <summary>
    /// A row of the cart kept on the server.
    /// </summary>
    public class IdQuantity
    {
        public int Id { get; set; }
        public int Quantity { get; set; }
    }

    public class SKUQuantity
    {
        public string SKU { get; set; }
        public int Quantity { get; set; }
    }

    /// <summary>
    /// A promo code: Discount is a percent off the full price of every row; ProductsWithReducedPrice
    /// gives single products a promo price once the store sum reaches ProductPromoPriceSum.
    /// </summary>
    public class Promocode
    {
        public string Promo { get; set; }
        public int Discount { get; set; }
        public DateTime Enddate { get; set; }
        public List<Gift> Gifts { get; set; } = new List<Gift>();
        public List<ProductPromoPrice> ProductsWithReducedPrice { get; set; } = new List<ProductPromoPrice>();
        public int ProductPromoPriceSum { get; set; }
        public bool AllowMultipleProduct { get; set; }
    }

    public class ProductPromoPrice
    {
        public int ProductId { get; set; }
        public int? PromoPrice { get; set; }
        public int QuantityLimit { get; set; }
    }

    /// <summary>
    /// A gift of a promo code: one product of SKUs, from a cart sum of Sum when set. A gift with
    /// no ValidTill never ends.
    /// </summary>
    public class Gift
    {
        public int Id { get; set; }
        public List<string> SKUs { get; set; } = new List<string>();
        public int? Sum { get; set; }
        public DateTime? ValidTill { get; set; }

        [JsonIgnore]
        public bool IsValid
        {
            get { return ValidTill >= DateTime.Today; }
        }

        [JsonIgnore]
        public bool IsInfinite
        {
            get { return ValidTill == null; }
        }
    }

    public class GiftSelection
    {
        public Gift Gift { get; set; }
        public Product Product { get; set; }
        public int BonusPrice { get; set; }
    }

    /// <summary>
    /// A gift certificate worth Value roubles.
    /// </summary>
    public class Certificate
    {
        public string UId { get; set; }
        public int Value { get; set; }
        public DateTime EndDate { get; set; }
    }
}
