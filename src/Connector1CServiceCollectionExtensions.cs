using Microsoft.Extensions.DependencyInjection;
using System;

namespace Solo.Connector1C.Client
{
    public static class Connector1CServiceCollectionExtensions
    {
        /// <summary>
        /// Registers IConnector1C as Connector1C and the named client "Connector1CHttpClient" that it
        /// calls through; the returned builder takes the caller's handlers.
        /// </summary>
        public static IHttpClientBuilder AddConnector1C(this IServiceCollection services, Uri baseAddress)
        {
            services.AddTransient<IConnector1C, Connector1C>();
            return services.AddHttpClient("Connector1CHttpClient", client => client.BaseAddress = baseAddress);
        }
    }
}
