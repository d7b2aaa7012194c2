using DroneCharts.Application.Requests.Catalog;
using System.Net.Http.Json;

namespace DroneCharts.Client
{
    /// <summary>Calls the server, marking the application state as loading meanwhile.</summary>
    public class HttpConnector
    {
        private readonly HttpClient _httpClient;
        private readonly ApplicationState _state;
        private readonly NotifyService _notifyService;

        public HttpConnector(HttpClient httpClient, ApplicationState state, NotifyService notifyService)
        {
            _httpClient = httpClient;
            _state = state;
            _notifyService = notifyService;
        }

        /// <summary>The answer read as <typeparamref name="T"/>, or default when the server refuses (shown when <paramref name="notifyOnError"/>).</summary>
        public async Task<T> GetIfSuccess<T>(string url, bool notifyOnError = true)
        {
            var response = await SendAsync(() => _httpClient.GetAsync(url));
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<T>();
            }
            if (notifyOnError)
            {
                _notifyService.OnError(await response.ErrorMessageAsync());
            }
            return default;
        }

        /// <summary>As GetIfSuccess, quietly: an item that the server does not have is null.</summary>
        public Task<T> CastGetIfSuccess<T>(string url) => GetIfSuccess<T>(url, false);

        public Task<HttpResponseMessage> Post(string url, object body) => SendAsync(() => _httpClient.PostAsJsonAsync(url, body));

        public Task<HttpResponseMessage> PostFileAsync(UploadRequest request, string url) => Post(url, request);

        private async Task<HttpResponseMessage> SendAsync(Func<Task<HttpResponseMessage>> send)
        {
            _state.SetLoading(true);
            try
            {
                return await send();
            }
            finally
            {
                _state.SetLoading(false);
            }
        }
    }
}
