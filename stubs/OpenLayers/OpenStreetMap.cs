// Stand-in for the OpenLayers.Blazor package (not served here): the map with an OpenStreetMap base
// layer, which this stand-in does not draw.
namespace OpenLayers.Blazor
{
    public class OpenStreetMap : Map
    {
    }
}
