/*
 * Holds the catalog in memory while the server runs. The seed file is read once in the
 * constructor, and lookups and saves then work on its three lists, so changes are not written back
 * to the file. Lookups and saves run inside one shared lock, so concurrent requests each see a
 * change completely.
 */
using DroneCharts.Application.Features.Products.Commands.AddEdit;
using DroneCharts.Application.Requests.Catalog;
using DroneCharts.Domain.Entities.Catalog;
using System.Text.Json;

namespace DroneCharts.Server.Catalog
{
    /// <summary>Brands, drones and products from the seed file (Data/catalog.json), kept while the server runs.</summary>
    public class CatalogStore
    {
        private readonly object _lock = new();

        public CatalogStore(string seedFile)
        {
            // Web defaults match property names case-insensitively, so camelCase keys in the file
            // fill the PascalCase properties.
            var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedFile), new JsonSerializerOptions(JsonSerializerDefaults.Web));
            (Brands, Drones, Products) = (seed.Brands, seed.Drones, seed.Products);
        }

        public List<AddEditBrandRequest> Brands { get; }

        public List<DroneItemDto> Drones { get; }

        public List<ProductItemDto> Products { get; }

        private record Seed(List<AddEditBrandRequest> Brands, List<DroneItemDto> Drones, List<ProductItemDto> Products);

        public ProductItemDto GetProduct(int id)
        {
            lock (_lock)
            {
                return Products.FirstOrDefault(i => i.Id == id);
            }
        }

        public DroneItemDto GetDrone(string cMac)
        {
            lock (_lock)
            {
                // The key compares case-insensitively: "AA:BB" finds a drone stored as "aa:bb".
                return Drones.FirstOrDefault(i => string.Equals(i.cMac, cMac, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>Adds the product (id 0) or changes the name and description of the one with its id; its id, or null when there is none.</summary>
        public int? SaveProduct(AddEditProductItemCommand command)
        {
            lock (_lock)
            {
                if (command.Id == 0)
                {
                    // The new id is one above the highest: ids 1, 2 and 5 give 6, and an empty
                    // list gives DefaultIfEmpty's 0, so 1.
                    var product = new ProductItemDto { Id = Products.Select(i => i.Id).DefaultIfEmpty().Max() + 1, Name = command.Name, Description = command.Description, cMac = command.cMac };
                    Products.Add(product);
                    return product.Id;
                }
                var existing = Products.FirstOrDefault(i => i.Id == command.Id);
                if (existing == null)
                {
                    return null;
                }
                // An edit changes only the name and description; cMac and Image keep their stored
                // values.
                existing.Name = command.Name;
                existing.Description = command.Description;
                return existing.Id;
            }
        }

        public bool ChangeImage(int id, string image)
        {
            lock (_lock)
            {
                var product = Products.FirstOrDefault(i => i.Id == id);
                if (product != null)
                {
                    product.Image = image;
                }
                return product != null;
            }
        }

        /// <summary>Adds the brand (id 0) or replaces the one with its id; its id, or null when there is none.</summary>
        public int? SaveBrand(AddEditBrandRequest request)
        {
            lock (_lock)
            {
                if (request.Id == 0)
                {
                    // Uses the same id rule as products, but the incoming request object itself is
                    // stored, so the caller's instance becomes the catalog entry.
                    request.Id = Brands.Select(i => i.Id).DefaultIfEmpty().Max() + 1;
                    Brands.Add(request);
                    return request.Id;
                }
                var index = Brands.FindIndex(i => i.Id == request.Id);
                if (index < 0)
                {
                    return null;
                }
                // An edit replaces the whole entry, unlike a product edit, so every field comes
                // from the request.
                Brands[index] = request;
                return request.Id;
            }
        }
    }
}
