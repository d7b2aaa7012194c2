namespace DroneCharts.Client.Infrastructure.Managers.Identity.Account
{
    /// <summary>The signed-in user's account; the pages inject it but call none of it yet.</summary>
    public interface IAccountManager
    {
    }

    public class AccountManager : IAccountManager
    {
    }
}

namespace DroneCharts.Client.Infrastructure.Managers.Identity.Users
{
    /// <summary>The users; the pages inject it but call none of it yet.</summary>
    public interface IUserManager
    {
    }

    public class UserManager : IUserManager
    {
    }
}

namespace DroneCharts.Client.Infrastructure.Managers.Interceptors
{
    /// <summary>Hooks around HTTP calls; the pages inject it but call none of it yet.</summary>
    public interface IHttpInterceptorManager
    {
    }

    public class HttpInterceptorManager : IHttpInterceptorManager
    {
    }
}

namespace DroneCharts.Client.Infrastructure.Managers.Preferences
{
    /// <summary>The user's client preferences; the pages inject it but call none of it yet.</summary>
    public class ClientPreferenceManager
    {
    }
}
