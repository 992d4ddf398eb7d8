using CALMENO.ClassLibrary.Api;
using CALMENO.ClassLibrary.Static;
using CALMENO.Logging;
using CALMENO.RestLibrary;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using CALMENO.ClassLibrary;

namespace CALMENO.StoreRepository
{
	/// <summary>
	/// Holds the catalogue in memory for one city and the shop's feature flags. Product and
	/// category lists are swapped whole on sync, so callers holding an earlier list keep the old
	/// data.
	/// </summary>
	public class Catalog
	{
		/// <summary>
		/// Shared by products and categories; each is stale once more than this many minutes have
		/// passed since its own sync time.
		/// </summary>
		const int CatalogSyncIntervalMinutes = 60;

		/// <summary>
		/// Rest Client.
		/// </summary>
		public RESTClient Restclient { get; set; }

		/// <summary>
		/// Logger.
		/// </summary>
		public Logger Log { get; set; }

		/// <summary>
		/// Gets or sets the products.
		/// </summary>
		/// <value>The products.</value>
		internal List<Product> Products { get; set; }

		/// <summary>
		/// Gets or sets the categories.
		/// </summary>
		/// <value>The categories.</value>
		internal List<ClassLibrary.Category> Categories { get; set; }

		/// <summary>
		/// Gets or sets Products sync time.
		/// </summary>
		/// <value>The products sync time.</value>
		internal DateTime ProductSyncTime { get; set; }

		/// <summary>
		/// Gets or sets categories sync time.
		/// </summary>
		/// <value>The categories sync time.</value>
		internal DateTime CategoriesSyncTime { get; set; }

		/// <summary>
		/// Gets or sets the city Id.
		/// </summary>
		/// <value>The city.</value>
		int CityId { get; set; }

		int PriceIncrement { get; set; }

		bool ExpressAvailable { get; set; }

		bool PackAvailable { get; set; }

		bool CertAvailable { get; set; }

