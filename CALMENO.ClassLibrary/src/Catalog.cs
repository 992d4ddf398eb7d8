using System;
using System.Collections.Generic;
using System.Linq;
using CALMENO.ClassLibrary.Static;
using CALMENO.ClassLibrary.Utils;
using Newtonsoft.Json;

namespace CALMENO.ClassLibrary
{
    /// <summary>
    /// A city where a product or category is not sold.
    /// </summary>
    public class ExcludedCity
    {
        public int CId { get; set; }
    }

    /// <summary>
    /// Stock of a product in one city. NoExpress keeps the product out of express delivery there.
    /// </summary>
    public class CityStock
    {
        public int CityId { get; set; }
        public int Quantity { get; set; }
        public bool NoExpress { get; set; }
    }

    /// <summary>
    /// A catalogue product with its stock per city. Prices are the same in every city but for the
    /// city's price increment, a percent added to MainPrice and MainSalePrice and rounded down to
    /// whole roubles. Fixed-price products and certificates always cost MainPrice.
    /// </summary>
    public class Product
    {
        public int Id { get; set; }
        public string SKU { get; set; }
        public string Name { get; set; }
        public List<int> CategoryIds { get; set; } = new List<int>();
        public int Country { get; set; }
        public bool IsGroup { get; set; }
        public DateTime DateAdded { get; set; }
        public bool FixedPrice { get; set; }
        public bool IsCertificate { get; set; }
        public bool IsPackVariant { get; set; }
        public int MainCategory { get; set; }
        public string MainImage { get; set; }
        public int MainPrice { get; set; }
        public int? MainSalePrice { get; set; }
        public string Page { get; set; }
        public int PointsPrice { get; set; }
        public int MaximumInOrder { get; set; }
        public List<ExcludedCity> ExludedCitys { get; set; } = new List<ExcludedCity>();
        public bool ForceNew { get; set; }
        public List<string> groupProductsSKUs { get; set; } = new List<string>();
        public int Popularity { get; set; }
        public double? Ratio { get; set; }
        public string Excerpt { get; set; }
        public int? Portions { get; set; }
        public string PortionsString { get; set; }
        public int? Weight { get; set; }
        public List<CityStock> Stocks { get; set; } = new List<CityStock>();

        /// <summary>
        /// Members of a group, linked by the catalogue from groupProductsSKUs after a sync. Not
        /// sent, so a group that lists itself cannot make a loop.
        /// </summary>
        [JsonIgnore]
        public List<Product> Products { get; set; } = new List<Product>();

        /// <summary>
        /// Country is a code of ProductStaticDefinitions.Country; a code outside it counts as 0.
        /// </summary>
        [JsonIgnore]
        public int ResultCountry
        {
            get { return Country > 0 && Country < ProductStaticDefinitions.Country.Length ? Country : 0; }
        }

        /// <summary>
        /// Fixed-price products and certificates take no increment and no discount.
        /// </summary>
        internal bool Fixed
        {
            get { return FixedPrice || IsCertificate; }
        }

        public Product Copy()
        {
            return (Product)MemberwiseClone();
        }

        public bool AvaliableForCity(int cityId)
        {
            return ExludedCitys == null || !ExludedCitys.Any(ec => ec.CId == cityId);
        }

        CityStock StockForCity(int cityId)
        {
            return Stocks?.FirstOrDefault(s => s.CityId == cityId);
        }

        public int GetQuantityForCityID(int cityId)
        {
            return StockForCity(cityId)?.Quantity ?? 0;
        }

        /// <summary>
        /// Certificates are electronic and always in stock.
        /// </summary>
        public bool InStockForCity(int cityId)
        {
            return IsCertificate || GetQuantityForCityID(cityId) > 0;
        }

        /// <summary>
        /// Express goes only from a city's own stock, so a product without a stock record in the
        /// city, or with NoExpress there, cannot go by express.
        /// </summary>
        public bool IsNotAvailableForExpress(int cityId)
        {
            return StockForCity(cityId)?.NoExpress ?? true;
        }

        /// <summary>
        /// Stock level for the signal bars: one bar per started five units, at most five.
        /// </summary>
        public int GetQuantityRatioForCityID(int cityId)
        {
            return Math.Min(5, (GetQuantityForCityID(cityId) + 4) / 5);
        }

        public string GetQuantityStringForCityID(int cityId)
        {
            var quantity = GetQuantityForCityID(cityId);
            if (quantity > 0)
                return $"В наличии {quantity} шт.";
            return InStockForCity(cityId) ? "В наличии" : "Нет в наличии";
        }

        /// <summary>
        /// The full price, shown crossed out when the selling price is lower.
        /// </summary>
        public int GetMainPriceForCityID(int cityId, int priceIncrement)
        {
            return Fixed ? MainPrice : MainPrice * (100 + priceIncrement) / 100;
        }

        /// <summary>
        /// The selling price: the sale price when set and lower, else the full price.
        /// </summary>
        public int GetResultPriceForCityID(int cityId, int priceIncrement)
        {
            if (Fixed)
                return MainPrice;
            return Math.Min(MainSalePrice ?? MainPrice, MainPrice) * (100 + priceIncrement) / 100;
        }
    }

    public class Category
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string URI { get; set; }
        public string BackgroundIcon { get; set; }
        public int OrderNumber { get; set; }
        public bool ForNew { get; set; }
        public bool ForCert { get; set; }
        public bool ForExpress { get; set; }
        public bool Pack { get; set; }
        public List<ExcludedCity> ExludedCitys { get; set; } = new List<ExcludedCity>();
    }

    /// <summary>
    /// A main-page banner: imageRediz is the image URL, uri the site page it opens.
    /// </summary>
    public class Banner
    {
        public BannerLinkType LinkType { get; set; }
        public string imageRediz { get; set; }
        public string uri { get; set; }
    }

    /// <summary>
    /// A product review; Rating is 1..5, Image a file name or null.
    /// </summary>
    public class Comment
    {
        public string Author { get; set; }
        public string Content { get; set; }
        public DateTime Date { get; set; }
        public string Image { get; set; }
        public int Rating { get; set; }
    }

    /// <summary>
    /// Description is HTML.
    /// </summary>
    public class ProductDescripton
    {
        public string Description { get; set; }
    }

    public class CompanyInfo
    {
        public string Phone { get; set; }
        public string PublicOfferLink { get; set; }
        public string Name { get; set; }
        public string Inn { get; set; }
        public string Ogrn { get; set; }
        public string FactAddress { get; set; }
    }
}
