using System.Net.Http.Json;
using static DroneCharts.Shared.Constants.Application.Globals.ClientEndPoints;

namespace DroneCharts.Client
{
    public interface IProductItemService
    {
        /// <summary>Makes <paramref name="image"/> (an address on the server) the product's image.</summary>
        Task ChangeImageAsync(string id, string image);
    }

    public class ProductItemService : IProductItemService
    {
        private readonly HttpClient _httpClient;

        public ProductItemService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task ChangeImageAsync(string id, string image)
        {
            var response = await _httpClient.PostAsJsonAsync(Products.ChangeImage(id), image);
            response.EnsureSuccessStatusCode();
        }
    }

    /// <summary>The drones; the product dialog injects it but calls none of it yet.</summary>
    public interface IDroneItemService
    {
    }

    public class DroneItemService : IDroneItemService
    {
    }
}
