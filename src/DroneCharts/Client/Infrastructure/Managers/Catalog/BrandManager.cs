/*
 * A brand manager with no members, registered so pages can inject it.
 */
namespace DroneCharts.Client.Infrastructure.Managers.Catalog.Brand
{
    public interface IBrandManager
    {
    }

    public class BrandManager : IBrandManager
    {
    }
}
