using DroneCharts.Application.Enums;
using FluentValidation;

namespace DroneCharts.Application.Features.FlightScenario.Queries.CaaRoutes.ParseCaaRoute
{
    /// <summary>
    /// A route typed as in CAA forms: an optional header line ("Polygon", "Kruh, poloměr: N m",
    /// "Linie, šířka pásma: N m") and one coordinate per line.
    /// </summary>
    public class ParseCaaRouteQuery
    {
        public string InputText { get; set; }

        public bool InputTextParsingFailed { get; set; }

        public bool InputTextHasWrongCoordinates { get; set; }

        public InputShapeType? InputShapeType { get; set; }

        /// <summary>Radius of a circle or width of a band, in metres.</summary>
        public int? Altitude { get; set; }
    }

    /// <summary>The checks that the import dialog's flags and fields imply; "Add" stays disabled until they hold.</summary>
    public class ParseCaaRouteQueryValidator : AbstractValidator<ParseCaaRouteQuery>
    {
        public ParseCaaRouteQueryValidator()
        {
            RuleFor(query => query.InputText).NotEmpty().WithMessage("Enter the route");
            RuleFor(query => query.InputTextHasWrongCoordinates).Equal(false).WithMessage("Some lines are not coordinates");
            When(query => query.InputTextParsingFailed, () =>
            {
                RuleFor(query => query.InputShapeType).NotNull().WithMessage("Select the shape type");
                RuleFor(query => query.Altitude).NotNull().GreaterThan(0)
                    .When(query => query.InputShapeType is Enums.InputShapeType.Circle or Enums.InputShapeType.Line)
                    .WithMessage("Enter the size in metres");
            });
        }
    }
}
