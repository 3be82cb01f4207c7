using SelreRa.Params;

namespace SelreRa.CryptoApiProvider
{
    /// <summary>
    /// Single place that maps the cloud-sign setting to a provider, so callers depend only on
    /// ICryptoApiProvider.
    /// </summary>
    public static class CryptoApiProviderFactory
    {
        public static ICryptoApiProvider GetCryptoApiProvider(CryptoApiParams parameters)
        {
            // Если предпочитаем облачное подписание, то возвращаем облачную реализацию CryptoApi
            if (parameters.UseCloudSign)
            {
                // A new provider is created on every call; nothing is cached.
                return new CloudCryptoApiProvider(parameters);
            }
            // иначе возвращаем локальный провайдер
            else
            {
                return new LocalCryptoApiProvider(parameters);
            }
        }
    }
}