		/// <summary>
		/// Gets or sets the minimal sum for gift for points.
		/// </summary>
		/// <value>The gift for points minimal sum.</value>
		public int GiftForPointsMinimalSum { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="T:CALMENO.StoreRepository.Catalog"/> class.
		/// </summary>
		/// <param name="restclent">Restclent.</param>
		/// <param name="logger">Logger.</param>
		public Catalog(RESTClient restclent, Logger logger)
		{
			// Both lists start empty, so filters return empty results until the first sync.
			Restclient = restclent;
			Log = logger;
			Products = new List<Product>();
			Categories = new List<ClassLibrary.Category>();
		}

		/// <summary>
		/// Sets the catalog parameters.
		/// </summary>
		/// <param name="priceincrement">Priceincrement.</param>
		/// <param name="packavailable">If set to <c>true</c> packavailable.</param>
		/// <param name="certavailable">If set to <c>true</c> certavailable.</param>
		/// <param name="expressavailable">If set to <c>true</c> expressavailable.</param>
		public void SetCatalogParams(int priceincrement, bool packavailable, bool certavailable, bool expressavailable)
		{
			PriceIncrement = priceincrement;
			PackAvailable = packavailable;
			CertAvailable = certavailable;
			ExpressAvailable	= expressavailable;
		}

		/// <summary>
		/// Sets the city.
		/// </summary>
		/// <value>The city.</value>
		public int City
		{
			// Write-only; the city affects every filter and city-specific request made after it is
			// set.
			set { CityId = value; }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="T:CALMENO.StoreRepository.Catalog"/> synchronize need.
		/// </summary>
		/// <value><c>true</c> if need; otherwise, <c>false</c>.</value>
		public bool SyncNeed
		{
			get
			{
				return SyncProductsNeed || SyncCategoriesNeed;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="T:CALMENO.StoreRepository.Catalog"/> synchronize products need.
		/// </summary>
		/// <value><c>true</c> if need; otherwise, <c>false</c>.</value>
		internal bool SyncProductsNeed
		{
			// DateTime defaults to its minimum value, so a catalogue that never synced always
			// reports that it needs a sync.
			get
			{ return (DateTime.Now - ProductSyncTime).TotalMinutes > CatalogSyncIntervalMinutes; }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="T:CALMENO.StoreRepository.Catalog"/> synchronize categories need.
		/// </summary>
		/// <value><c>true</c> if need; otherwise, <c>false</c>.</value>
		internal bool SyncCategoriesNeed
		{
			get
			{
				return (DateTime.Now - CategoriesSyncTime).TotalMinutes > CatalogSyncIntervalMinutes;
			}
		}

		/// <summary>
		/// Gets the orders categories.
		/// </summary>
		/// <returns>The orders categories.</returns>
		public List<ClassLibrary.Category> GetOrdersCategories()
		{
			return (Categories.Where(
				c => {
					// A category is shown only if the city is not excluded and each feature it
					// needs (certificate, express, pack) is enabled; e.g. a ForExpress category is
					// hidden when ExpressAvailable is false.
					if (c.ExludedCitys == null || c.ExludedCitys.All(ec => ec.CId != CityId))
					{
						if (!c.ForCert || CertAvailable)
						{
							if (!c.ForExpress || ExpressAvailable)
							{
								if (!c.Pack || PackAvailable)
									return true;
							}
						}
					}
					return false;
				}).OrderBy(c => c.OrderNumber)).ToList();
		}

		/// <summary>
		/// Gets the products by category.
		/// </summary>
		/// <returns>The products by category.</returns>
		/// <param name="groupid">Groupid.</param>
		internal List<Product> GetProductsByCategory(int groupid, bool availableonly)		
		{
			return (Products.Where(p => {
				if (p.CategoryIds.Contains(groupid))
				{
					// A null exclusion list means the product is sold in every city.
					if (p.ExludedCitys == null || !p.ExludedCitys.Any(ec => ec.CId == CityId))
					{
						if (!availableonly || p.InStockForCity(CityId))
						{							
							return true;
						}
					}
				}
				return false;
			})).ToList();
		}

		/// <summary>
		/// Gets the new products in catalog.
		/// </summary>
		/// <returns>The new products.</returns>
		/// <param name="startdate">Startdate.</param>
		internal List<Product> GetNewProducts(DateTime startdate, bool availableonly)
		{
			return (Products.Where(p => {
				// ForceNew products count as new whatever their DateAdded.
				if (p.DateAdded > startdate || p.ForceNew)
				{
					if (p.ExludedCitys == null || !p.ExludedCitys.Any(ec => ec.CId == CityId))
					{
						if (!availableonly || p.InStockForCity(CityId))
						{						
							return true;
						}
					}
				}
				return false;
			})).ToList();
		}

		/// <summary>
		/// Gets certificates.
		/// </summary>
		/// <returns>Certificates.</returns>
		internal List<Product> GetCertificates()
		{
			return (Products.Where(p =>
			{
				// Certificates ignore city exclusions and stock.
				return p.IsCertificate;
			})).ToList();
		}

		/// <summary>
		/// Gets Express.
		/// </summary>
		/// <returns>The express.</returns>
		internal List<Product> GetExpress()
		{
			// With express off, an empty list is returned rather than null, so callers can iterate
			// it directly.
			if (ExpressAvailable)
			{
				return (Products.Where(p =>
				   {
					   if (!p.IsNotAvailableForExpress(CityId))
					   {
						   if (p.ExludedCitys == null || !p.ExludedCitys.Any(ec => ec.CId == CityId))
						   {
							   return p.InStockForCity(CityId);
						   }
					   }
					   return false;
				   })).ToList();
			}

			return new List<Product>();
		}

		/// <summary>
		/// Gets the product by identifier.
		/// </summary>
		/// <returns>The product by identifier.</returns>
		/// <param name="id">Identifier.</param>
		internal Product GetProductById(int id)
		{			
			return Products.FirstOrDefault(p => p.Id == id);
		}

		/// <summary>
		/// Gets the product by SKU.
		/// </summary>
		/// <returns>The product by SKU.</returns>
		/// <param name="sKU">S ku.</param>
		internal Product GetProductBySKU(string sKU)
		{
			return Products.FirstOrDefault(p => p.SKU == sKU);
		}

		/// <summary>
		/// Gets the category by identifier.
		/// </summary>
		/// <returns>The category by identifier.</returns>
		/// <param name="groupid">Groupid.</param>
		internal Category GetCategoryById(int groupid)
		{
			
			return Categories.FirstOrDefault(c => c.Id == groupid);
		}

		/// <summary>
		/// Gets category by uri.
		/// </summary>
		/// <returns>The category by URI.</returns>
		/// <param name="uri">URI.</param>
		public Category GetCategoryByUrl(string uri)
		{
			try
			{
				// Takes the last path segment and drops everything from the first dot, e.g.
				// "/catalog/roses.html" matches URI "roses". A null uri throws inside the try and
				// returns null.
				var pagesegment = uri.Substring(uri.LastIndexOf("/") + 1);
				return Categories.FirstOrDefault(c => c.URI == pagesegment.Split('.').First());
			}
			catch { return null; }			
		}

		/// <summary>
		/// Gets the product by URI.
		/// </summary>
		/// <returns>The product by URI.</returns>
		/// <param name="uri">URI.</param>
		public Product GetProductByUrl(string uri)
		{
			try
			{
				// Same segment rule as GetCategoryByUrl, matched against the product Page.
				var pagesegment = uri.Substring(uri.LastIndexOf("/") + 1);
				return Products.FirstOrDefault(p => p.Page == pagesegment.Split('.').First());
			}
			catch { return null; }
		}

		/// <summary>
		/// Gets the group products.
		/// </summary>
		/// <returns>The group products.</returns>
		/// <param name="groupProductsSKUs">Group products S k us.</param>
		public List<Product> GetProductByListSKU(List<string> groupProductsSKUs)
		{
			// Returns null instead of an empty list when no SKU matches; a null SKU list throws
			// here.
			if (Products.Any(p => groupProductsSKUs.Contains(p.SKU)))
			{
				return Products.Where(p => groupProductsSKUs.Contains(p.SKU)).ToList();
			}
			return null;
		}

		/// <summary>
		/// Gets the products available as gifts for points.
		/// </summary>
		/// <returns>The products available as gifts.</returns>
		internal List<Product> GetProductsAvailableAsGifts()
		{
			// Gifts need a positive points price and stock in the current city; city exclusions
			// are not checked here.
			return Products.Where(p => p.PointsPrice > 0 && p.InStockForCity(CityId)).ToList();
		}

		/// <summary>
		/// Gets the searched products.
		/// </summary>
		/// <returns>The searched products.</returns>
		/// <param name="query">Query.</param>
		internal async Task<List<Product>> GetSearchedProducts(string query, bool availableonly)
		{
			var productids = await SearchProducts(query);
			if (productids != null && productids.Any())
			{
				// The search ids come from the server, so the local list is refreshed first when
				// stale to avoid dropping ids of products added since the last sync.
				if (SyncNeed)
				{
					await SyncProducts();
				}
				return Products.Where(p =>
				{
					if (productids.Contains(p.Id))
					{
						if (p.ExludedCitys == null || !p.ExludedCitys.Any(ec => ec.CId == CityId))
						{
							if ((!availableonly) || (availableonly && p.InStockForCity(CityId)))
							{
								return true;
							}
						}
					}
					return false;
				}).ToList();
			}
			// Null rather than an empty list when the search finds nothing or fails, so callers
			// must check for null.
			return null;
		}

		/// <summary>
		/// Syncs the categories.
		/// </summary>
		internal async Task SyncCategories()
		{
			var result = await Restclient.Get("categorys/get", false, true);
			if (result.HttpStatusCode == HttpStatusCode.OK)
			{
				try
				{
					// Categories is replaced before the Any check, so an empty response empties
					// the catalogue but leaves CategoriesSyncTime unchanged and forces another
					// sync next time.
					Categories = JsonConvert.DeserializeObject<List<Category>>(result.ResponseData);
					if (Categories.Any())
					{
						// Only a non-empty result counts as a sync; on failure or an empty list
						// the old time stays and SyncCategoriesNeed keeps returning true.
						CategoriesSyncTime = DateTime.Now;
					}
				}
				catch (Exception eX)
				{
					Log.LogInfo($"Sync categories error {eX.Message} {eX.StackTrace}");
				}
			}
			Log.LogInfo($"Sync categories completed");
		}

		/// <summary>
		/// Syncs the products.
		/// </summary>
		internal async Task SyncProducts()
		{
			var result = await Restclient.Get("products/get", false, true);
			if (result.HttpStatusCode == HttpStatusCode.OK)
			{
				try
				{
					Products = JsonConvert.DeserializeObject<List<Product>>(result.ResponseData);
					// Group products are linked after the whole list is deserialized, because
					// member SKUs may appear later in the response than the group itself.
					foreach (var p in Products.Where(p => p.IsGroup))
					{
						p.Products.AddRange(Products.Where(p1 => p.groupProductsSKUs.Contains(p1.SKU)));
					}	
					if (Products.Any())
					{
						// A sync whose products carry null lists is kept in memory but
						// ProductSyncTime is not advanced, so SyncNeed stays true and the next
						// caller syncs again.
						if (Products.Any(p => p.ExludedCitys == null || p.CategoryIds == null || p.groupProductsSKUs == null || p.groupProductsSKUs == null))
						{
							var sb = new StringBuilder("Some products has null props: ");
							foreach (var p in Products.Where(p => p.ExludedCitys == null || p.CategoryIds == null || p.groupProductsSKUs == null || p.groupProductsSKUs == null))
							{
								sb.Append($"sku {p.SKU} id {p};");
							}
							sb.Append(" need resync");
							Log.LogWarning(sb.ToString());
						}
						else
						{
							ProductSyncTime = DateTime.Now;
							Log.LogInfo("Products synced successfully");
						}
					}
				}
				catch (Exception eX)
				{
					Log.LogInfo($"Sync products error {eX.Message} {eX.StackTrace}");
				}
			}
			Log.LogInfo($"Sync products completed");
		}

		/// <summary>
		/// Gets the reviews.
		/// </summary>
		/// <returns>The reviews.</returns>
		/// <param name="sku">Sku.</param>
		internal async Task<List<Comment>> GetReviews(string sku)
		{
			// The SKU is sent Base64-encoded in a JSON body rather than in the URL.
			var jsonRequest = JsonConvert.SerializeObject(new B64StringRequest { B64String = Tools.EncodeTo64(sku) });

			var result = await Restclient.Post("products/reviews", jsonRequest);
			if (result.HttpStatusCode == HttpStatusCode.OK)
			{
				return JsonConvert.DeserializeObject<List<Comment>>(result.ResponseData);
			}
			Log.LogInfo($"Complete get reviews for {sku}");
			return null;
		}

		/// <summary>
		/// Gets the details.
		/// </summary>
		/// <returns>The details.</returns>
		/// <param name="sku">Sku.</param>
		internal async Task<string> GetDetails(string sku)
		{
			var jsonRequest = JsonConvert.SerializeObject(new B64StringRequest { B64String = Tools.EncodeTo64(sku) });

			var result = await Restclient.Post("products/details", jsonRequest);
			if (result.HttpStatusCode == HttpStatusCode.OK)
			{
				// The details endpoint answers with Base64 text that is decoded before return.
				return Tools.DecodeFrom64(JsonConvert.DeserializeObject<B64StringResponse>(result.ResponseData).B64String);
			}
			Log.LogInfo($"Error get reviews for {sku}");
			return null;
		}

		internal async Task<ProductDescripton> GetDescription(string sku)
		{
			var jsonRequest = JsonConvert.SerializeObject(new B64StringRequest { B64String = Tools.EncodeTo64(sku) });

			// Shares the details endpoint with GetDetails but reads the response as a
			// ProductDescripton object instead of Base64 text.
			var result = await Restclient.Post("products/details", jsonRequest);
			if (result.HttpStatusCode == HttpStatusCode.OK)
			{
				return JsonConvert.DeserializeObject<ProductDescripton>(result.ResponseData);
			}

			Log.LogInfo($"Error get description for {sku}");
			return null;
		}

		internal async Task<List<string>> GetProductAdditionalImages(string sku)
		{
			var jsonRequest = JsonConvert.SerializeObject(new B64StringRequest { B64String = Tools.EncodeTo64(sku) });

			var result = await Restclient.Post("/products/images", jsonRequest);
            if (result.HttpStatusCode == HttpStatusCode.OK)
            {
                var productAdditionalImagesResponse = JsonConvert.DeserializeObject<ProductAdditionalImagesResponse>(result.ResponseData);
                // An empty image list is reported as null, the same as a failed request.
                if (productAdditionalImagesResponse != null && productAdditionalImagesResponse.Images.Any())
                {
                    return productAdditionalImagesResponse.Images;
                }
                return null;
            }
            Log.LogInfo($"Error get reviews for {sku}");
			return null;
		}

		/// <summary>
		/// Adds the product review.
		/// </summary>
		/// <returns>The product review.</returns>
		/// <param name="mobileProductComment">Product comment.</param>
		internal async Task<bool> AddProductReview(MobileProductComment mobileProductComment)
		{
			var reqJson = JsonConvert.SerializeObject(mobileProductComment);

			// The extra true argument is passed only for this call among the POST requests.
			var result = await Restclient.Post("user/addreview", reqJson, true);
			if (result.HttpStatusCode == HttpStatusCode.OK)
			{
				Log.LogInfo("Complete add review");
				return true;					
			}
			Log.LogError($"Smth wrong adding review w error code {result.HttpStatusCode}");
			return false;
		}

		/// <summary>
		/// Searches the products.
		/// </summary>
		/// <returns>The products.</returns>
		/// <param name="query">Query.</param>
		internal async Task<List<int>> SearchProducts(string query)
		{
			// The query is escaped, so that a slash, question mark or space stays part of it.
			var result = await Restclient.Get("/products/search/" + Uri.EscapeDataString(query), false);
			if (result.HttpStatusCode == HttpStatusCode.OK)
			{
				try
				{
					// An empty id list falls through to the same null result as a failed request.
					var productids = JsonConvert.DeserializeObject<List<int>>(result.ResponseData);
					if (productids.Any())
					{						
						return productids;
					}
				}
				catch (Exception eX)
				{
					Log.LogInfo($"Search products error {eX.Message} {eX.StackTrace}");
				}
			}
			Log.LogInfo($"Not found by search query");
			return null;
		}

		/// <summary>
		/// Gets the banners.
		/// </summary>
		/// <returns>The banners.</returns>
		internal async Task<BannersResponse> GetBanners()
		{
			var result = await Restclient.Get("discounts/banners");
			if (result.HttpStatusCode == HttpStatusCode.OK)
			{
				return JsonConvert.DeserializeObject<BannersResponse>(result.ResponseData);
			}
			Log.LogError($"Smth wrong while getting banners {result.HttpStatusCode}");
			return null;
		}

		/// <summary>
		/// Gets the banners from server.
		/// </summary>
		/// <returns>The banners.</returns>
		internal async Task<List<ClassLibrary.Banner>> GetMainPageBanners()
		{
			// A CityId of 0 means no city was set, and requests then fall back to city 2, e.g.
			// CityId 0 requests "discounts/banners/2".
			var result = await Restclient.Get($"discounts/banners/{(CityId == 0 ? 2 : CityId)}");
			if (result.HttpStatusCode == HttpStatusCode.OK)
			{
				return JsonConvert.DeserializeObject<List<ClassLibrary.Banner>>(result.ResponseData);
			}
			Log.LogError($"Smth wrong while getting banners {result.HttpStatusCode}");
			return null;
		}

		internal async Task<CompanyInfo> GetCompanyInfo()
		{
            var result = await Restclient.Get($"info/company?cityid={(CityId == 0 ? 2 : CityId)}");
            if (result.HttpStatusCode == HttpStatusCode.OK)
			{
				return JsonConvert.DeserializeObject<CompanyInfo>(result.ResponseData);
			}
			Log.LogError($"Smth wrong while getting company info {result.HttpStatusCode}");
			return null;
		}

		/// <summary>
		/// Sets the gift for points.
		/// </summary>
		/// <returns>The gift for points. Sets prices, fills lists for points giftss</returns>
		internal async Task<int> SetGiftForPoints()
		{
			// Unlike the banner and company calls, this path has no fallback, so an unset city
			// requests city 0.
			var result = await Restclient.Get($"/products/giftforpointsforcity/{CityId}");
            if (result.HttpStatusCode == HttpStatusCode.OK)
            {
				try
				{
					var giftsForPointsResponse = JsonConvert.DeserializeObject<GiftsForPointsResponse>(result.ResponseData);
					if (giftsForPointsResponse.GiftForPointsProducts != null)
					{
						foreach (var product in giftsForPointsResponse.GiftForPointsProducts)
						{
							// Gift products already in the catalogue only get their points price;
							// unknown SKUs are appended and so stay until the next product sync
							// replaces the list.
							var existingProduct = Products.FirstOrDefault(p => p.SKU == product.SKU);
							if (existingProduct != null)
							{
								existingProduct.PointsPrice = product.PointsPrice;
							}
							else
							{
								Products.Add(product);
							}
						}
					}
					// Returned even when the gift list is null; any exception, including a null
					// response body, is logged and yields 0.
					return giftsForPointsResponse.MinimailCartSum;
				}
				catch (Exception eX)
				{
					Log.LogInfo($"Sync delivery city error {eX.Message} {eX.StackTrace}");
				}
			}
			return 0;
		}
	}
}
