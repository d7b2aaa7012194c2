using DroneCharts.Shared.Wrapper;
using System.Net.Http.Json;

namespace DroneCharts.Client
{
    public static class HttpResponseExtensions
    {
        /// <summary>Calls <paramref name="onSuccess"/> with the answer read as <typeparamref name="T"/>, else <paramref name="onError"/> with the server's message.</summary>
        public static async Task TryOnSuccessAsync<T>(this HttpResponseMessage response, Func<T, Task> onSuccess, Action<string> onError)
        {
            if (response.IsSuccessStatusCode)
            {
                await onSuccess(await response.Content.ReadFromJsonAsync<T>());
            }
            else
            {
                onError(await response.ErrorMessageAsync());
            }
        }

        /// <summary>The first message of a failed Result, else the status.</summary>
        public static async Task<string> ErrorMessageAsync(this HttpResponseMessage response)
        {
            try
            {
                var result = await response.Content.ReadFromJsonAsync<Result<object>>();
                return result?.Messages?.FirstOrDefault() ?? response.ReasonPhrase;
            }
            catch (System.Text.Json.JsonException)
            {
                return response.ReasonPhrase;
            }
        }
    }
}
