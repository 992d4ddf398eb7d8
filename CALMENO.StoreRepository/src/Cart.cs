/*
 * Holds a shopping cart as a list of product lines together with the applied promocode, gift
 * certificate, gifts and bonus settings, and turns them into totals. Changes such as adding,
 * removing and clearing act on the stored list, while every total reads the derived Rows view,
 * which may replace lines with reduced-price copies under the current promocode. Each per-line
 * calculation is delegated to CartLine and takes the city id and price increment, so City and
 * Increment should be set before totals are read. The async methods call the REST API to load a
 * promocode, a certificate, bonus percentages and the saved cart, and to save the cart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Api;
using CALMENO.Logging;
using CALMENO.RestLibrary;
using Newtonsoft.Json;

namespace CALMENO.StoreRepository
{
    public class Cart
    {
        public RESTClient Restclient { get; set; }
        public Logger Log { get; set; }
        /// <summary>
        /// Stored lines before any promocode adjustment. AddToCart merges by product id, so lines
        /// added through it stay one per product.
        /// </summary>
        public List<CartLine> _rows { get; set; }
        internal Promocode Promocode { get; set; }
        internal Certificate Certificate { get; set; }
        internal int BonusCredit { get; set; }
        internal int? BonusDebit { get; set; }
        /// <summary>
        /// Set by SetDiscounts together with ImportBonusPercent and passed into every row bonus
        /// calculation.
        /// </summary>
        internal int BaseBonusPercent { get; set; }
        internal int ImportBonusPercent { get; set; }
        internal List<int> LocalCountrys { get; set; }
        internal Gift Gift { get;  set; }
        internal Product GiftProduct { get; set; }
        internal int GiftForPointsId { get; set; }
        internal Product GiftForPointsProduct { get; set; }
        public bool GiftAvailable
        {
            get
            {
                // True only when a promocode is set and at least one of its gifts is valid or
                // infinite.
                return Promocode != null ? Promocode.Gifts.Any(g => g.IsValid || g.IsInfinite) : false;
            }
        }
        /// <summary>
        /// Rebuilt on every read and never writes back to _rows. When the promocode lists
        /// reduced-price products and the order reaches the minimum sum, each matching line is
        /// replaced by a line at PromoPrice. If the quantity is over QuantityLimit, the excess
        /// stays at the normal price. For example, quantity 5 with limit 2 becomes a line of 3 at
        /// the normal price plus a line of 2 at the promo price. Replaced products move to the end
        /// of the list.
        /// </summary>
        public List<CartLine> Rows
        {
            get
            {
                if (Promocode != null && Promocode.ProductsWithReducedPrice != null)
                {
                    // The threshold is checked against the store sum of the unadjusted lines, so
                    // the promo prices never count toward reaching it.
                    var orderSum = _rows.Sum(e => e.GetRowStoreSum(CityId, PriceIncrement, _rows));
                    if(Promocode.ProductsWithReducedPrice != null && Promocode.ProductsWithReducedPrice.Count> 0)
                    {
                        // A ProductPromoPriceSum of zero means there is no minimum order sum.
                        if(Promocode.ProductPromoPriceSum == 0 || Promocode.ProductPromoPriceSum <= orderSum)
                        {
                            var prodids = Promocode.ProductsWithReducedPrice.Select(prp => prp.ProductId);
                            if (_rows.Any(r => prodids.Contains(r.Product.Id)))
                            {
                                var copyrows = _rows.ToList();
                                foreach(var originalrow in _rows.Where(r => prodids.Contains(r.Product.Id)))
                                {
                                    var pprice = Promocode.ProductsWithReducedPrice.FirstOrDefault(prp => prp.ProductId == originalrow.Product.Id);
                                    // Drops the original line from the working copy so the product
                                    // is not counted twice once the new lines are added.
                                    copyrows = copyrows.Where(r => r.Product.Id != originalrow.Product.Id).ToList();
                                    var newproduct = originalrow.Product.Copy();
                                    // The promo price is set on a copy of the product, so the
                                    // stored line keeps its normal MainSalePrice.
                                    newproduct.MainSalePrice = pprice.PromoPrice;
                                    var newrow = new CartLine() { Product = newproduct };
                                    if (originalrow.Quantity > pprice.QuantityLimit)
                                    {
                                        var valurow = originalrow.Copy();
                                        newrow.Quantity = pprice.QuantityLimit;
                                        valurow.Quantity = valurow.Quantity - pprice.QuantityLimit;
                                        copyrows.Add(valurow);
                                    }
                                    else
                                    {
                                        newrow.Quantity = originalrow.Quantity;
                                    }
                                    copyrows.Add(newrow);
                                    // Without AllowMultipleProduct, only the first matching line
                                    // in _rows order gets the promo price, and the others stay in
                                    // the copy unchanged.
                                    if(!Promocode.AllowMultipleProduct)
                                    {
                                        return copyrows;
                                    }
                                }
                                return copyrows;
                            }
                        }
                    }                                      
                }
                // With no adjustment, the stored list instance itself is returned, so callers that
                // change it change the cart.
                return _rows; }
        }
        public string Comment { get; set; }
        public string Congratulation { get; set; }
        public DateTime UpdateTime { get; set; }
        /// <summary>
        /// Stays 0 until the City setter is called. It feeds every price, stock and bonus
        /// calculation.
        /// </summary>
        private int CityId { get; set; }
        private int PriceIncrement { get; set; }
        private Action CartchangedAction { get; set; }

        public Cart(RESTClient restclient, Logger logger, Action cartchangedaction)
        {
            Restclient = restclient;
            Log = logger;
            _rows = new List<CartLine>();
            CartchangedAction = cartchangedaction;
        }

        /// <summary>
        /// Leaves BonusCredit, the bonus percentages, LocalCountrys, city and increment unchanged.
        /// </summary>
        internal void ClearCart()
        {
            Promocode = null;
            Certificate = null;
            Gift = null;
            GiftProduct = null;
            BonusDebit = null;
            ClearGiftForPoints();
            _rows = new List<CartLine>();
            Comment = null;
        }

        internal void ClearGiftForPoints()
        {
            GiftForPointsId = 0;
            GiftForPointsProduct = null;
        }

        public int City
        {
            set { CityId = value; }
        }

        public int Increment
        {
            set { PriceIncrement = value; }
        }

        public bool NotAvailableForSelf
        {
            get { return false; }
        }

        /// <summary>
        /// Returns the quantity of the first line with that product id, or 0 when none exists.
        /// </summary>
        internal int GetSameProductQuantityInCartById(int productId)
        {
            if (_rows.All(r => r.Product.Id != productId))
                return 0;
            return _rows.First(r => r.Product.Id == productId).Quantity;
        }

        /// <summary>
        /// A MaximumInOrder of 0 means no cap. Otherwise the line quantity is clamped, so with a
        /// maximum of 3, a line of 2 plus 4 more becomes 3, and the method still returns true.
        /// Adding any product that is not a certificate then removes every certificate line. The
        /// method returns false only if an exception is caught.
        /// </summary>
        internal bool AddToCart(Product product, int quantity)
        {
            try
            {
                CartLine row = _rows.FirstOrDefault(r => r.Product.Id == product.Id);
                if (row == null)
                {
                    if (product.MaximumInOrder == 0 || quantity <= product.MaximumInOrder)
                    {
                        _rows.Add(new CartLine() { Product = product, Quantity = quantity });
                    }
                    else
                    {
                        _rows.Add(new CartLine() { Product = product, Quantity = product.MaximumInOrder });
                    }
                }
                else
                {
                    int newquantity = row.Quantity + quantity;
                    if (product.MaximumInOrder == 0 || newquantity <= product.MaximumInOrder)
                    {
                        row.Quantity = newquantity;
                    }
                    else
                    {
                        row.Quantity = product.MaximumInOrder;
                    }
                }
                if (CartHasCertificates && !product.IsCertificate)
                {
                    RemoveCertificates();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// When the amount to remove is equal to or greater than the line quantity, every line with
        /// that id is removed. For example, removing 5 from a line of 3 deletes it. Returns false
        /// when no line has that id.
        /// </summary>
        internal bool RemoveFromCart(Product Product, int Quantity)
        {
            try
            {
                var foundLine = _rows.Where(l => l.Product.Id == Product.Id).FirstOrDefault();
                if (foundLine != null)
                {
                    if (foundLine.Quantity > Quantity)
                    {
                        foundLine.Quantity -= Quantity;

                    }
                    else
                    {
                        _rows.RemoveAll(p => p.Product.Id == Product.Id);
                    }
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true even when no line matched the id.
        /// </summary>
        internal bool RemoveCartLine(int id)
        {
            try
            {
                _rows.RemoveAll(l => l.Product.Id == id);
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal bool RemoveAllFromCart()
        {
            _rows = new List<CartLine>();
            return true;
        }

        internal int ItemsCount()
        {
            // Counts quantities from Rows, so lines split by the promocode are counted separately
            // but add up to the same total.
            return Rows.Sum(e => e.Quantity);
        }

        internal int AllFullSum()
        {
            return Rows.Sum(e => e.GetRowFullSum(CityId, PriceIncrement));
        }

        internal int AllStoreSum()
        {
            // Each row receives the whole adjusted list as context for its store price.
            return Rows.Sum(e => e.GetRowStoreSum(CityId, PriceIncrement, Rows));
        }

        internal int AllResultSum(int? discount)
        {
            return Rows.Sum(e => e.GetRowResultSum(CityId, Promocode, discount, PriceIncrement, Rows));
        }

        public int AllBonusSumByCountry(int? discount)
        {
            // Passes both the local and the import bonus percentages. CartLine chooses between
            // them per row.
            return Rows.Sum(e => e.GetRowBonusSumByCountry(CityId, Promocode, discount, PriceIncrement, Rows, BaseBonusPercent, ImportBonusPercent));
        }

        public int AllResultDiscount(int? discount)
        {
            // The total reduction from all sources: the full price minus the final price after
            // sale, promocode and personal discount.
            return AllFullSum() - AllResultSum(discount);
        }

        internal int AllDiscountSaleOnly(int? discount)
        {
            // These three methods each take one kind of reduction alone. They subtract a row's
            // result under only that reduction from its full sum.
            return Rows.Sum(e => e.GetRowFullSum(CityId, PriceIncrement) - e.GetRowResultSumSaleOnly(CityId, Promocode, discount, PriceIncrement, Rows));
        }

        internal int AllDiscountPromoOnly(int? discount)
        {
            return Rows.Sum(e => e.GetRowFullSum(CityId, PriceIncrement) - e.GetRowResultSumPromoOnly(CityId, Promocode, discount, PriceIncrement, Rows));
        }

        internal int AllDiscountPersonalOnly(int? discount)
        {
            return Rows.Sum(e => e.GetRowFullSum(CityId, PriceIncrement) - e.GetRowResultSumDiscountOnly(CityId, Promocode, discount, PriceIncrement, Rows));
        }

        [JsonIgnore]
        public int CouponValue
        {
            get
            {
                // An expired certificate stays set but is worth 0. The value counts only while
                // EndDate is after today.
                if (Certificate!= null && Certificate.EndDate > DateTime.Today)
                {
                    return Certificate.Value;
                }
                return 0;
            }
        }

        public Promocode GetPromocode()
        {
            return Promocode;
        }

        public bool CleanOffsalePositionsForCity(int? AddOnId)
        {
            bool result = false;
            List<Product> offsales = new List<Product>();
            // With an add-on city, a line is removed if it is unavailable in the city or out of
            // stock in both cities, because && binds tighter than ||. Without one, a line is
            // removed if it is unavailable or out of stock in the city.
            if (AddOnId.HasValue && AddOnId > 0)
            {
                offsales.AddRange(Rows.Where(l => {
                    return !l.Product.AvaliableForCity(CityId) || !l.Product.InStockForCity(CityId) && !l.Product.InStockForCity(AddOnId.Value);

                }).Select(l => l.Product).ToList());
            }
            else
                offsales = Rows.Where(l => !l.Product.AvaliableForCity(CityId) || !l.Product.InStockForCity(CityId)).Select(l => l.Product).ToList();
            if (offsales.Any())
            {
                result = true;
                foreach (var line in offsales)
                {
                    // Removal is by product id on the stored list, so both halves of a promo-split
                    // line go together.
                    this.RemoveCartLine(line.Id);
                }
            }
            return result;
        }

        public void RemoveCertificates()
        {
            var certlist = Rows.Where(l => l.Product.IsCertificate).ToList();
            if (certlist.Any())
            {
                foreach (var line in certlist)
                {
                    this.RemoveCartLine(line.Product.Id);
                }
            }
        }

        public bool CartHasToOrderPositions()
        {
            // True when any line is out of stock in the current city.
            return Rows.Any(l => !l.Product.InStockForCity(CityId));
        }

        internal bool CartHasCertificates
        {
            get { return Rows.Any(l => l.Product.IsCertificate); }
        }

        public CartLine GiftCartLine
        {
            get
            {
                // A new line is built on each read from GiftProduct, with zero prices and zero
                // points. It needs GiftProduct to be set, which RowsWithGift checks before reading
                // it.
                return new CartLine
                {
                    Product = CreateGiftProduct(GiftProduct, 0),
                    Quantity = 1
                };
            }
        }
        public CartLine GiftForPointsCartLine
        {
            get
            {
                return new CartLine
                {
                    Product = CreateGiftProduct(GiftForPointsProduct, GiftForPointsProduct.PointsPrice),
                    Quantity = 1
                };
            }
        }

        private Product CreateGiftProduct(Product product, int bonusamount)
        {
            // Builds a fixed-price, non-certificate product with both prices zeroed. The other
            // listed fields are copied from the source, and any other fields are left at their
            // defaults.
            return new Product
            {
                Id = product.Id,
                SKU = product.SKU,
                CategoryIds = product.CategoryIds,
                Country = product.Country,
                IsGroup = product.IsGroup,
                DateAdded = product.DateAdded,
                FixedPrice = true,
                IsCertificate = false,
                IsPackVariant = false,
                MainCategory = product.MainCategory,
                MainImage = product.MainImage,
                MainPrice = 0,
                MainSalePrice = 0,
                Name = product.Name,
                Page = product.Page,
                PointsPrice = bonusamount
            };
        }

        /// <summary>
        /// Appends the gift lines after the adjusted rows. The totals in this class read Rows, so
        /// gift lines never enter the sums.
        /// </summary>
        public List<CartLine> RowsWithGift
        {
            get
            {
                var result = new List<CartLine>();
                result.AddRange(Rows);
                if (GiftProduct != null)
                    result.Add(GiftCartLine);
                if(GiftForPointsProduct != null)
                    result.Add(GiftForPointsCartLine);
                return result;
            }
        }

        public bool NotAvailableForExpress(int cityId)
		{
        // True when any row reports that it is unavailable for express delivery in the given city.
        return this.Rows != null && this.Rows.Any(r => r.NotAvailableForExpress(cityId));	
		}

        internal async Task<bool> SetPromocode(string promocodetext)
        {
            // Sends the current CityId together with the code.
            var apiresult = await Restclient.Post("/user/checkpromocode", JsonConvert.SerializeObject(new PromocodeRequest { CityId = this.CityId, Promocode = promocodetext }), true);
            // On a non-OK status, a null result or a parse error, the previously set promocode is
            // kept and false is returned.
            if (apiresult.HttpStatusCode == HttpStatusCode.OK)
            {
                try
                {
                    var promocode = JsonConvert.DeserializeObject<Promocode>(apiresult.ResponseData);
                    if (promocode != null)
                    {
                        this.Promocode = promocode;
                        Log.LogInfo("Promocode " + promocodetext + " set");
                        return true;
                    }
                    else
                    {
                        Log.LogInfo("Promocode " + promocodetext + " not found");
                    }
                }
                catch (Exception ex)
                {
                    Log.LogInfo("Set promocode error " + ex.Message + " " + ex.StackTrace);
                }
            }
            return false;
        }

        internal async Task<bool> SetCertificate(string certtext)
        {
            // The certificate text becomes part of the request path. On failure, any existing
            // certificate is kept.
            var apiresult = await Restclient.Get("/user/checkcertificate/" + certtext, true);
            if (apiresult.HttpStatusCode == HttpStatusCode.OK)
            {
                try
                {
                    var cert = JsonConvert.DeserializeObject<Certificate>(apiresult.ResponseData);
                    if (cert != null)
                    {
                        this.Certificate = cert;
                        Log.LogInfo(string.Format("Certificate {0} with value {1} set", cert.UId, cert.Value));
                        return true;
                    }
                    else
                    {
                        Log.LogInfo("Promocode " + certtext + " not found");

                    }
                }
                catch (Exception ex)
                {
                    Log.LogInfo("Set certificate error " + ex.Message + " " + ex.StackTrace);
                }
            }
            return false;
        }

        internal async Task<bool> SetDiscounts()
        {
            var apiresult = await Restclient.Get("/delivery/getdiscounts");
            if (apiresult.HttpStatusCode == HttpStatusCode.OK)
            {
                try
                {
                    var result = JsonConvert.DeserializeObject<DiscountParamsResponse>(apiresult.ResponseData);
                    int locbon = 0;
                    int impbon = 0;
                    // Both percentages must parse as integers, or nothing is stored. For example,
                    // "5" and "x" leave all three settings unchanged and return false.
                    if (int.TryParse(result.BonusLocal, out locbon) && int.TryParse(result.BonusImport, out impbon))
                    {
                        BaseBonusPercent = locbon;
                        ImportBonusPercent = impbon;
                        LocalCountrys = result.LocalCountrys;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Log.LogInfo("Sync delivery city error " + ex.Message + " " + ex.StackTrace);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null, rather than an empty list, for a non-OK status or a parse error.
        /// </summary>
        internal async Task<IEnumerable<IdQuantity>> GetSavedCart()
        {
            var apiresult = await Restclient.Get("/user/getcart", true);
            if (apiresult.HttpStatusCode == HttpStatusCode.OK)
            {
                try
                {
                    return JsonConvert.DeserializeObject<IEnumerable<IdQuantity>>(apiresult.ResponseData);
                }
                catch (Exception ex)
                {
                    Log.LogInfo("Sync cart error " + ex.Message + " " + ex.StackTrace);       
                }
            }
            return null;
        }

        internal async Task<bool> SaveToStoreAsync(IEnumerable<IdQuantity> idQuantities)
        {
            var apiresult = await Restclient.Post("/user/savecart", JsonConvert.SerializeObject(idQuantities),true);
            // Only a 200 status counts as saved. Any other status is logged with its code and
            // returns false.
            if (apiresult.HttpStatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                Log.LogInfo(string.Format("Sync cart error with response code {0}", apiresult.HttpStatusCode));
            }
            return false;
        }
    }
}
