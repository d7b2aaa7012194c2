using Microsoft.AspNetCore.WebUtilities;

namespace DroneCharts.Client.Infrastructure.Extensions
{
    public static class UriExtensions
    {
        /// <summary>The same address with the query parameter <paramref name="name"/> set to <paramref name="value"/>, the others kept.</summary>
        public static Uri SetQueryVal(this Uri uri, string name, string value)
        {
            var query = QueryHelpers.ParseQuery(uri.Query);
            query[name] = value;
            return new Uri(QueryHelpers.AddQueryString(uri.GetLeftPart(UriPartial.Path), query));
        }
    }
}
