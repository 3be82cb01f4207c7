using System;
using System.Collections.Generic;
using System.Linq;
using SelreRa.Securty;
using log4net;

namespace SelreRa
{
	internal static class CspValidator
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));
		/// <summary>
		/// For each required type: no installed provider gives false. An installed provider of that
		/// type missing from both vendors' lists throws. None of this vendor's own names gives
		/// false. The first false stops the loop, so later types are not screened.
		/// </summary>
		private static bool CheckExistCsp(List<CryptoServiceProvider> existProvList, ICspVendor checkedCspVendor, List<CryptoServiceProvider> allowedProviders)
		{
			foreach (var providerType in checkedCspVendor.RequiredProviderTypes)
			{
				var providers = existProvList.Where(p => p.Type == providerType).ToList();
				if (providers.Count == 0)
				{
					Log.InfoFormat("Не найдены провайдеры типа {0}", providerType);
					return false;
				}
				var restricted = providers.FirstOrDefault(provider => !IsProviderExistInList(provider, allowedProviders));
				if (restricted != null)
				{
					throw new Exception($"В системе установлен провайдер({restricted.Type}) '{restricted.Name}', отличный от необходимого");
				}
				if (!providers.Any(provider => IsProviderExistInList(provider, checkedCspVendor.ProviderList)))
				{
					Log.InfoFormat("Не найден провайдер типа {0}, поддерживаемый {1}", providerType, checkedCspVendor.GetType().Name);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Types must match exactly; names match ignoring case.
		/// </summary>
		private static bool IsProviderExistInList(CryptoServiceProvider checkedProvider, List<CryptoServiceProvider> providerList)
		{
			return providerList.Any(provider =>
												provider.Type == checkedProvider.Type &&
												provider.Name.Equals(checkedProvider.Name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Exactly one vendor must be complete. None or both throws, so the method never returns
		/// false. Both checks run first, so a foreign provider throws even when the other vendor is
		/// valid.
		/// </summary>
		public static bool ValidateCsp()
		{
			var existingProviders = ScrtUtils.ReadAllProviders();
			ICspVendor vipnetCsp = new VipnetCsp();
			ICspVendor crypt0ProCsp = new CryptoProCsp();
			var allowedProviders = new List<CryptoServiceProvider>();
			// Types 75, 80 and 81 occur in both lists. A provider of those types from either list
			// passes the allow check, but each vendor still needs one of its own names.
			allowedProviders.AddRange(vipnetCsp.ProviderList);
			allowedProviders.AddRange(crypt0ProCsp.ProviderList);
			var isValidVipnet = CheckExistCsp(existingProviders, vipnetCsp, allowedProviders);
			var isValidCryptoPro = CheckExistCsp(existingProviders, crypt0ProCsp, allowedProviders);
			if (!(isValidVipnet || isValidCryptoPro))
			{
				throw new Exception("Не найден поддерживаемый криптопровайдер.");
			}

			if (isValidVipnet && isValidCryptoPro)
			{
				throw new Exception("Работа с несколькими криптопровайдерами одновременно не поддерживается.");
			}
			return true;
		}

		private interface ICspVendor
		{
			List<CryptoServiceProvider> ProviderList { get; }
			int[] RequiredProviderTypes { get; }
		}

		private class CryptoProCsp : ICspVendor
		{
			public CryptoProCsp()
			{
				ProviderList = new List<CryptoServiceProvider>
				{
					new CryptoServiceProvider(75, "Crypto-Pro GOST R 34.10-2001 KC1 CSP"),
					new CryptoServiceProvider(80, "Crypto-Pro GOST R 34.10-2012 KC1 CSP"),
					new CryptoServiceProvider(81, "Crypto-Pro GOST R 34.10-2012 KC1 Strong CSP"),
					new CryptoServiceProvider(75, "Crypto-Pro GOST R 34.10-2001 KC2 CSP"),
					new CryptoServiceProvider(80, "Crypto-Pro GOST R 34.10-2012 KC2 CSP"),
					new CryptoServiceProvider(81, "Crypto-Pro GOST R 34.10-2012 KC2 Strong CSP"),
					new CryptoServiceProvider(75, "Crypto-Pro GOST R 34.10-2001 Cryptographic Service Provider"),
					new CryptoServiceProvider(80, "Crypto-Pro GOST R 34.10-2012 Cryptographic Service Provider"),
					new CryptoServiceProvider(81, "Crypto-Pro GOST R 34.10-2012 Strong Cryptographic Service Provider"),
				};

				RequiredProviderTypes = new[] { 75, 80, 81 };
			}

			public List<CryptoServiceProvider> ProviderList { get; }
			public int[] RequiredProviderTypes { get; }
		}

		private class VipnetCsp : ICspVendor
		{
			public VipnetCsp()
			{
				ProviderList = new List<CryptoServiceProvider>
				{
					new CryptoServiceProvider(2, "Infotecs Cryptographic Service Provider"),
					new CryptoServiceProvider(77, "Infotecs GOST 2012/512 Cryptographic Service Provider"),
					new CryptoServiceProvider(78, "Infotecs GOST 2012/1024 Cryptographic Service Provider"),
					new CryptoServiceProvider(75, "FCP Cryptographic Service Provider"),
					new CryptoServiceProvider(80, "FCP GOST 2012/512 Cryptographic Service Provider"),
					new CryptoServiceProvider(81, "FCP GOST 2012/1024 Cryptographic Service Provider")
				};

				RequiredProviderTypes = new[] { 2, 77, 78 };
			}

			public List<CryptoServiceProvider> ProviderList { get; }
			public int[] RequiredProviderTypes { get; }
		}
	}
}
