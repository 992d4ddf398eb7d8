/*
 * Acts as one front over the catalogue, profile, delivery, cart and search objects for a shop
 * client, joining them into catalogue browsing, city choice, checkout state, cart totals and order
 * building. Choosing a city copies its id into catalogue, cart and delivery, and can re-sync the
 * city's delivery data and clear checkout selections. Checkout runs in order: a delivery from
 * AvailableDeliverys, then a zone (from the profile address) or a pickup point, then a date, an
 * interval and a payment. Each is looked up through the id of the zone or the pickup point. The
 * lists of offered deliveries and the hint texts are cached and rebuilt only after ResetDelivery,
 * so every change to the cart sum or the bonus debit clears them. Cart changes are written to a
 * per-identity JSON file and to the server in background tasks, and RestoreCart merges both back
 * at start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Api;
using CALMENO.ClassLibrary.Enums;
using CALMENO.ClassLibrary.Extentions;
using CALMENO.RestLibrary;
using CALMENO.Logging;

namespace CALMENO.StoreRepository
{
	public class Store
	{
		/// <summary>
		/// The user's chosen sort order. Null means SortOrderByCategory picks a default for each
		/// category.
		/// </summary>
		CatalogOrder? _sortorderselected;
		/// <summary>
		/// One cart file for each identity inside the store directory; identity "u1" gives
		/// "u1-cart.json" in _filesDir.
		/// </summary>
		public string cartfilejson {
			get {
				return System.IO.Path.Combine(_filesDir, _identity + "-cart.json") ;
			}
		}

		internal string _identity;
		internal string _filesDir;
		/// <summary>
		/// Age in days after which RestoreCart drops the local cart file instead of loading it.
		/// </summary>
		internal const int _cartdaystostore = 3;
		public Catalog Catalog { get; set; }
		public Profile Profile {get; set;}
		private Delivery Delivery { get; set; }
		public Cart Cart { get; set; }
		private Search Search { get; set; }
		Logger Logger { get; set; }
		private Settings Settings { get; set; }
		public string ClientString { get; set; }
		/// <summary>
		/// Threshold received from SetGiftsForPoints. A value of zero or less falls back to the
		/// constant below.
		/// </summary>
		int _syncedMinimumOrderAmountForGifts;
		internal const int _minimumOrderAmountForGifts = 2990;

		/// <summary>
		/// With a synced value of 0 this returns 2990; with a synced value of 3500 it returns 3500.
		/// </summary>
		public int MinimalOrderAmountForGiftsForBonus {
			get {
				return _syncedMinimumOrderAmountForGifts > 0 ? _syncedMinimumOrderAmountForGifts : _minimumOrderAmountForGifts;
			}
		}

		/// <summary>
		/// Write-only. Reads go through SortOrderByCategory, which adds the per-category default.
		/// </summary>
		public CatalogOrder SortOrder
		{
			set{ _sortorderselected = value;}
		}

		/// <summary>
		/// With no user choice, "new" categories sort by date and all others get
		/// default(CatalogOrder), the enum's zero value. That value goes to whichever case in
		/// GetProductsByCategory matches it, or to the unsorted branch.
		/// </summary>
		public CatalogOrder SortOrderByCategory(int groupid) {
			if (CategoryForNew(groupid))
				return _sortorderselected.HasValue ? _sortorderselected.Value : CatalogOrder.ByDate;
			else
				return _sortorderselected.HasValue ? _sortorderselected.Value : default(CatalogOrder);
		}

		/// <summary>
		/// Set from SetCity's setdefault flag and exposed as CityIsNotSet.
		/// </summary>
		private bool _citysettodefault;

		public int CityId
		{
			get{ return Delivery.SelectedCity; }
		}

		/// <summary>
		/// A profile city of 0 means no choice was made. City id 2 is then applied with setdefault
		/// true, which marks CityIsNotSet and writes the id only to the local profile, without
		/// calling Profile.SetCity.
		/// </summary>
		public async Task InitialSetAndSyncSelectedCity()
		{
			if (Profile.City == 0)
					await SetCity(2, true);
			else
				await SetCity(Profile.City);
		}

		/// <summary>
		/// With setuserproflleparams false, only the local profile city changes. The delivery sync
		/// and catalogue parameters below run in both cases.
		/// </summary>
		public async Task SetCity(int id, bool setdefault = false, bool setuserproflleparams = true)
		{
			// Search results are filtered for the city, so another city starts a fresh cache.
			if (id != CityId)
				Search = new Search();
			_citysettodefault = setdefault;
			// The same id goes to catalogue, cart and delivery so that their city filters agree.
			Catalog.City = Cart.City = Delivery.SelectedCity = id;
			if (setuserproflleparams)
			{
				// When the profile or the loaded delivery city differs from the new id, the
				// delivery sync time is reset so SyncSelectedCity below fetches the city again.
				// The chosen delivery and cached lists are dropped as well.
				if (Profile.City != id || Delivery == null || Delivery.City?.Id != id)
				{
					Delivery.ResetSyncTime();
					ResetSelections();
				}
				if (setdefault)
					Profile.City = id;
				else
					await Profile.SetCity(id);
			}
			else
				Profile.City = id;
			// SyncSelectedCity reads Profile.City, which the branches above have already set to
			// id.
			await SyncSelectedCity();
			// These four values come from the city's entry in AvailableCitys, so Delivery.Citys
			// must already hold this id (see SyncCitys).
			Catalog.SetCatalogParams(PriceIncrement, PackAvailable, CertAvailable, ExpressAvailable);
			Cart.Increment = PriceIncrement;
		}

		public bool SyncAnyNeed
		{
			get{ return Catalog.SyncNeed || Delivery.SyncCitysNeed || Delivery.SyncDeliveryNeed;}
		}

		public bool SyncCatalogNeed
		{
			get{ return Catalog.SyncNeed;}
		}

		public bool SyncDeliveryNeed
		{
			get{ return Delivery.SyncDeliveryNeed;}
		}

		/// <summary>
		/// ResetAddresses clears the chosen delivery, zone, pickup point and interval.
		/// ResetDelivery clears the cached delivery lists and hints.
		/// </summary>
		public void ResetSelections()
		{
			ResetAddresses();
			ResetDelivery();
		}

		public CompanyInfo CompanyInfo { get { return _companyInfo; } }

		/// <summary>
		/// The cart gets a callback that clears delivery selections and cached lists whenever the
		/// cart invokes it.
		/// </summary>
		public Store(Logger log, RESTClient client, string clientstring, string storedir, string identity)
		{
			Logger = log;
			Catalog = new Catalog(client, log);
			Profile = new Profile(client, log);
			Delivery = new Delivery(client, log);
			Cart = new Cart(client, log, () =>
			{
				ResetSelections();
			});
			Search = new Search();
			Settings = new Settings();
			ClientString = clientstring;
			_identity = identity;
			_filesDir = storedir;
		}

		public void ResetUser()
		{
			Profile.ResetUser();
		}

		public Product GetProductById(int id)
		{
			return Catalog.GetProductById(id);
		}

		public Product GetProductBySKU(string SKU)
		{
			return Catalog.GetProductBySKU(SKU);
		}

		public Category GetCategoryById(int groupid)
		{
			return Catalog.GetCategoryById(groupid);
		}

		/// <summary>
		/// Each of these three reads one flag from the loaded category with this id.
		/// </summary>
		public bool CategoryForNew(int groupid)
		{
			return Catalog.Categories.FirstOrDefault(g => g.Id == groupid).ForNew;
		}

		public bool CategoryForExpress(int groupid)
		{
			return Catalog.Categories.FirstOrDefault(g => g.Id == groupid).ForExpress;
		}

		public bool CategroryForCert(int groupid)
		{
			return Catalog.Categories.FirstOrDefault(g => g.Id == groupid).ForCert;
		}

		/// <summary>
		/// "New" means added within the last 60 days; the first count of those are returned, 20 by
		/// default.
		/// </summary>
		public List<Product> GetNewProducts(int count = 20, bool availableonly = true)
		{
			return Catalog.GetNewProducts(DateTime.Today.AddDays(-60), availableonly).Take(count).ToList();
		}

		/// <summary>
		/// The category kind is checked in a fixed order: certificate, then new, then express, and
		/// only then a regular category.
		/// </summary>
		public List<Product> GetProductsByCategory(int groupid, bool availableonly = true)
		{
			var res = new List<Product>();
			if (CategroryForCert(groupid))
				res = Catalog.GetCertificates();
			else if (CategoryForNew(groupid))
				res= Catalog.GetNewProducts(DateTime.Today.AddDays(-60), availableonly);
			else if (CategoryForExpress(groupid))
				res = Catalog.GetExpress();
			else
				res = Catalog.GetProductsByCategory(groupid, availableonly);
			// Price sorts use the sale price when one is set and the main price otherwise, so a
			// sale price of 900 on a main price of 1000 sorts as 900.
			switch (SortOrderByCategory(groupid))
			{
				case CatalogOrder.ByPriceAsc:
					return res.OrderBy(p => p.MainSalePrice ?? p.MainPrice).ToList();
				case CatalogOrder.ByPriceDesc: 
					return res.OrderByDescending(p => p.MainSalePrice ?? p.MainPrice).ToList(); 
				case CatalogOrder.ByPopuparity: 
					return res.OrderByDescending(p => p.Popularity).ToList(); 
				case CatalogOrder.ByRatio: 
					return res.OrderByDescending(p => p.Ratio).ToList(); 
				case CatalogOrder.ByDate: 
					return res.OrderByDescending(p => p.DateAdded).ToList(); 
				default: 
					return res;
			}
		}

		public async Task<bool> SendNewReview(MobileProductComment mobileProductComment)
		{
			return await Catalog.AddProductReview(mobileProductComment);
		}

		/// <summary>
		/// The search cache is replaced in SetCity whenever the city changes, so cached results
		/// always belong to the current city. A null from the cache counts as a miss.
		/// </summary>
		public async Task<List<Product>> SearchProducts(string query)
		{
			var ret = Search.GetSearchByString(query);
			if (ret != null)
				return ret;
			ret = await Catalog.GetSearchedProducts(query, true);
			// Only non-empty server results are cached, so a query that found nothing asks the
			// server again next time.
			if (ret != null && ret.Any())
				Search.SetSearchResult(query, ret);
			return ret;
		}


		public KeyValuePair<string, List<Product>> LastSearch
		{
			get
			{
				return Search.LastSearch;
			}
		}

		public bool CityIsNotSet
		{
			get{ return _citysettodefault; }
		}

		/// <summary>
		/// Maps favourite SKUs to catalogue products. It returns null rather than an empty list
		/// when there are no favourites.
		/// </summary>
		public List<CALMENO.ClassLibrary.Product> UserFavourites
		{
			get
			{
				if (Profile.UserFavourites != null && Profile.UserFavourites.Any())
					return Catalog.GetProductByListSKU(Profile.UserFavourites.Select(uf => uf.SKU).ToList());
				else
					return null;
			}
		}

		public bool ProductInFavourite(string sku)
		{
			return Profile.UserFavourites != null && Profile.UserFavourites.Any(f => f.SKU == sku);
		}

		public List<OrderInfo> UserLastOrders
		{
			get
			{
				// Newest first by the date chosen for the order.
				return Profile.UserLastOrders.OrderByDescending(o => o.dateselected).ToList();
			}
		}

		public int AllUserOrdersCount
		{
			get
			{
				return Profile.UserLastOrders.Count;
			}
		}

		/// <summary>
		/// The orders not yet completed or cancelled.
		/// </summary>
		public int ActiveUserOrdersCount
		{
			get
			{
				return Profile.UserLastOrders.Count(o => o.status != OrderStatus.Complete && o.status != OrderStatus.Canceled);
			}
		}

		public List<UserTextMessage> UserMessages
		{
			get
			{
				if (Profile.userTextMessages == null)
					return new List<UserTextMessage>();
				// false sorts before true, so unread messages come first, each group newest first.
				return Profile.userTextMessages.OrderBy(m => m.Read).ThenByDescending(m => m.DateTime).ToList();
			}
		}

		public List<DeliveryCityBase> AvailableCitys
		{
			get
			{
				return Delivery.Citys;
			}
		}

		/// <summary>
		/// This and the three flags below read the entry of the selected city in the delivery city
		/// list.
		/// </summary>
		public int PriceIncrement
		{
			get
			{
				return AvailableCitys.FirstOrDefault(c => c.Id == SelectedCityId).PriceIncrement;
			}
		}

		public bool ExpressAvailable
		{
			get
			{
				return AvailableCitys.FirstOrDefault(c => c.Id == SelectedCityId).ExpressEnabled;
			}
		}

		public bool CertAvailable
		{
			get
			{
				return AvailableCitys.FirstOrDefault(c => c.Id == SelectedCityId).CertificatesEnabled;
			}
		}

		public bool PackAvailable
		{
			get
			{
				return AvailableCitys.FirstOrDefault(c => c.Id == SelectedCityId).PackEnabled;
			}
		}

		public int SelectedCityId
		{
			get
			{
				return Delivery.SelectedCityId;
			}
		}

		public DeliveryCity SelectedCity
		{
			get
			{
				return Delivery.City;
			}
		}

		/// <summary>
		/// A single pseudo-delivery for certificate-only carts. Its id 9999 is the same one
		/// SelectedDeliveryId returns for such carts.
		/// </summary>
		internal List<CityDelivery> DigitalDelivery
		{
			get 
			{
				return new List<CityDelivery>(){ new CityDelivery(){ Name = "Электронная поставка", Id = 9999 }};
			}
		}

		List<CityDelivery> _includeddeliverys;
		/// <summary>
		/// Built once and cached until ResetDelivery. It starts from the city deliveries whose
		/// IsIncluded accepts the cart's result sum with the user discount, then removes options
		/// that the cart contents rule out.
		/// </summary>
		public List<CityDelivery> IncludedDeliverys
		{
			get
			{
				if (CartDigitalOnly)
					return DigitalDelivery;
				if (_includeddeliverys == null)
				{
					_includeddeliverys = Delivery.City.DeliveryCitys.Where(dc => dc.IsIncluded(Cart.AllResultSum(Profile.UserDiscount))).ToList();
					// The express entry is removed when the cart has to-order positions, an
					// express option is present and the city's extra warehouse id exceeds 1. It is
					// also removed when cart items are not available for express in this city and
					// the city does not override that restriction.
					if (Cart.CartHasToOrderPositions() && (_includeddeliverys.Any(d => d.ExpressDelivery) && Delivery.City.ExtraWarehouseId > 1) || (Cart.NotAvailableForExpress(SelectedCityId) && !CityOverrideExpressRestriction))
					{
						// Only the first express entry is removed.
						var ecitd = _includeddeliverys.Where(d => d.ExpressDelivery).FirstOrDefault();
						if (ecitd != null)
							_includeddeliverys.Remove(ecitd);
					}
					if (Cart.NotAvailableForSelf)
					{
						// Only the first self-delivery entry is removed.
						if (AvailableDeliverys.Any(d => d.SelfDelivery))
							_includeddeliverys.Remove(_includeddeliverys.Where(d => d.SelfDelivery).FirstOrDefault());
					}
				}
				return _includeddeliverys;
			}
		}

		List<CityDelivery> _availabledeliverys;
		/// <summary>
		/// Same sum filter as IncludedDeliverys but without the cart-content removals. A delivery
		/// present here and missing there is blocked by what is in the cart.
		/// </summary>
		public List<CityDelivery> AvailableDeliverys
		{
			get
			{
				if (CartDigitalOnly)
					return DigitalDelivery;
				if (_availabledeliverys == null)
					_availabledeliverys = Delivery.City.DeliveryCitys.Where(dc => dc.IsIncluded(Cart.AllResultSum(Profile.UserDiscount))).ToList();
				return _availabledeliverys;
			}
		}

		List<CityDelivery> _nadeliverys;
		/// <summary>
		/// City deliveries that are not in IncludedDeliverys. With ids 1, 2 and 3 offered and 1 and
		/// 3 included this yields [2]. When nothing is included it is the whole city list.
		/// </summary>
		public List<CityDelivery> NADeliverys
		{
			get
			{
				if (CartDigitalOnly)
					return new List<CityDelivery>();
				if (_nadeliverys == null)
				{
					_nadeliverys = new List<CityDelivery>();
					var includedids = IncludedDeliverys.Select(id => id.Id).ToList();
					if (IncludedDeliverys == null || !IncludedDeliverys.Any())
						_nadeliverys = Delivery.City.DeliveryCitys;
					else if (IncludedDeliverys != null && (IncludedDeliverys.Any() && Delivery.City.DeliveryCitys.Any(d => !includedids.Contains(d.Id))))
						_nadeliverys = Delivery.City.DeliveryCitys.Where(d => !includedids.Contains(d.Id)).ToList();
				}
				return _nadeliverys;
			}
		}

		List<string> _hints;
		/// <summary>
		/// Cached until _hints is nulled by ResetDelivery or by a change of delivery, address or
		/// pickup point. It gathers three kinds of hint: missing sum for deliveries that are not
		/// offered, cart items that block express or pickup, and the shortfall to free delivery.
		/// </summary>
		public List<string> DeliveryHints
		{
			get
			{
				if (_hints == null)
				{
					_hints = new List<string>();
					if (NADeliverys != null && NADeliverys.Any())
					{
						// Only deliveries whose SumDiff against the cart is positive get a hint,
						// i.e. those the cart sum has not yet reached.
						foreach(var e in NADeliverys.Where(d => d.SumDiff(CartResultSum) > 0))
							_hints.Add(e.ExcludedText(CartResultSum));
					}
					// Content hints appear only when the cart contents have actually removed
					// something, i.e. fewer included than available.
					if (IncludedDeliverys != null && AvailableDeliverys != null && IncludedDeliverys.Count() < AvailableDeliverys.Count())
					{
						if (AvailableDeliverys.Any(d => d.ExpressDelivery))
						{
							if (IncludedDeliverys.All(d => !d.ExpressDelivery) && Cart.NotAvailableForExpress(SelectedCityId))
								_hints.Add("Чтобы воспользваться экспресс-доставкой удалите не допустимые товары из корзины");
						}
						if (AvailableDeliverys.Any(d => d.SelfDelivery))
						{
							if (IncludedDeliverys.All(d => !d.SelfDelivery) && Cart.NotAvailableForSelf)
								_hints.Add("Чтобы воспользваться самовывозом удалите не допустимые товары из корзины");
						}
					}
					if (DeliverySelected)
					{
						if (SelectedDelivery.SelfDelivery && _selectedcitySelfAddress != null || !SelectedDelivery.SelfDelivery && _selecteddeliveryZone != null)
						{
							if (DeliveryCost > 0)
							{
								// The free-delivery hint reads the zone's cost table. With a free
								// threshold of 3000 and a cart of 2400 it reports 600 missing.
								// A self delivery has no zone, so it gets no such hint.
								if (!SelectedDelivery.SelfDelivery && _selecteddeliveryZone.DeliveryСosts.Any(c => c.Cost == 0))
								{
									// The shortfall is shown only when no interval surcharge
									// applies. With a paid interval the free-delivery text would
									// not match the price.
									if (_selectedInterval == null || _selectedInterval.IntervalCost == 0)
									{
										var sum = _selecteddeliveryZone.DeliveryСosts.FirstOrDefault(c => c.Cost == 0).Sum - CartResultSum;
										_hints.Add(string.Format("Для бесплатной доставки не хватает {0}", sum));
									}
								}
							}
						}
					}
				}
				return _hints;
			}
		}

		/// <summary>
		/// Empty unless a self delivery is chosen and is still among AvailableDeliverys.
		/// </summary>
		public List<CitySelfAddress> AvailableSelfAddresses
		{
			get
			{
				if (DeliverySelected && SelectedDelivery.SelfDelivery)
					return _selecteddelivery.CitySelfAddresses;
				return new List<CitySelfAddress>();
			}
		}

		/// <summary>
		/// Only pickup points with both coordinates set and a DistanceTo result below 1 qualify,
		/// nearest first. It returns null when none qualifies. A delivery must already be selected,
		/// and the coordinate must have both values.
		/// </summary>
		public CitySelfAddress NearestPickup(Coordinate coordinate)
		{
			return _selecteddelivery.CitySelfAddresses.Where(csa => csa.Coordinate?.Latitude != null && csa.Coordinate?.Longitude != null && csa.DistanceTo(coordinate.Latitude.Value, coordinate.Longitude.Value) < 1).OrderBy(csa => csa.DistanceTo(coordinate.Latitude.Value, coordinate.Longitude.Value)).FirstOrDefault();
		}

		public bool ExpressDeliveryAvailable
		{
			get
			{
				return AvailableDeliverys.Any(d => d.ExpressDelivery);
			}
		}

		public bool CityOverrideExpressRestriction
		{
			get{ return Delivery.City.ExpressOverrideAny; }
		}

		/// <summary>
		/// One label per included delivery, priced for the current cart sum, promo code and, where
		/// it applies, the zone of the profile's selected address.
		/// </summary>
		public List<SelectionString> DeliverySelectionStrings
		{
			get
			{
				var ret = new List<SelectionString>();
				var curaddr = Profile.SelectedAddress;
				int zeroorverlarge = 0;
				foreach(var del in IncludedDeliverys)
				{
					var incinterval = 0;
					// The interval surcharge is added only to the delivery saved in the user's
					// profile, and only when the delivery's selected interval costs more than
					// zero.
					if (del.Id == Profile.User.DeliveryID)
					{
						if (Delivery.SelectedInterval != null && Delivery.SelectedInterval.IntervalCost > 0)
							incinterval = Delivery.SelectedInterval.IntervalCost;
					}
					DeliveryCost cost = null;
					// Multi-zone deliveries with a located address are priced by the zone
					// containing that address. Without a match they use the default zone when it
					// exists, otherwise DefaultCost or the zone-less cost.
					if (!del.SelfDelivery && del.MultiZoneDelivery && curaddr != null && curaddr.coordinate != null)
					{
						var zone = Delivery.GetZoneBySelectedAddress(del.DeliveryZones, curaddr.coordinate);
						if (zone == null)
						{
							if (del.DefaultDeliveryZoneId > 0 && del.DeliveryZones.Exists(dz => dz.Id == del.DefaultDeliveryZoneId))
							{
								zone = del.DeliveryZones.FirstOrDefault(dz => dz.Id == del.DefaultDeliveryZoneId);
								cost = del.SelectedCostByPromo(Cart.AllResultSum(Profile.UserDiscount), zone.Id, Cart.Promocode);
								if (zeroorverlarge == 0)
								{
									zeroorverlarge = del.FreeMinSumByPromocode(zone.Id, Cart.Promocode) > 0 && del.FreeMinSumByPromocode(zone.Id, Cart.Promocode) - Cart.AllResultSum(Profile.UserDiscount) > 0 ? del.FreeMinSumByPromocode(zone.Id, Cart.Promocode) - Cart.AllResultSum(Profile.UserDiscount) : 0;
								}
							}
							else
							{
								// zone is null in this branch, so zone?.Id passes null and the
								// zone-less cost rule applies.
								cost = del.DefaultCost ?? del.SelectedCostByPromo(Cart.AllResultSum(Profile.UserDiscount), zone?.Id, Cart.Promocode);
								if (zeroorverlarge == 0)
									zeroorverlarge = del.FreeMinSumByPromocode(null, Cart.Promocode) > 0 && del.FreeMinSumByPromocode(null, Cart.Promocode) - Cart.AllResultSum(Profile.UserDiscount) > 0 ? del.FreeMinSumByPromocode(null, Cart.Promocode) - Cart.AllResultSum(Profile.UserDiscount) : 0;
							}
						}
						else 
						{
							cost = del.SelectedCostByPromo(Cart.AllResultSum(Profile.UserDiscount), zone.Id, Cart.Promocode);
							if (zeroorverlarge == 0)
								zeroorverlarge = del.FreeMinSumByPromocode(zone.Id, Cart.Promocode) > 0 && del.FreeMinSumByPromocode(zone.Id, Cart.Promocode) - Cart.AllResultSum(Profile.UserDiscount) > 0 ? del.FreeMinSumByPromocode(zone.Id, Cart.Promocode) - Cart.AllResultSum(Profile.UserDiscount) : 0;
						}
					}
					else
					{
						// Self, single-zone, or address without a coordinate: priced with no zone.
						cost = del.SelectedCostByPromo(Cart.AllResultSum(Profile.UserDiscount), null, Cart.Promocode);
						if (zeroorverlarge == 0)
							zeroorverlarge = del.FreeMinSumByPromocode(null, Cart.Promocode) > 0 && del.FreeMinSumByPromocode(null, Cart.Promocode) - Cart.AllResultSum(Profile.UserDiscount) > 0 ? del.FreeMinSumByPromocode(null, Cart.Promocode) - Cart.AllResultSum(Profile.UserDiscount) : 0;
					}
					// A delivery that no cost rule prices for this sum, zone and promo code gets no
					// string. Paid deliveries show their price including any interval surcharge.
					// Free ones show their text, or the increased text plus the surcharge when an
					// interval costs extra.
					if (cost == null)
						continue;
					// A cost of 300 with a 150 interval surcharge gives the label "text 450₽".
					if (cost.Cost > 0)
						ret.Add(new SelectionString()
						{ 
							Id = del.Id, 
							Name = cost.Text + " " + (cost.Cost + incinterval).ToString() + "₽"
						});
					else
					{
						if (incinterval == 0)
							ret.Add(new SelectionString()
							{ 
								Id = del.Id, 
								Name = cost.Text
							});
						else
						{
							// Free delivery with a paid interval shows the increased text when one
							// exists, otherwise the plain text, followed by the surcharge.
							var curcost = string.IsNullOrEmpty(cost.IncreasedText) ? cost.Text : cost.IncreasedText;
							curcost += " " + incinterval.ToString()  + "₽";
							ret.Add(new SelectionString()
							{ 
								Id = del.Id, 
								Name = curcost
							});
						}
					}
				}
				return ret;
			}
		}

		public bool DeliverySelected
		{
			get
			{
				// Read through AvailableDeliverys, which fills its cache again after ResetDelivery.
				return _selecteddelivery != null && AvailableDeliverys.Any(d => d.Id == _selecteddelivery.Id);
			}
		}

		CityDelivery _selecteddelivery;
		public CityDelivery SelectedDelivery
		{
			get
			{
				return _selecteddelivery;
			}
		}

		/// <summary>
		/// A getter with side effects. It keeps an existing pickup choice, or else switches to the
		/// first available self delivery, clearing the old zone and interval and selecting its
		/// first pickup point. It returns false when the city has no self delivery.
		/// </summary>
		public bool ChangeDeliveryToPickup
		{
			get {
				if (_selecteddelivery != null && _selecteddelivery.SelfDelivery)
					return true;
				else if (AvailableDeliverys.Any(ad => ad.SelfDelivery)) {
					ResetAddresses ();
					_selecteddelivery = AvailableDeliverys.First (ad => ad.SelfDelivery);
					SetPickUpPont ();
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Switches to the first delivery that is neither pickup nor express, clearing the earlier
		/// selection. No zone is set here; SelectedDeliveryZone sets one lazily.
		/// </summary>
		public bool ChangeDeliveryToDelivery
		{
			get
			{
				if (_selecteddelivery != null && !_selecteddelivery.SelfDelivery && !_selecteddelivery.ExpressDelivery)
					return true;
				else if (AvailableDeliverys.Any(ad => !ad.SelfDelivery && !ad.ExpressDelivery))
				{
					ResetAddresses();
					_selecteddelivery =  AvailableDeliverys.First(ad => !ad.SelfDelivery && !ad.ExpressDelivery);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Switches to the first express delivery in the same way, without setting a zone.
		/// </summary>
		public bool ChangeDeliveryToExpress
		{
			get
			{
				if (_selecteddelivery != null && _selecteddelivery.ExpressDelivery)
					return true;
				else if (AvailableDeliverys.Any(ad => ad.ExpressDelivery))
				{
					ResetAddresses();
					_selecteddelivery =  AvailableDeliverys.First(ad => ad.ExpressDelivery);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// The getter returns 9999 for a certificate-only cart and 0 when nothing is chosen. The
		/// setter looks the id up in AvailableDeliverys, so the id must be in that list.
		/// </summary>
		public int SelectedDeliveryId
		{
			get 
			{
				if (CartDigitalOnly)
					return 9999;
				if (_selecteddelivery != null)
					return _selecteddelivery.Id;
				return 0;
			}
			set
			{
				_selecteddelivery = AvailableDeliverys.FirstOrDefault(d => d.Id == value);
				// Self delivery takes the first pickup point; other deliveries take their zone
				// from the profile address through SetZone.
				if (_selecteddelivery.SelfDelivery)
				{
					SetPickUpPont();
				}
				else
				{
					SetZone();
				}
				_hints = null;
			}
		}

		DateTime _selectedDate;
		/// <summary>
		/// A stored date that is in the past or no longer offered is replaced by the earliest
		/// offered date. With stored yesterday and offered {tomorrow, +2 days}, tomorrow is stored
		/// and returned. With no dates, today plus one month is returned and nothing is stored.
		/// </summary>
		public DateTime SelectedDate
		{
			get
			{
				var dates = AvailableDeliveryDates;
				if (dates == null || !dates.Any())
					return DateTime.Today.AddMonths(1);
				if (_selectedDate < DateTime.Today || !dates.Contains(_selectedDate))
					_selectedDate = dates.Min();
				return _selectedDate;
			}
		}

		Interval _selectedInterval;
		/// <summary>
		/// Filled lazily for SelectedDate from the delivery rule of the current pickup point (self
		/// delivery) or zone (otherwise). It prefers the interval whose TZ equals the rule's
		/// default, then the first ordered one, and stays null when the rule has no intervals.
		/// </summary>
		public Interval SelectedInterval
		{
			get
			{
				if (_selectedInterval == null)
				{
					var zoneid = _selecteddelivery.SelfDelivery ? _selectedcitySelfAddress.Id : _selecteddeliveryZone.Id;
					var rule = _selecteddelivery.GetDeliveryRule(SelectedDate, zoneid);
					var defInterval = rule.IntervalGroup.DefaultIntervalTZ;
					var intervals = rule.GetIntervalsByOrdered(SelectedDate);
					if (intervals.Any())
						_selectedInterval = intervals.Any(i => i.TZ == defInterval) ? intervals.First(i => i.TZ == defInterval) : intervals.First();
				}
				return _selectedInterval;
			}
		}

		public bool SelectedAvailable
		{
			get
			{
				// Checks that the stored date and interval are still offered, after
				// AvailableDatesIntervals has had the chance to correct them.
				return AvailableDatesIntervals.Any(di => di.Date == _selectedDate) && DateIntervalsByDate(_selectedDate).Intervals.Any(iv => iv.Id == _selectedInterval.Id);
			}
		}

		/// <summary>
		/// 0 for certificate-only carts and -1 when no cost rule matches. Otherwise the base cost
		/// plus any positive interval surcharge, e.g. 200 + 150 = 350.
		/// </summary>
		public int DeliveryCost
		{
			get
			{
				if (CartDigitalOnly)
					return 0;
				DeliveryCost cost = null;
				if (_selecteddelivery.SelfDelivery)
					cost = _selecteddelivery.SelectedCostByPromo(Cart.AllResultSum(Profile.UserDiscount), _selectedcitySelfAddress.Id, Cart.Promocode);
				else
					cost = _selecteddelivery.SelectedCostByPromo(Cart.AllResultSum(Profile.UserDiscount), _selecteddeliveryZone.Id, Cart.Promocode);
				if (cost == null)
					return -1;
				if (_selectedInterval == null || _selectedInterval.IntervalCost <= 0)
					return cost.Cost;
				return _selectedInterval.IntervalCost + cost.Cost;
			}
		}

		/// <summary>
		/// Payments come from the payment group of the current pickup point or zone.
		/// Certificate-only carts offer only online payment.
		/// </summary>
		public List<DeliveryPayment> AvailablePayments
		{
			get
			{
				if (CartDigitalOnly)
					return new List<DeliveryPayment>(){ new DeliveryPayment(){ Name = "Оплата только онлайн", Id = (int)PaymentType.Online }};
				return _selecteddelivery.GetPaymentGroup(_selecteddelivery.SelfDelivery ? _selectedcitySelfAddress.Id : _selecteddeliveryZone.Id).Payments;
			}
		}

		public List<SelectionString> PaymentSelections
		{
			get
			{
				var ret = new List<SelectionString>();
				foreach(var payment in AvailablePayments)
					ret.Add(new SelectionString(){ Id = payment.Id, Name = payment.Name });
				return ret;
			}
		}

		DeliveryPayment _selectedPayment;
		/// <summary>
		/// Lazily takes the group's first payment. Unlike the SelectedPaymentId getter, it does not
		/// re-check that the stored payment still belongs to the current group.
		/// </summary>
		public DeliveryPayment SelectedPayment
		{
			get
			{
				if (_selectedPayment == null)
					_selectedPayment = _selecteddelivery.GetPaymentGroup(_selecteddelivery.SelfDelivery ? _selectedcitySelfAddress.Id : _selecteddeliveryZone.Id).Payments.First();
				return _selectedPayment;
			}
		}

		/// <summary>
		/// The getter re-validates: after a change of zone or pickup point, a payment not in the
		/// new group is replaced by its first one. The setter ignores ids that the group does not
		/// offer.
		/// </summary>
		public int SelectedPaymentId
		{
			get
			{
				if (CartDigitalOnly)
					return (int)PaymentType.Online;
				var zoneid = _selecteddelivery.SelfDelivery ? _selectedcitySelfAddress.Id : _selecteddeliveryZone.Id;
				if (_selectedPayment == null || _selecteddelivery.GetPaymentGroup(zoneid).Payments.All(p => p.Id != _selectedPayment.Id))
					_selectedPayment = _selecteddelivery.GetPaymentGroup(zoneid).Payments.First();
				return _selectedPayment.Id;
			}
			set
			{
				var zoneid = _selecteddelivery.SelfDelivery ? _selectedcitySelfAddress.Id : _selecteddeliveryZone.Id;
				if (_selecteddelivery.GetPaymentGroup(zoneid).Payments.Any(p => p.Id == value))
					_selectedPayment = _selecteddelivery.GetPaymentGroup(zoneid).Payments.First(p => p.Id == value);
			}
		}

		public bool DeliveryAvailable
		{
			get
			{
				// True only when the last CheckDeliveryAvailability got OK from the server within
				// the past 15 minutes.
				return (DateTime.Now - _deliveryAvailabilityCheckTime).TotalMinutes <= 15 && _deliveryAvailabilityServerResponse == DeliveryAvailability.OK;
			}
		}

		/// <summary>
		/// Builds the intervals for any date from the same pickup-point-or-zone rule that
		/// SelectedInterval uses.
		/// </summary>
		public DateIntervals DateIntervalsByDate(DateTime date)
		{
			var zoneid = _selecteddelivery.SelfDelivery ? _selectedcitySelfAddress.Id : _selecteddeliveryZone.Id;
			var rule = _selecteddelivery.GetDeliveryRule(date, zoneid);
			return new DateIntervals()
			{
				Date = date,
				DefaultIntervalTZ = rule.IntervalGroup.DefaultIntervalTZ,
				Intervals = rule.GetIntervalsByOrdered(date)
			};
		}

		/// <summary>
		/// The selection changes only if the date is offered and the interval id exists on that
		/// date; otherwise the old choice stays and false is returned. Reading
		/// AvailableDatesIntervals may itself correct _selectedDate and _selectedInterval first.
		/// </summary>
		public bool SetDateInterval(DateTime date, Interval interval)
		{
			if (AvailableDatesIntervals.Any(di => di.Date == date) && DateIntervalsByDate(date).Intervals.Any(iv => iv.Id == interval.Id))
			{
				_selectedDate = date;
				_selectedInterval = interval;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Takes the first pickup point of the chosen delivery, or null when it has none.
		/// </summary>
		private void SetPickUpPont()
		{
			_selectedcitySelfAddress = _selecteddelivery.CitySelfAddresses.FirstOrDefault();
		}

		DeliveryZone _selecteddeliveryZone;
		/// <summary>
		/// Multi-zone deliveries locate the profile's selected address in a zone and fall back to
		/// the delivery's default zone. _zoneSetToDefault becomes true when the default was needed
		/// and found, and false when even that is missing. Without a profile address list the zone
		/// stays null. Single-zone deliveries simply take their first zone.
		/// </summary>
		private void SetZone()
		{
			if (_selecteddelivery.MultiZoneDelivery)
			{
				_selecteddeliveryZone = null;
				if (Profile.UserAddresses != null)
				{
					var curaddr = Profile.SelectedAddress;
					if (curaddr.coordinate != null)
						_selecteddeliveryZone = Delivery.GetZoneBySelectedAddress(_selecteddelivery.DeliveryZones, curaddr.coordinate);
					if (_selecteddeliveryZone == null)
					{
						if (_selecteddelivery.DefaultDeliveryZoneId > 0)
							_selecteddeliveryZone = _selecteddelivery.DeliveryZones.FirstOrDefault(dz => dz.Id == _selecteddelivery.DefaultDeliveryZoneId);
						if (_selecteddeliveryZone == null)
							_zoneSetToDefault = false;
						else
							_zoneSetToDefault = true;
					}
				}
			}
			else
				_selecteddeliveryZone = _selecteddelivery.DeliveryZones.FirstOrDefault();
		}

		/// <summary>
		/// Read through ZoneSetToDefault; CreatedOrder sends it as zoneundefined and also uses it
		/// to request an operator call.
		/// </summary>
		bool _zoneSetToDefault;

		/// <summary>
		/// Clears the whole selection chain that depends on the delivery. Date and payment are left
		/// in place and are re-validated by their own getters.
		/// </summary>
		private void ResetAddresses()
		{
			_selecteddelivery = null;
			_selectedcitySelfAddress = null;
			_selecteddeliveryZone = null;
			_selectedInterval = null;
		}

		/// <summary>
		/// Must follow anything that changes the cart's result sum, because the IsIncluded filters
		/// and hints were computed against the old sum.
		/// </summary>
		private void ResetDelivery()
		{
			_availabledeliverys = null;
			_includeddeliverys = null;
			_nadeliverys = null;
			_hints = null;
		}

		/// <summary>
		/// Uses the stored _selectedDate as it is, not the SelectedDate getter. It needs a selected
		/// interval and, depending on the delivery kind, a pickup point or a zone.
		/// </summary>
		internal DeliveryRequest CreateDeliveryRequest()
		{
			return new DeliveryRequest()
			{
				CityId = CityId,
				Date = _selectedDate,
				DeliveryId = _selecteddelivery.Id,
				IntervalId = _selectedInterval.Id,
				ZoneId = SelectedDelivery.SelfDelivery ? _selectedcitySelfAddress.Id : _selecteddeliveryZone.Id
			};
		}

		public List<UserAddress> AvailableAddresses
		{
			get
			{
				return Profile.UserAddresses;
			}
		}

		public List<AddressSelection> AvailableDelveryAddressSelections
		{
			get
			{
				if (AvailableAddresses == null)
					return new List<AddressSelection>();
				// Maps profile addresses to selection rows.
				return AvailableAddresses.Select(a => new AddressSelection(){ Id = a.Id, City = a.cityaddress, FlatorOffice = a.flatoroffice, Street = a.streetaddress }).ToList();
			}
		}

		/// <summary>
		/// True when a delivery is chosen and the matching address is set: a pickup point for self
		/// delivery, a profile address for any other kind.
		/// </summary>
		public bool AddressSelected
		{
			get { return 
					SelectedDeliveryId > 0 && (
						SelectedDelivery.SelfDelivery && SelectedSelfAddressId > 0 
						|| !SelectedDelivery.SelfDelivery && SelectedDeliveryAddressId > 0
					); }
		}

		public int SelectedDeliveryAddressId
		{
			get
			{
					return Profile.SelectedAddress?.Id ?? 0;
			}
			// The address is stored in the profile first. The zone is recomputed only when a
			// delivery is chosen, since SetZone reads _selecteddelivery.
			set
			{
				Profile.SetAddress(value);
				
				if (_selecteddelivery != null)
				{
					SetZone(); 
					_hints = null;
				}
			}
		}

		CitySelfAddress _selectedcitySelfAddress;
		public CitySelfAddress SelectedSelfAddress
		{
			get
			{
				return _selectedcitySelfAddress;
			}
		}

		public List<AddressSelection> AvailableSelfAddressSelections
		{
			get
			{
				// Null, not empty, when the chosen delivery is not a pickup.
				if (_selecteddelivery.SelfDelivery)
					return _selecteddelivery.CitySelfAddresses.Select(a => new AddressSelection(){ Id = a.Id, City = string.Empty, FlatorOffice = string.Empty, Street = a.AddressString }).ToList();
				else
					return null;
			}
		}

		public List<SelectionString> AvailableSelfAddressSelectionsStrings
		{
			get
			{
				if (_selecteddelivery.SelfDelivery)
					return _selecteddelivery.CitySelfAddresses.Select(a => new SelectionString(){ Id = a.Id, Name = a.Address }).ToList();
				else
					return null;
			}
		}

		public int SelectedSelfAddressId
		{
			get
			{
				if (_selectedcitySelfAddress != null)
					return _selectedcitySelfAddress.Id;
				return 0;
			}
			set
			{
				// Searches the pickup points of every available self delivery and takes the first
				// with this id, or null when none matches. The zone-default flag is cleared
				// because a pickup has no zone.
				_selectedcitySelfAddress = AvailableDeliverys.Where(d => d.SelfDelivery).Select(d => d.CitySelfAddresses.Where(csa => csa.Id == value).FirstOrDefault()).FirstOrDefault();
				_hints = null;
				_zoneSetToDefault = false;
			}
		}

		/// <summary>
		/// Fills the zone lazily when it is empty and the profile holds at least one address.
		/// </summary>
		public DeliveryZone SelectedDeliveryZone
		{
			get
			{
				if (_selecteddeliveryZone == null && Profile.UserAddresses != null && Profile.UserAddresses.Any())
					SetZone();
				return _selecteddeliveryZone;
				
			}
		}

		public bool ZoneSet
		{
			get{ return _selecteddelivery != null && (_selecteddelivery.SelfDelivery && _selectedcitySelfAddress != null ||
				!_selecteddelivery.SelfDelivery && _selecteddeliveryZone != null); }
		}


		public bool ZoneSetToDefault
		{
			get{ return _zoneSetToDefault; }
		}



		public UserAddress SelectedAddress
		{
			get{ return Profile.SelectedAddress; }
		}

		/// <summary>
		/// Null when no delivery is chosen. Carts with to-order positions pass the city's
		/// ExtraWHDays, so the offered dates account for the extra warehouse days.
		/// </summary>
		public List<DateTime> AvailableDeliveryDates
		{
			get
			{
				if (_selecteddelivery == null)
					return null;
				int zoneid = _selecteddelivery.SelfDelivery ? _selectedcitySelfAddress.Id : _selecteddeliveryZone.Id;
				if (Cart.CartHasToOrderPositions())
				{
					return _selecteddelivery.GetDeliveryDates(zoneid, Delivery.City.ExtraWHDays);
				}
				return _selecteddelivery.GetDeliveryDates(zoneid);
			}
		}

		public bool DeliveryDatesAvailable
		{
			get{ return AvailableDeliveryDates != null && AvailableDeliveryDates.Any(); }
		}



		/// <summary>
		/// A getter with side effects. It moves _selectedDate to the first offered date when the
		/// stored one is not offered. For the selected date it swaps an interval that is no longer
		/// offered for that date's default. Ids are positions, 0 for the first date and 1 for the
		/// second.
		/// </summary>
		public List<DateIntervals> AvailableDatesIntervals
		{
			get
			{
				List<DateIntervals> dis = new List<DateIntervals>();
				var zoneid = _selecteddelivery.SelfDelivery ? _selectedcitySelfAddress.Id : _selecteddeliveryZone.Id;
				var ds = AvailableDeliveryDates;
				int i = 0;
				if (ds.All(dd => dd != _selectedDate))
					_selectedDate = ds.FirstOrDefault();
				foreach(var date in ds)
				{
				var rule = _selecteddelivery.GetDeliveryRule(date, zoneid);
				var diis = new DateIntervals()
				{
					Id = i,
					Date = date,
					DefaultIntervalTZ = rule.IntervalGroup.DefaultIntervalTZ,
					Intervals = rule.GetIntervalsByOrdered(date)
				};
				if (date == _selectedDate)
				{
					if (!diis.Intervals.Contains(_selectedInterval))
						_selectedInterval = diis.DefaultInterval;
				}
				dis.Add(diis);
				i++;
				}
				return dis;
			}
		}

		public bool CartEmpty
		{
			get{ return !Cart.Rows.Any(); }
		}

		/// <summary>
		/// Any certificate in the cart switches checkout to the digital path: delivery 9999, online
		/// payment only, no delivery cost and no bonus debit.
		/// </summary>
		public bool CartDigitalOnly
		{
			get { return Cart.CartHasCertificates; }
		}

		public bool CartHasCertificate
		{
			// A certificate counts until the end of its end date.
			get{ return Cart.Certificate != null && Cart.Certificate.EndDate >= DateTime.Today; }
		}

		public string CertificateString
		{
			get
			{
				if (Cart.Certificate == null)
					return null;
				// Shows the first and last four characters of the UId around eight asterisks;
				// "ABCDEFGHIJKLMNOP" gives "ABCD********MNOP".
				return Cart.Certificate.UId.Substring(0, 4) + "********" + Cart.Certificate.UId.Substring(Cart.Certificate.UId.Length - 4, 4);
			}
		}

		public string CertificateValue
		{
			get
			{
				return Cart.Certificate?.Value.ToString();
			}
		}

		public bool CartHasPromocode
		{
			get{ return Cart.Promocode != null && Cart.Promocode.Enddate >= DateTime.Today; }
		}

		public Promocode Promocode
		{
			get
			{
				return Cart.Promocode;
			}
		}

		public string PromocodeString
		{
			get
			{
				return Cart.Promocode?.Promo;
			}
		}

		public string UserComment
		{
			get{ return Cart.Comment; }
			// Null or empty values are ignored, so the comment cannot be cleared through this
			// setter.
			set
			{
				if (!string.IsNullOrEmpty(value))
					Cart.Comment = value;
			}
		}

		public int CartIemsCount
		{
			get
			{
				// Returns 0 for a missing cart, a missing row list or an empty cart before asking
				// the cart for its count.
				if (Cart == null || Cart.Rows == null || !Cart.Rows.Any())
					return 0;
				return Cart.ItemsCount();
			}
		}

		public List<Gift> AvailableGifts
		{
			get
			{
				// Applies only to non-digital carts whose promo code carries a gift. Gifts without
				// Sum always qualify; a gift with Sum 3000 is left out for a cart of 2800.
				if (!CartDigitalOnly && Cart.GiftAvailable && Cart.Promocode.Gifts.Any(g => g.Sum.HasValue ? g.Sum <= Cart.AllResultSum(Profile.UserDiscount) : true))
				{
					var res = new List<Gift>();
					foreach(var gift in Cart.Promocode.Gifts.Where(g => g.Sum.HasValue ? g.Sum <= Cart.AllResultSum(Profile.UserDiscount) : true).ToList())
					{
						var skus = new List<string>();
						// Each gift keeps only the SKUs that are available and in stock in the
						// selected city. A lookup that throws is logged and its SKU skipped. A
						// gift left with no SKUs is dropped.
						foreach(var sku in gift.SKUs)
						{
							try
							{
								var product = Catalog.GetProductBySKU(sku);
								if (product.AvaliableForCity(SelectedCityId) && product.InStockForCity(SelectedCityId))
									skus.Add(sku);
							}
							catch (Exception e)
							{
								Logger.LogError(string.Format("Cant get availability for product {0} with error {1}, removing", sku, e.Message));
							}
						}
						if (skus.Any())
							res.Add(new Gift() { Id = gift.Id, SKUs = skus, Sum = gift.Sum, ValidTill = gift.ValidTill});
					}
					return res;
				}
				return null;
			}
		}

		public bool SelectedGiftAvailable
		{
			get
			{
				// True when there is no promo or no gift product chosen; otherwise the chosen SKU
				// must still be offered by one of the gifts.
				return Cart.Promocode == null || Cart.GiftProduct == null || (AvailableGifts != null && AvailableGifts.Any(g => g.SKUs.Contains(Cart.GiftProduct.SKU)));
			}
		}

		public List<GiftSelection> AvailableGiftsForBonusSelections
		{
			get
			{
				// Null below the bonus-gift threshold or for digital carts. Otherwise it lists
				// gift products from the cheapest in points upward.
				if (GiftsForBonusAvailable && !CartDigitalOnly)
				{
					var gifts = Catalog.GetProductsAvailableAsGifts();
					if (gifts.Any())
					{
						return gifts.OrderBy(p => p.PointsPrice).Select(p => new GiftSelection(){ BonusPrice = p.PointsPrice, Product = p, Gift = new Gift(){ Id = p.Id}}).ToList();
					}
				}
				return null;
			}
		}

		public GiftSelection GiftForBonusSelection
		{
			get
			{
				if (GiftsForBonusAvailable && !CartDigitalOnly)
				{
					// Returns the current points gift only when both its id and its product are
					// set.
					if (Cart.GiftForPointsProduct != null && Cart.GiftForPointsId > 0)
						return new GiftSelection()
						{
							Gift = new Gift() {Id = Cart.GiftForPointsId},
							Product = Cart.GiftForPointsProduct,
							BonusPrice = Cart.GiftForPointsProduct.PointsPrice
						};
				}
				return null;
			}
		}

		public GiftSelection GiftSelection
		{
			get
			{
				if (Cart.Gift != null && Cart.GiftProduct != null)
					return new GiftSelection() { Gift = Cart.Gift, Product = Cart.GiftProduct, BonusPrice = 0};
				return null;
			}
		}

		public int CartPromoDiscount
		{
			get { return Cart.AllDiscountPromoOnly(Profile.UserDiscount); }
		}

		public int CartSaleDiscount
		{
			get { return Cart.AllDiscountSaleOnly(Profile.UserDiscount); }
		}

		public int CartPersonalDiscount
		{
			get { return Cart.AllDiscountPersonalOnly(Profile.UserDiscount); }
		}

		public int CartFullSum
		{
			get { return Cart.AllFullSum(); }
		}

		/// <summary>
		/// Bonus points spent reduce the sum and count as discount: a 5000 result with a 300 debit
		/// gives 4700 here and adds 300 to ResultDiscount.
		/// </summary>
		public int CartResultSum
		{
			get { return Cart.AllResultSum(Profile.UserDiscount) - BonusDebit; }
		}

		public int ResultDiscount
		{
			get { return Cart.AllResultDiscount(Profile.UserDiscount) + BonusDebit; }
		}

		public int CartAllResultSum
		{
			get {
				// The certificate pays first and the remainder is floored at 0; 4700 against a
				// 5000 certificate gives 0.
				if (CartHasCertificate)
				{
					if (CartResultSum > Cart.Certificate.Value)
						return CartResultSum - Cart.Certificate.Value;
					else
						return 0;
				}
				else
					return CartResultSum;
			}
		}

		public int CartResultSubSumwDelivery
		{
			// Adds DeliveryCost as it is, which is -1 when no cost rule matches.
			get { return Cart.AllStoreSum() + DeliveryCost; }
		}

		public int CartResultPaySumwDelivery
		{
			get {
				// 4700 plus 300 delivery is 5000; a 1000 certificate leaves 4000 to pay.
				var sum = CartResultSum + DeliveryCost;
				if (CartHasCertificate)
				{
					if (sum > Cart.Certificate.Value)
						return sum - Cart.Certificate.Value;
					else
						return 0;
				}
				else
					return sum;
			}
		}

		public void RemovePromocode()
		{
			// The promo gift product goes together with the promo code.
			Cart.Promocode = null;
			Cart.GiftProduct = null;
		}

		public void RemoveCertificate()
		{
			Cart.Certificate = null;
		}

		public int GetSameProductQuantityInCartById(int productId)
		{
			return Cart.GetSameProductQuantityInCartById(productId);
		}

		public bool AddToCartById(int productId, int quantity, bool withsync = true)
		{
			var product = Catalog.GetProductById(productId);
			return AddToCart(product, quantity, withsync);
		}

		/// <summary>
		/// Certificates are added directly with no stock check, no gift or delivery reset and no
		/// save. Other products are added only while the quantity already in the cart is below the
		/// city stock.
		/// </summary>
		public bool AddToCart(Product item, int quantity, bool withsync = true)
		{
			if (item.IsCertificate)
			{
				return Cart.AddToCart(item, quantity);
			}
			else if (Cart.GetSameProductQuantityInCartById(item.Id) < item.GetQuantityForCityID(CityId))
			{
				if (Cart.AddToCart(item, quantity))
				{
					// Gifts and delivery caches depend on the cart sum, so both are refreshed
					// before the background save.
					ResetGifts();
					ResetDelivery();
					if (withsync)
					{
						// Fire-and-forget. Errors inside the save are logged by
						// SaveAndSyncCartAsync.
						Task.Run(async () =>
	                         {
	                             await SaveAndSyncCartAsync();
	                         });
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// SKUs that are unknown or not available in the city are skipped.
		/// </summary>
		public void AddToCartByListSKU(List<SKUQuantity> sKUQuantities)
		{
			foreach(var sku in sKUQuantities)
			{
				var product = Catalog.GetProductBySKU(sku.SKU);
				if (product != null && product.AvaliableForCity(CityId))
				{
					if (product.IsCertificate)
					{
						// A certificate stops the whole loop once the cart holds ordinary
						// products, leaving any later SKUs unadded.
						if (Cart.Rows.Any(r => !r.Product.IsCertificate))
							break;
					}
					// One save follows the loop, so the adds do not save each on their own.
					AddToCart(product, sku.Quantity, false);
				}
			}
			// Runs once even when nothing was added.
			Task.Run(async () =>
             {
                 await SaveAndSyncCartAsync();
             });

		}

		public void RemoveFromCartById(int productId, int quantity, bool withsync = true)
		{
			var product = Catalog.GetProductById(productId);
			RemoveFromCart(product, quantity);
		}

		public void RemoveFromCart(Product item, int quantity)
		{
			// Caches are reset and the cart is saved only when the cart reports a removal.
			if (Cart.RemoveFromCart(item, quantity))
			{
				ResetGifts();
				ResetDelivery();
				Task.Run(async () =>
                 {
                     await SaveAndSyncCartAsync();
                 });
			}
		}

		public Gift SelectedGift
		{
			get
			{
				return Cart.Gift;
			}
		}

		public Product SelectedGiftProduct
		{
			get
			{ 
				return Cart.GiftProduct;
			}
		}

		public Product SelectedGiftforPoinstProduct
		{
			get
			{ 
				return Cart.GiftForPointsProduct;
			}
		}

		public int CurrentUserBonus{
			get {
				// Points reserved for the chosen points gift are not spendable; a balance of 1000
				// with a 400-point gift leaves 600.
				if (Cart.GiftForPointsProduct != null)
					return Profile.UserBonus - Cart.GiftForPointsProduct.PointsPrice;
				else
					return Profile.UserBonus;
			}
		}

		public int AllCurrentUserBonus{
			get {
				return Profile.UserBonus;
			}
		}

		public int MaxBonusSum {
			get {
				return Cart.AllBonusSumByCountry(Profile.UserDiscount);
			}
		}

		public int MaxBonusToDebit {
			get {
				// The smaller of what the cart allows and what the user can spend: with 500
				// allowed and 600 spendable, 500.
				return MaxBonusSum <= CurrentUserBonus ? MaxBonusSum: CurrentUserBonus;
			}
		}

		public int BonusCredit {
			get {
				// Points earned on the order shrink by the points spent on it.
				return Cart.AllBonusSumByCountry(Profile.UserDiscount) - BonusDebit;
			}
		}

		public int BonusDebit {
			get {
				// An unset or too-large debit becomes the maximum. With a maximum of 500, unset or
				// 800 gives 500, while 200 stays 200. Users with no points and digital carts debit
				// 0.
				if (Profile.UserBonus > 0 && !CartDigitalOnly)
					return !Cart.BonusDebit.HasValue || Cart.BonusDebit > MaxBonusToDebit ? MaxBonusToDebit : Cart.BonusDebit.Value;
				return 0;
			}
			set {
				// Clamped to the maximum, and the delivery caches are cleared because the result
				// sum changes.
				if (value > MaxBonusToDebit)
					value = MaxBonusToDebit;
				Cart.BonusDebit = value;
				ResetDelivery();
			}
		}

		public bool GiftsForBonusAvailable
		{
			get
			{
				// The cart sum with user discount before any bonus debit; 2990 is enough with the
				// fallback threshold.
				return Cart.AllResultSum(Profile.UserDiscount) >= MinimalOrderAmountForGiftsForBonus;
			}
		}

		/// <summary>
		/// Both gift kinds depend on the cart sum or promo, so both are rechecked after any such
		/// change.
		/// </summary>
		private void ResetGifts()
		{
			ResetGiftForPoints();
			ResetGiftPromocode();
		}

		private void ResetGiftForPoints()
		{
			// A points gift is dropped once the cart falls below the threshold.
			if (Cart.GiftForPointsProduct != null && !GiftsForBonusAvailable)
				Cart.ClearGiftForPoints();
		}

		public void ResetGiftPromocode()
		{
			var gifts = AvailableGifts;
			if (gifts != null && gifts.Any())
			{
				// The current gift stays when it is still listed and its SKU is still offered.
				// Otherwise the first gift and its first SKU are chosen. With nothing available
				// both are cleared.
				if (Cart.Gift == null || Cart.GiftProduct == null || gifts.All(g => g.Id != Cart.Gift.Id) || gifts.Where(g => g.Id == Cart.Gift.Id).First().SKUs.All(s => s != Cart.GiftProduct.SKU))
				{
					Cart.Gift = gifts.First();
					Cart.GiftProduct = Catalog.GetProductBySKU(Cart.Gift.SKUs.First());
				}
			}
			else
			{
				Cart.Gift = null;
				Cart.GiftProduct = null;
			}
		}

		public void SetGiftBySelection(GiftSelection giftSelection)
		{
			Cart.Gift = giftSelection.Gift;
			Cart.GiftProduct = giftSelection.Product;
			// The selection is then checked by ResetGifts and replaced if AvailableGifts does not
			// offer it.
			ResetGifts();
		}

		public void SetGiftForBonusBySelection(GiftSelection giftSelection)
		{
			// Compared with the full balance, not with CurrentUserBonus, which already excludes a
			// chosen points gift.
			if (AllCurrentUserBonus >= giftSelection.BonusPrice)
			{
				Cart.GiftForPointsId = giftSelection.Gift.Id;
				Cart.GiftForPointsProduct = giftSelection.Product;
			}
			else
			{
				Cart.GiftForPointsId = 0;
				Cart.GiftForPointsProduct = null;
			}
		}

		public void ClearGiftForBonus()
		{
			Cart.ClearGiftForPoints();
		}

		public int RowResultProductPrice(CartLine row)
		{
			// The whole row list is passed along with the row.
			return row.GetResultProductPrice(CityId, Cart.Promocode, Profile.UserDiscount, PriceIncrement, Cart.Rows);
		}

		public int RowResultSum(CartLine row)
		{
			return row.GetRowResultSum(CityId, Cart.Promocode, Profile.UserDiscount, PriceIncrement, Cart.Rows);
		}

		public int RowResultDiscount(CartLine row)
		{
			// Full row sum minus the row's result sum.
			return row.GetRowFullSum(CityId, PriceIncrement) - RowResultSum(row);
		}

		public bool CartRecheckAvaulabilityOrDelete()
		{
			try 
			{
				// Rows are removed when their SKU is gone from the catalogue, or when an ordinary
				// product is no longer available or in stock in the city. Certificates are kept.
				var rowstoremove = Cart.Rows.Where(r => Catalog.GetProductBySKU(r.Product.SKU) == null || (!Catalog.GetProductBySKU(r.Product.SKU).IsCertificate && (!Catalog.GetProductBySKU(r.Product.SKU).AvaliableForCity(CityId) || !Catalog.GetProductBySKU(r.Product.SKU).InStockForCity(CityId)))).ToList();
				rowstoremove.ForEach(r => Cart.RemoveCartLine(r.Product.Id));
				var rowstochangeqty = Cart.Rows.Where(r => !r.Product.IsCertificate && r.Product.GetQuantityForCityID(CityId) < r.Quantity).ToList();
				// Quantities above the city stock are lowered to the stock.
				rowstochangeqty.ForEach(r => r.Quantity = r.Product.GetQuantityForCityID(CityId));
				var ch = rowstoremove.Any() || rowstochangeqty.Any();
				if (ch)
				{
					ResetGiftPromocode();
				}
				return ch;
			}
			catch(Exception ex)
			{
				Logger.LogError(string.Format("Something wrong when checking cart {0} {1}", ex.Message, ex.StackTrace));
				Cart.ClearCart();
				return true;
			}
		}

		public void ClearCart()
		{
			Cart.ClearCart();
		}

		/// <summary>
		/// Clears the local file and the server copy; the in-memory rows stay.
		/// </summary>
		public async Task ClearCartSaveds()
		{
			RemoveCartFile();
			await Cart.SaveToStoreAsync(new List<IdQuantity>());
		}

		public void RemoveCartFile()
		{
			try
			{
				if (File.Exists(cartfilejson))
					File.Delete(cartfilejson);
			}
			catch(Exception ex)
			{
				Logger.LogError(string.Format("Delete cart file error {0} {1}", ex.Message, ex.StackTrace));
			}
		}

		/// <summary>
		/// A non-empty cart is written to the file (SKU, quantity, time) and then to the server
		/// (product id, quantity). SaveFileAsync logs and returns false rather than throwing, so a
		/// failed file write still lets the server save run.
		/// </summary>
		private async Task SaveAndSyncCartAsync()
		{
			if (Cart.Rows != null && Cart.Rows.Any())
			{
				try
				{
					var cartjson = new CartJson(){ UpdatedDate = DateTime.Now, CartRows = Cart.Rows.Select(r => new CartRowJson(){ SKU = r.Product.SKU, Quantity = r.Quantity }).ToList() };
					await SaveFileAsync(cartfilejson, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(cartjson)));
					await Cart.SaveToStoreAsync(Cart.Rows.Select(r => new IdQuantity(){ Id = r.Product.Id, Quantity = r.Quantity }).ToList());
				}
				catch (Exception ex)
				{
					Logger.LogError(string.Format("Save/serialize cart error {0} {1}", ex.Message, ex.StackTrace));
				}

			}
			else
			{
				try
				{
					File.Delete(cartfilejson); 
				}
				catch(Exception)
				{}
				// An emptied cart is saved too, or the next start would restore the server's copy.
				await Cart.SaveToStoreAsync(new List<IdQuantity>());
			}
		}

		public async Task RestoreCart()
		{
			try
			{
				if (File.Exists(cartfilejson))
				{
					var cartjson = JsonConvert.DeserializeObject<CartJson>(Encoding.UTF8.GetString(await ReadFileAsync(cartfilejson)));
					// The local cart expires after _cartdaystostore days. Restored rows use
					// withsync false, and SyncUserCart below saves once at the end.
					if (cartjson.UpdatedDate.AddDays(_cartdaystostore) > DateTime.Now)
					{
						if (cartjson.CartRows.Any())
						{
							foreach (var cr in cartjson.CartRows)
							{
								// A SKU that left the catalogue is skipped.
								var product = GetProductBySKU(cr.SKU);
								if (product != null)
									AddToCart(product, cr.Quantity, false);
							}
						}
					}
					else
					{
						File.Delete(cartfilejson);
					}
				}
				// Runs even with no local file, so the server cart is merged in either way.
				await SyncUserCart();
			}
			catch (Exception ex)
			{
				Logger.LogError(string.Format("Load/deserialize cart error {0} {1}", ex.Message, ex.StackTrace));
			}
		}

		/// <summary>
		/// The address is sent only for deliveries that are not pickups. A delivery, an interval
		/// and a zone or pickup point must be chosen.
		/// </summary>
		public CreateOrderRequest OrderRequest
		{
			get
			{
			return new CreateOrderRequest()
			{
				Address = !SelectedDelivery.SelfDelivery ? SelectedAddress : null,
				CartLines = Cart.Rows,
				Certificate = Cart.Certificate,
				Delivery = CreateDeliveryRequest(),
				Digital = Cart.CartHasCertificates,
				Promocode = Cart.Promocode
			};
			}
		}

		CreateOrderResponse _createOrderResponse;

		public CreateOrderResponse OrderResponse
		{
			get
			{
				return _createOrderResponse;
			}
		}

		public void ResetOrderResponse()
		{
			_createOrderResponse = null;
		}

		public async Task SyncProducts()
		{
			// Categories are synced before products.
			if (Catalog.SyncCategoriesNeed)
				await Catalog.SyncCategories();
			if (Catalog.SyncProductsNeed)
				await Catalog.SyncProducts();
		}

		public async Task SyncSelectedCity()
		{
			// Uses Profile.City, which SetCity sets before calling this.
			if (Delivery.SyncDeliveryNeed)
				await Delivery.SyncSelectedCity(Profile.City);
		}

		public async Task SyncCitys()
		{
			if (Delivery.SyncCitysNeed)
				await Delivery.SyncCitys();
		}

		public async Task SyncDiscounts()
		{
			await Cart.SetDiscounts();
		}

		public async Task SyncUserDiscounts()
		{
				await Profile.SyncDiscounts();
		}

		public async Task SyncUserOrders()
		{
				await Profile.SyncOrders();
		}

		/// <summary>
		/// Server rows are added only for products missing from the local cart, so local quantities
		/// win. Ids the catalogue does not know are skipped. The merged cart is saved once.
		/// </summary>
		public async Task SyncUserCart()
		{
			var cart = await Cart.GetSavedCart();
			if (cart != null && cart.Any())
			{
				foreach (var r in cart)
				{
					if (Cart.GetSameProductQuantityInCartById(r.Id) == 0)
					{
						var product = Catalog.GetProductById(r.Id);
						if (product != null)
						{
							Cart.AddToCart(product, r.Quantity);
						}
					}
				}
				await SaveAndSyncCartAsync();
			}
		}

		public async Task SetPromocode(string promocode)
		{
			// Gifts are rechecked only when the cart accepts the code.
			if (await Cart.SetPromocode(promocode))
				ResetGifts();
		}

		public async Task SetCertificate(string certificate)
		{
			await Cart.SetCertificate(certificate);
		}

		public async Task<string> GetDeliveryConditions()
		{	
			return await Delivery.GetConditions();
		}

		public async Task<List<Comment>> GetReviews(string sku)
		{
			return await Catalog.GetReviews(sku);
		}

		public async Task<ProductDescripton> GetDescription(string sku)
		{
			return await Catalog.GetDescription(sku);
		}

		public async Task<List<string>> GetProductImages(string sku)
		{
			var ret = await Catalog.GetProductAdditionalImages(sku);
			// Image names become full URLs.
			if (ret != null)
				return ret.Select(i => ProductImageUrl(i)).ToList();
			else
				return null;
		}

		public async Task<bool> SetGiftsForPoints()
		{
			// A value of 0 or less keeps the 2990 fallback and returns false.
			_syncedMinimumOrderAmountForGifts = await Catalog.SetGiftForPoints();
			return _syncedMinimumOrderAmountForGifts > 0;
		}

		public async Task<bool> SyncUser()
		{
			return await Profile.SyncUser() == HttpStatusCode.OK;
		}

		public async Task<bool> SyncUserMessageCounters()
		{
			return await Profile.SyncMessageCounters();
		}

		public async Task<bool> SyncUserMessages()
		{
			return await Profile.SyncMessages();
		}

		public UserTextMessage GetMessageById(Guid id)
		{
			return Profile.GetMessageById(id);
		}

		public void SetMessageRead(Guid id)
		{
			Profile.SetMessageRead(id);
		}

		public async Task<bool> MessageRead(Guid id)
		{
			return await Profile.RequestMessageRead(id);
		}

		public void SetAllMessagesRead()
		{
			Profile.SetAllMessagesRead();
		}

		public async Task<bool> RequestMessagesRead()
		{
			return await Profile.RequestAllMessagesRead();
		}

		public async Task<bool> SyncUserFavourites()
		{
			return await Profile.GetFavourites();
		}

		public async Task AddRemoveFavourite(string sku)
		{
			await Profile.AddRemoveFavourite(sku);
		}

		public async Task<CALMENO.ClassLibrary.OrderDetails> GetOrderDetails(int oid)
		{
			return await Profile.GetOrderDetails(oid);
		}

		public async Task<bool> CancelOrder(int oid)
		{
			return await Profile.CancelOrder(oid);
		}

		public async Task<ErrorMessageAction> GetErrorMessage(EventType eventType, EntityType entityType)
		{
			// Looks up the message for the chosen delivery or zone; other entity types give null.
			switch (entityType) 
			{ 
				case EntityType.Delivery: 
					return await Delivery.GetErrorMessageById(eventType, entityType, _selecteddelivery.Id);
				case EntityType.DelivertyZone: 
					return await Delivery.GetErrorMessageById(eventType, entityType, _selecteddeliveryZone.Id);
				default: return null;
			}
		}

		DateTime _deliveryAvailabilityCheckTime;
		DeliveryAvailability _deliveryAvailabilityServerResponse;

		public async Task<DeliveryAvailability> CheckDeliveryAvailability()
		{
			// An OK answer is reused for 15 minutes; a non-OK one is asked again on every call. An
			// OK at 10:00 serves calls until 10:15, and a call at 10:16 asks again.
			if ((DateTime.Now - _deliveryAvailabilityCheckTime).TotalMinutes > 15 || _deliveryAvailabilityServerResponse != DeliveryAvailability.OK)
			{
				_deliveryAvailabilityServerResponse = await Delivery.CheckDeliveryAvailability(CreateDeliveryRequest());
				if (_deliveryAvailabilityServerResponse == DeliveryAvailability.OK)
					_deliveryAvailabilityCheckTime = DateTime.Now;
			}
			return _deliveryAvailabilityServerResponse;
		}

		public string MessageByDeliveryAvailability
		{
			get
			{
				// Maps the last check to a user message. OK and unknown values share the fallback
				// text.
				switch (_deliveryAvailabilityServerResponse)
				{
					case DeliveryAvailability.DateNotAvailable:
						return "дата доставки не доступна";
					case DeliveryAvailability.ZoneNotAvailable:
						return "зона доставки не доступна";
					case DeliveryAvailability.IntervalNotAvailable:
						return "интервал доставки не доступен";
					case DeliveryAvailability.DeliveryNotAvailable:
						return "тип доставки не доступен";
					default:
						return "что-то пошло не так";
				}
			}
		}

		public string MessageByOrderCreation
		{
			get
			{
				if (_createOrderResponse == null)
					return "что-то пошло не так";
				switch (_createOrderResponse.Availability)
				{
					case DeliveryAvailability.DateNotAvailable:
						return "дата доставки не доступна";
					case DeliveryAvailability.ZoneNotAvailable:
						return "зона доставки не доступна";
					case DeliveryAvailability.IntervalNotAvailable:
						return "интервал доставки не доступен";
					case DeliveryAvailability.DeliveryNotAvailable:
						return "тип доставки не доступен";
					default:
						return "что-то пошло не так";
				}
			}
		}

		/// <summary>
		/// Read by CreatedOrder as smsneed and as part of operatorcallneed.
		/// </summary>
		public void SetFeedBacks(bool sms, bool call)
		{
			Profile._smsneed = sms;
			Profile._callneed = call;
		}

		public async Task MakeOrder()
		{
			// Certificate-only carts leave the previous response in place.
			if (!Cart.CartHasCertificates)
				_createOrderResponse = await Delivery.MakeRegularOrder( OrderRequest);
		}

		public async Task<bool> SendFeedBack(Feedback feedback)
		{
			return await Profile.SendFeedBack(feedback);
		}

		public async Task<int> MakeOldFormatOrder()
		{
			// The same order object is used after the call. Its bonus_debit already includes the
			// points gift's price added by CreatedOrder.
			var order = CreatedOrder;
			_createOrderResponse = await Delivery.MakeOldFormatOrder(order);
			// Bonus points are subtracted locally only after the server returns an order id, and
			// only when points were actually debited. ForcePayment is set for every order the
			// server accepted.
			if (_createOrderResponse.Id > 0)
			{
				if (order.bonus_debit > 0)
					Profile.UserBonus -= order.bonus_debit;
				_createOrderResponse.ForcePayment = CartDigitalOnly || !SelectedPayment.CashPayment;
			}
			return _createOrderResponse.Id;
		}

		public async Task<bool> ResetPasswordRequest(string email)
		{
			return await Profile.RequestPassword( email);
		}

		public async Task<RESTResponse>RegisterUser(string newUserLogin, string newUserpassword, string name, long phone, string email)
		{
			return await Profile.RegisterUser(newUserLogin, newUserpassword, name, phone, email);
		}

		/// <summary>
		/// Builds the order the server expects, in one of two shapes. A physical order is built
		/// from the selected delivery, zone or pickup point, date, interval and payment, plus item,
		/// gift and fee lines. A certificate-only order is sent to the user's email with online
		/// payment.
		/// </summary>
		internal Order CreatedOrder
		{
			get
			{
				var order = new Order()
				{
					statuschanged = DateTime.Now,
					cityId = CityId,
					city = Delivery.City.Name,
				};
				// Birthdays earlier than 100 years ago are clamped to exactly 100 years ago.
				order.clientBirthday = Profile.User.BirthDay < DateTime.Now.AddYears(-100) ? DateTime.Now.AddYears(-100) : Profile.User.BirthDay;
				order.allPromodiscount = Cart.AllDiscountPromoOnly(Profile.UserDiscount) + Cart.AllDiscountPersonalOnly(Profile.UserDiscount);
				order.clientEmail = Profile.User.Email;
				order.clientPhone = Profile.User.Phone;
				order.clientIP = ClientString;
				order.clientName = Profile.User.Name;
				// The link is two new GUIDs joined by a dash.
				order.orderFastLink = Guid.NewGuid().ToString() + "-" + Guid.NewGuid().ToString();
				order.clientsex = 'U';
				order.comment = UserComment;
				order.orderstatus = "sended";
				order.orderdate = DateTime.Now;
				order.smsneed = Profile._smsneed;
				order.orderItems = new List<OrderItemLine>();
				order.bonus_credit = BonusCredit;
				order.bonus_debit = BonusDebit;
				if (!Cart.CartHasCertificates)
				{
					// Delivery kind code: 1 for pickup, 3 for express, 2 for anything else.
					int deliveryId;
					if (SelectedDelivery.SelfDelivery)
						deliveryId = 1;
					else if (SelectedDelivery.ExpressDelivery)
						deliveryId = 3;
					else
						deliveryId = 2;
					// The parent interval is the TZ of the group interval whose internal intervals
					// contain the selected one; otherwise it is the selected interval's own TZ.
					var intervalid = SelectedInterval.TZ;
					var intervals = SelectedDelivery.GetDeliveryRule(SelectedDate, SelectedDelivery.SelfDelivery ? SelectedSelfAddressId : SelectedDeliveryZone.Id).IntervalGroup.Intervals.OrderBy(i => i.TZ).ToList();
					if (intervals.Any(ai => ai.InternalIntervals.Where(aii => aii.Id == SelectedInterval.Id).Count() > 0))
						intervalid = intervals.FirstOrDefault(ai => ai.InternalIntervals.Where(aii => aii.Id == SelectedInterval.Id).Count() > 0).TZ;
					// Here a pickup is priced with no zone and other deliveries with the selected
					// zone. The result supplies the fee line's text and SKU.
					DeliveryCost deliverycost = null;
					if (SelectedDelivery.SelfDelivery)
						deliverycost = SelectedDelivery.SelectedCostByPromo(Cart.AllResultSum(Profile.UserDiscount), null, Cart.Promocode);
					else
						deliverycost = SelectedDelivery.SelectedCostByPromo(Cart.AllResultSum(Profile.UserDiscount), SelectedDeliveryZone.Id, Cart.Promocode);
					order.prefix = SelectedDelivery.OrderPrefix;
					order.PrefixAsSuffix = SelectedDelivery.PrefixAsSuffix;
					order.PrefixInfoOnly = SelectedDelivery.PrefixInfoOnly;
					order.subsum = CartResultSubSumwDelivery;
					order.allsum = CartResultPaySumwDelivery;
					order.alldiscount = ResultDiscount;
					order.DeliveryId = deliveryId;
					order.ZoneId = SelectedDelivery.SelfDelivery ? SelectedSelfAddressId : SelectedDeliveryZone.Id;
					order.zoneundefined = ZoneSetToDefault;
					// An operator call is requested when the user asked for one or when the zone
					// was only a default guess.
					order.operatorcallneed = Profile._callneed || ZoneSetToDefault;
					order.express = SelectedDelivery.ExpressDelivery;
					order.intervalId = SelectedInterval.TZ;
					order.parentintervalId = intervalid;
					order.oddneed = null;
					order.interval = SelectedInterval.Name;
					order.dateselected = SelectedDate;
					order.transprotfee = DeliveryCost;
					order.paymentid = SelectedPayment.Id;
					order.paymenttype = SelectedPayment.Name;
					if (SelectedDelivery.SelfDelivery)
					{
						order.address = SelectedSelfAddress.Address;
						order.Coordinate = SelectedSelfAddress.Coordinate;
					}
					else
					{
						// The address suggestion is preferred; otherwise "city, street", or just
						// the street when the city is empty.
						var currentaddress = SelectedAddress;
						if (!string.IsNullOrEmpty(currentaddress.suggestion))
							order.address = currentaddress.suggestion;
						else
							order.address = string.IsNullOrEmpty(currentaddress.cityaddress) ? currentaddress.streetaddress : currentaddress.cityaddress + ", " + currentaddress.streetaddress;
						order.flatoroffice = string.IsNullOrEmpty(currentaddress.flatoroffice) ? string.Empty : currentaddress.flatoroffice;
						order.Coordinate = currentaddress.coordinate;
					}

					foreach (var row in Cart.Rows)
					{
						var prfull = row.GetRowFullSum(CityId, PriceIncrement);
						var prres = row.GetRowResultSum(CityId, Cart.Promocode, Profile.UserDiscount, PriceIncrement, Cart.Rows);
						var prrespromo = row.GetRowResultSumPromoOnly(CityId, Cart.Promocode, Profile.UserDiscount, PriceIncrement, Cart.Rows);
						// Truncated percent: full 1000 with result 850 gives 15.
						int discountpercent = (int)((prfull - prres) * 100d / prfull);
						order.orderItems.Add(new OrderItemLine()
						{
							Name = row.Product.Name,
							SKU = row.Product.SKU,
							Price = row.Product.GetMainPriceForCityID(CityId, PriceIncrement),
							Product_Id = row.Product.Id,
							PromoDiscount = prfull - prrespromo,
							Quantity = row.Quantity,
							LineDiscount = prfull - prres,
							LineSum = prfull,
							LineSumwDiscount = prres,
							DiscountPercent = discountpercent,
							DiscountPrice = row.GetResultProductPrice(CityId, Cart.Promocode, Profile.UserDiscount, PriceIncrement, Cart.Rows)
						});
					}
					if (Cart.Promocode?.Promo != null)
						order.promoCode = Cart.Promocode.Promo;
					// The promo gift is added as a fully discounted line, and its price is added
					// to subsum so the order's discount covers it.
					if (Cart.Gift != null && SelectedGiftProduct != null)
					{
						var gp = SelectedGiftProduct;
						var gppr = gp.GetResultPriceForCityID(CityId, PriceIncrement);
						order.orderItems.Add(new OrderItemLine()
						{
							Name = gp.Name,
							SKU = gp.SKU,
							Price = gppr,
							LineSum = gppr,
							DiscountPercent = 100,
							Quantity = 1,
							LineDiscount = gppr,
							PromoDiscount = gppr,
							DiscountPrice = 0, 
							LineSumwDiscount = 0,
							Gift = true
						});
						order.subsum += gppr;
					}
					// The points gift is also free in money. Its points price is shown as a
					// negative promo discount and added to bonus_debit.
					if (Cart.GiftForPointsId > 0 && Cart.GiftForPointsProduct != null)
					{
						var gp = SelectedGiftforPoinstProduct;
						var gppr = gp.GetResultPriceForCityID(CityId, PriceIncrement);
						order.orderItems.Add(new OrderItemLine()
						{
							Name = gp.Name,
							SKU = gp.SKU,
							Price = gppr,
							LineSum = gppr,
							DiscountPercent = 100,
							Quantity = 1,
							LineDiscount = gppr,
							PromoDiscount = -gp.PointsPrice,
							DiscountPrice = 0,
							LineSumwDiscount = 0,
							Gift = true
						});
						order.subsum += gppr;
						order.bonus_debit += gp.PointsPrice;
					}
					// A fee line is added only when delivery costs money. It is named after the
					// interval when the whole fee equals the interval surcharge, i.e. the base
					// cost is 0. A free delivery only records the cost text.
					if (order.transprotfee > 0)
					{
						order.orderItems.Add(new OrderItemLine()
						{
							Name = order.transprotfee == SelectedInterval.IntervalCost ? "Доставка в выбранный интервал" : deliverycost.Text,
							SKU = deliverycost.SKU,
							Price = order.transprotfee,
							LineSum = order.transprotfee,
							Quantity = 1,
							LineDiscount = 0,
							DiscountPrice = order.transprotfee,
							LineSumwDiscount = order.transprotfee,
							PromoDiscount = 0,
							Product_Id = 9999,
							Gift = false,
						});
					}
					else
						order.Delivery = deliverycost.Text;
					if (Cart.Certificate != null)
					{
						order.paycoupon = Cart.Certificate.UId;
						order.paycouponsum = Cart.Certificate.Value;
					}
					// Subsum 5000 with allsum 4500 gives 10.
					order.discountsPercent = (int)Math.Round((order.subsum - order.allsum) / (double)order.subsum * 100);
				}
				else
				{
					// Digital orders carry the full price with no discount. Delivery goes to the
					// client email, payment is online, and only certificate rows are listed, at
					// main price.
					order.subsum = order.allsum = Cart.AllFullSum();
					order.alldiscount = 0; 
					order.DeliveryId = 9999;
					order.Delivery = "Доставка на электронную почту";
					order.address = order.clientEmail;
					order.dateselected = DateTime.Today;
					order.paymentid = (int)PaymentType.Online;
					order.paymenttype = "Оплата онлайн";
					foreach (var row in Cart.Rows.Where(r => r.Product.IsCertificate))
					{
						var prfull = row.Product.MainPrice;
						order.orderItems.Add(new OrderItemLine()
						{
							Name = row.Product.Name,
							SKU = row.Product.SKU,
							Price = prfull,
							Product_Id = row.Product.Id,
							Quantity = row.Quantity,
							LineSum = prfull * row.Quantity,
							LineSumwDiscount = prfull * row.Quantity,
							DiscountPrice = prfull,
							IsBoughtCert = true
						});
					}
				}
				return order;
			}
		}

		[Obsolete]
		public async Task<BannersResponse> GetBanners()
		{
			return await Catalog.GetBanners();
		}

		List<Banner> _mainPageBanners;
		DateTime _mainPageBannersCheckTime;

		public List<Banner> Banners { get { return _mainPageBanners; } }

		/// <summary>
		/// Cached banners are reused for 60 minutes unless forcesync is set. A missing or empty
		/// list is always fetched again.
		/// </summary>
		public async Task<List<Banner>> GetBannersForCity(bool forcesync = false)
		{
			if (!forcesync && _mainPageBanners != null && _mainPageBanners.Any())
			{
				if ((DateTime.Now - _mainPageBannersCheckTime).TotalMinutes < 60)
				{
					return _mainPageBanners;
				}
			}
			await SyncBanners();
			return _mainPageBanners;
		}

		public async Task SyncBanners()
		{
			_mainPageBanners = await Catalog.GetMainPageBanners();
			_mainPageBannersCheckTime = DateTime.Now;
		}

		#region CompanyInfo

		CompanyInfo _companyInfo;
		DateTime _companyInfoSyncTime;

		/// <summary>
		/// The sync time is stored only when the server returned data.
		/// </summary>
		public async Task SyncCompanyInfo()
		{
			_companyInfo = await Catalog.GetCompanyInfo();
			if (CompanyInfo != null)
				_companyInfoSyncTime = DateTime.Now;
		}

		#endregion

		/// <summary>
		/// Reads the whole file into one buffer sized to the stream length. Errors are logged and
		/// give null.
		/// </summary>
		internal async Task<byte[]> ReadFileAsync(string filename)
		{
			try
			{
				byte[] bytes;
				using(FileStream stream = File.Open(filename, FileMode.Open))
				{
					bytes = new byte[stream.Length];
					await stream.ReadAsync(bytes, 0, (int)stream.Length);
				}
				return bytes;
			}
			catch (Exception ex)
			{
				Logger.LogError(string.Format("Cant async read file {0} {1} {2}",filename, ex.Message, ex.StackTrace));
			}
			return null;
		}

		/// <summary>
		/// FileMode.Create replaces an existing file; the write uses a 16 KB buffer and async I/O.
		/// Errors are logged and give false.
		/// </summary>
		internal async Task<bool> SaveFileAsync(string filename, byte[] bytes)
		{
			try
			{
				using (FileStream sourceStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize: 1024 * 16, useAsync: true))
				{
					await sourceStream.WriteAsync(bytes, 0, bytes.Length);
				}
				return true;
			}
			catch (Exception ex)
			{
				Logger.LogError(string.Format("Save file {0} error {1} {2}", filename, ex.Message, ex.StackTrace));
			}
			return false;
		}

		public string ProductThumbUrl(string productPage)
		{
			// Base URL, slash, page, dash, thumb size and ".jpg": page "rose" with size "200" ends
			// in "/rose-200.jpg".
			return new StringBuilder(Settings.ProductThumbUrl).Append('/').Append(productPage).Append("-").Append(Settings.ThumbSize).Append(".jpg").ToString();
		}

		public string ProductImageUrl(string image)
		{
			return new StringBuilder(Settings.ProductImageUrl).Append('/').Append(image).ToString();
		}

		public string CategoryIconUrl(string categoryIcon)
		{
			return new StringBuilder(Settings.CategoryBannerUrl).Append('/').Append(categoryIcon).ToString();
		}

		public string UserReviewImage(string image)
		{
			return new StringBuilder(Settings.UserReviewImageUrl).Append('/').Append(image).ToString();
		}
	}
}
