/*
 * Route strings, role names and a storage key, shared by client and server so that both build the
 * same paths. Routes carry no leading slash; Program.cs adds one where it maps the hub.
 */
namespace DroneCharts.Shared.Constants.Application
{
    /// <summary>The API paths, written once for the client and the server.</summary>
    public static class Globals
    {
        public static class ClientEndPoints
        {
            public static class Identity
            {
                /// <summary>
                /// A longer path than Register's, so the two routes stay distinct.
                /// </summary>
                public const string GetRegistrationSettings = "api/identity/register/settings";
                public const string Register = "api/identity/register";
                public const string Token = "api/identity/token";
                public const string ConfirmEmail = "api/identity/confirm-email";
            }

            /// <summary>Products: GET the list or one by id, POST to save one or to change its image.</summary>
            public static class Products
            {
                /// <summary>
                /// The helpers append to this route: GetById("7") gives "api/v1/products/7" and
                /// ChangeImage("7") gives "api/v1/products/7/image".
                /// </summary>
                public const string Route = "api/v1/products";

                public static string GetById(string id) => $"{Route}/{id}";

                public static string ChangeImage(string id) => $"{Route}/{id}/image";
            }

            /// <summary>Brands: GET the list, POST to save one.</summary>
            public static class Brands
            {
                public const string Route = "api/v1/brands";
            }

            public static class Drones
            {
                public const string Route = "api/v1/drones";

                /// <summary>
                /// The cMac is inserted as is, without URL escaping.
                /// </summary>
                public static string GetById(string cMac) => $"{Route}/{cMac}";
            }

            public static class Uploads
            {
                public const string Route = "api/v1/uploads";

                /// <summary>
                /// Returns the same path as Route.
                /// </summary>
                public static string Upload() => Route;
            }

            public static class Maps
            {
                /// <summary>Zone tiles; the client's layers fill in {name} and ask ?x=&amp;y=&amp;z=(&amp;param=lat;lon;alt).</summary>
                public const string Xyz = "api/v1/xyz/{name}/";
                public const string Elevation = "api/v1/elevation";
                /// <summary>
                /// There is a linear and an area path for dropzones and for collisions, one for
                /// each of the four flight query subclasses.
                /// </summary>
                public const string DropzoneLinear = "api/v1/flight/dropzone/linear";
                public const string DropzoneArea = "api/v1/flight/dropzone/area";
                public const string CollisionsLinear = "api/v1/flight/collisions/linear";
                public const string CollisionsArea = "api/v1/flight/collisions/area";
            }
        }
    }
}

namespace DroneCharts.Shared.Constants.Role
{
    public static class Roles
    {
        /// <summary>
        /// UserStore stores whatever role string a registration gives; these two are the named
        /// ones.
        /// </summary>
        public const string Admin = "Admin";
        public const string User = "User";
    }
}

namespace DroneCharts.Shared.Constants.Storage
{
    public static class StorageConstants
    {
        public static class Local
        {
            public const string AuthToken = "authToken";
        }
    }
}
