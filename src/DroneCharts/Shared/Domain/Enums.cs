using System.ComponentModel.DataAnnotations;

namespace DroneCharts.Domain.Enums
{
    public enum AltitudeMode
    {
        Agl,
        Amsl,
        Ellipsoid
    }

    /// <summary>Airspace types of the OpenAir format, as stored in a zone's "typ" property.</summary>
    public enum OAAirspaceType
    {
        [Display(Name = "Prohibited")] Prohibited = 1,
        [Display(Name = "Restricted")] Restricted = 2,
        [Display(Name = "Danger")] Danger = 3,
        [Display(Name = "CTR")] Ctr = 4,
        [Display(Name = "TMZ")] Tmz = 5,
        [Display(Name = "FTZ")] Ftz = 6,
        [Display(Name = "MATZ")] Matz = 7
    }
}
