// Stand-in for the OpenLayers.Blazor package (not served here): a layer keeps its settings and
// shapes and joins the map it is placed in. Nothing is drawn.
using Microsoft.AspNetCore.Components;

namespace OpenLayers.Blazor
{
    public class Layer : ComponentBase
    {
        [CascadingParameter] public Map ParentMap { get; set; }

        [Parameter] public string Id { get; set; }

        [Parameter] public string Title { get; set; }

        [Parameter] public LayerType LayerType { get; set; }

        [Parameter] public SourceType SourceType { get; set; }

        /// <summary>For XYZ layers a template with {x}, {y} and {z}.</summary>
        [Parameter] public string Url { get; set; }

        [Parameter] public string Layers { get; set; }

        [Parameter] public string Format { get; set; }

        [Parameter] public double Opacity { get; set; } = 1;

        [Parameter] public bool Visibility { get; set; } = true;

        [Parameter] public bool RaiseShapeEvents { get; set; }

        [Parameter] public bool SelectionEnabled { get; set; }

        [Parameter] public Func<Shape, StyleOptions> StyleCallback { get; set; }

        [Parameter] public EventCallback<Shape> OnShapeAdded { get; set; }

        [Parameter] public EventCallback<Shape> OnShapeChanged { get; set; }

        public List<Shape> ShapesList { get; } = new();

        protected override void OnInitialized()
        {
            ParentMap?.LayersList.Add(this);
        }
    }
}
