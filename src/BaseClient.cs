/*
 * Wraps a Microsoft Graph client that signs in either with a username and password, which are
 * stored encrypted and decrypted first, or with an app client secret. Every constructor first runs
 * the config-only one, so _config and _cryptoHelper exist before a credential is made and the
 * GraphServiceClient is built from it. Derived classes reach one user through _graphClient, which
 * ImpersonateUser switches between the signed-in user and a given id. The user lookups here always
 * query the whole tenant.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Azure.Core;
using Azure.Identity;
using Microsoft.Graph;
using valmetra.Standard.Base;

namespace valmetra.Standard.MsGraph
{
    public abstract class BaseClient
    {
        protected CryptoHelper _cryptoHelper;
        protected GraphClientConfig _config;
        protected TokenCredential _credentials;
        protected string _userId;

        private GraphServiceClient _innerGraphClient;


        /// <summary>
        /// Evaluated on every access, so ImpersonateUser takes effect on the next call; a null or
        /// empty id targets the signed-in user through Me.
        /// </summary>
        protected IUserRequestBuilder _graphClient =>
            string.IsNullOrEmpty(_userId) ? _innerGraphClient.Me : _innerGraphClient.Users[_userId];

        protected BaseClient(GraphClientConfig config, GraphClientCredentials clientCredentials, int benutzerCode) :
            this(config)
        {
            // _config is already set here by the chained constructor.
            UseUserCredential(_config.TenantId, _config.ClientId, clientCredentials.Username, clientCredentials.Password,
                benutzerCode);
            _innerGraphClient = new GraphServiceClient(_credentials);
        }

        protected BaseClient(GraphClientConfig config, string clientSecret) : this(config)
        {
            UseOAuth(clientSecret);
            // Unlike the username/password path, this client targets the beta Graph endpoint.
            _innerGraphClient =
                new GraphServiceClient("https://graph.microsoft.com/beta", new TokenCredentialAuthProvider(_credentials));
        }

        protected BaseClient(GraphClientConfig config)
        {
            _config = config;
            _cryptoHelper = new CryptoHelper();
        }

        public void ImpersonateUser(string userId)
        {
            _userId = userId;
        }

        private void UseUserCredential(string tenantId, string clientId, string username, string password,
            int benutzerCode)
        {
            // The decimal text of benutzerCode is the key for both stored values, e.g. 42 becomes
            // "42".
            string passwordSchluessel = benutzerCode.ToString();

            var opts = new TokenCredentialOptions
            {
                AuthorityHost = AzureAuthorityHosts.AzurePublicCloud
            };

            username = _cryptoHelper.Decrypt(username, passwordSchluessel);
            password = _cryptoHelper.Decrypt(password, passwordSchluessel);

            _credentials = new UsernamePasswordCredential(username, password, tenantId, clientId, opts);
        }

        private void UseOAuth(string clientSecret)
        {
            _credentials = new ClientSecretCredential(_config.TenantId, _config.ClientId, clientSecret);
        }


        public async Task<IEnumerable<User>> GetUsers()
        {
            IGraphServiceUsersCollectionPage response = await _innerGraphClient.Users.Request().GetAsync();

            IEnumerable<User> result = response;

            // Follows NextPageRequest until the last page; Concat chains the pages lazily, so
            // result holds every page once enumerated.
            while (response.NextPageRequest != null)
            {
                response = await response.NextPageRequest.GetAsync();
                result = result.Concat(response);
            }

            return result;
        }

        public async Task<User> GetUserByEmail(string eMail)
        {
            // Doubling single quotes keeps the value inside the OData string literal, e.g. o'x
            // becomes o''x.
            string escapedMail = eMail?.Replace("'", "''");

            IGraphServiceUsersCollectionPage response = await _innerGraphClient.Users
                .Request()
                .Filter("startswith(mail, '" + escapedMail + "')")
                .GetAsync();

            // startswith is a prefix match, so several users may match; only the first is
            // returned, or null if none.
            return response.FirstOrDefault();
        }
    }
}
