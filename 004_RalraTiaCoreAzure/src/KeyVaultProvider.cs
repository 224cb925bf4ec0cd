using Azure;
using Azure.Security.KeyVault.Secrets;
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace RalraTia.Core.Azure
{
	public class KeyVaultProvider
	{
		/// <summary>
		/// Gets KeyVaultProvider.VaultSecret property.
		/// </summary>
		public VaultSecret Secret { get; private set; }

		/// <summary>
		/// This class provides methods for interacting with Key Vault service.
		/// Present class authenticates with the TokenCredential
		/// from the configuration.
		/// For authentification also necessary enter - HTTPS-Endpoint of Key Vault.
		/// <see style="cref"/> https://docs.microsoft.com/ru-ru/azure/key-vault/general/overview
		/// </summary>
		public KeyVaultProvider(IConfig Config)
		{
			secretClient = CreateSecretClient(Config.KeyVaultUri, Config.TokenCredential as global::Azure.Core.TokenCredential);
			Secret = new VaultSecret(this);
		}

		private SecretClient secretClient { get; set; }

		private SecretClient CreateSecretClient(string keyVaultUri, global::Azure.Core.TokenCredential tokenCredential)
		{
			return new SecretClient(
				new Uri(keyVaultUri),
				tokenCredential);
		}

		public string GenerateSecret(int secretLength)
		{
			RandomNumberGenerator provider = new RNGCryptoServiceProvider();
			byte[] secretBytes = new byte[secretLength];
			provider.GetBytes(secretBytes);
			return Convert.ToBase64String(secretBytes);
		}

		/// <summary>
		/// This class stores methods for working with secrets.
		/// </summary>
		public class VaultSecret
		{
			private readonly KeyVaultProvider provider;
			private SecretClient secretClient => provider.secretClient;

			internal VaultSecret(KeyVaultProvider provider)
			{
				this.provider = provider;
			}

			public async Task<KeyVaultSecret> Create(string secretName, string secret)
			{
				return await secretClient.SetSecretAsync(secretName, secret);
			}

			/// <summary>
			/// Delete Key Secret
			/// </summary>
			/// <param name="name">Name of Secret key</param>
			/// <returns>async</returns>
			public async Task Delete(string name, bool purge = false)
			{
				await secretClient.StartDeleteSecretAsync(name);
				if (purge)
				{
					Thread.Sleep(10000);
					await Purge(name);
				}
			}


			/// <summary>
			/// purge Key Secret
			/// </summary>
			/// <param name="name">Name of Secret key</param>
			/// <returns>async</returns>
			public async Task Purge(string name)
			{
				await secretClient.PurgeDeletedSecretAsync(name);
			}
		}
	}
}
