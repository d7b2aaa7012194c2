/*
 * Reads a response body as JSON into T, using the System.Text.Json web defaults.
 */
using System.Net.Http.Json;

namespace DroneCharts.Shared.Extensions
{
    public static class HttpResponseExtensions
    {
        public static Task<T> ContentAs<T>(this HttpResponseMessage response) => response.Content.ReadFromJsonAsync<T>();
    }
}
