using CALMENO.Logging;
using CALMENO.RestLibrary;
using CALMENO.ClassLibrary;
using System.Collections.Generic;
using System.Linq;

namespace CALMENO.StoreRepository
{
    /// <summary>
    /// Keeps the results of recent searches in memory, at most five queries, and the text of the
    /// last query.
    /// </summary>
    public class Search
    {
        // Ключ - строка поиска, значение - выдача поиска
        Dictionary<string, List<Product>> Searches { get; set; }

        string _lastSearch { get; set; }

        public Search()
        {
            Searches = new Dictionary<string, List<Product>>();
        }

        /// <summary>
        /// Возвращает последний поиск в формате KeyValuePair, где Key - текст запроса, Value - результат выборки продуктов
        /// </summary>
        public KeyValuePair<string, List<Product>> LastSearch
        {
            get
            {
                if (string.IsNullOrEmpty(_lastSearch))
                {
                    // Both key and value are null when no search has run yet.
                    return new KeyValuePair<string, List<Product>>(null, null);
                }
                else
                {
                    if (Searches.ContainsKey(_lastSearch))
                        return new KeyValuePair<string, List<Product>>(_lastSearch, Searches[_lastSearch]);
                    else
                        return new KeyValuePair<string, List<Product>>(_lastSearch, null);
                }
            }
        }

        /// <summary>
        /// находит в коллекции поисков выдачу товаров по запросу
        /// </summary>
        /// <param name="search">строка поиска</param>
        /// <returns>выдача поиска или null</returns>
        internal List<Product> GetSearchByString(string search)
        {
            // Null means not cached, which is different from a cached empty result.
            if (!Searches.ContainsKey(search))
                return null;

            return Searches[search];
        }

        /// <summary>
        /// устанавливает последний результат поиска
        /// </summary>
        internal void SetSearchResult(string search, List<Product> result)
        {
            this._lastSearch = search;

            if (this.Searches.ContainsKey(search))
            {
                // A repeat query replaces its results in place and keeps its eviction position.
                this.Searches[search] = result;
                return;
            }
            // Allows at most 5 entries: when a 6th query arrives, one is removed first. Dictionary
            // does not guarantee key order, so Keys.First() is only usually the oldest entry, and
            // only while no removals have taken place.
            if (this.Searches.Count > 4)
            {
                this.Searches.Remove(Searches.Keys.First());
            }
            this.Searches.Add(search, result);
        } 
    }
}
