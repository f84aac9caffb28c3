/*
 * Builds URL query strings fluently: static factories wrap a collection parsed by HttpUtility, the
 * mutators change it and return the same instance for chaining, and the output methods render it
 * as a dictionary, as a controller route, or as the query of a Uri. All calls share and mutate one
 * collection, so a builder reused after output still carries its earlier pairs.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services
{
    public class QueryBuilder
    {
        private readonly NameValueCollection _collection;

        public static QueryBuilder Empty()
        {
            return new QueryBuilder(HttpUtility.ParseQueryString(string.Empty));
        }
        public static QueryBuilder FromString(string query)
        {
            return new QueryBuilder(HttpUtility.ParseQueryString(query));
        }

        private QueryBuilder(NameValueCollection collection)
        {
            _collection = collection;
        }

        public QueryBuilder Add(string name, string value)
        {
            _collection.Add(name, value);
            return this;
        }

        /// <summary>
        /// Unlike Add, this replaces every existing value under the name, so Add("a","1") followed
        /// by Set("a","2") leaves only a=2.
        /// </summary>
        public QueryBuilder Set(string name, string value)
        {
            _collection.Set(name, value);
            return this;
        }
        
        public QueryBuilder AddIfHasValue(string name, string value)
        {
            if (!value.IsNullOrEmpty())
            {
                _collection.Add(name, value);
            }
            return this;
        }
        
        public ImmutableDictionary<string, string> ToImmutableDictionary()
        {
            // Null keys, which hold parsed segments without '=', are dropped. The indexer joins
            // repeated values with commas, so a=1&a=2 yields "1,2".
            return _collection.AllKeys.Where(x => x != null).ToImmutableDictionary(
                x => x,
                x => _collection[x]);
        }

        public string RouteWithApiController(string controller)
        {
            return $"{controller}?{ToStringWithUrlEncoding(_collection)}";
        }

        private string ToStringWithUrlEncoding(NameValueCollection collection)
        {
            return String.Join(
                "&",
                collection.AllKeys.SelectMany(x => (collection.GetValues(x) ?? new string[] { null })
                    .Select(v => x + "=" + HttpUtility.UrlEncode(v))));
        }

        public Uri BuildWithUri(Uri uri)
        {
            var builder = new UriBuilder(uri)
                          {
                              Query = _collection.ToString()
                          };
            return builder.Uri;
        }

        public Uri BuildWithUrl(string url)
        {
            var builder = new UriBuilder(url)
                          {
                              Query = _collection.ToString()
                          };
            return builder.Uri;
        }
    }
}
