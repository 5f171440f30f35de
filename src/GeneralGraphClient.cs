/*
 * Concrete Graph client that signs in with encrypted user credentials and reads one user's
 * profile; the two plain classes carry the app registration ids and the encrypted sign-in values.
 */
using System.Threading.Tasks;
using Microsoft.Graph;

namespace valmetra.Standard.MsGraph
{
    public class GeneralGraphClient : BaseClient
    {
        public GeneralGraphClient(GraphClientConfig config, GraphClientCredentials clientCredentials,
            int benutzerCode) : base(config, clientCredentials, benutzerCode)
        {
        }

        /// <summary>
        /// Goes through _graphClient, so the result follows any earlier ImpersonateUser call.
        /// </summary>
        public async Task<User> GetUserProfile()
        {
            return await _graphClient.Request().GetAsync();
        }
    }

    public class GraphClientConfig
    {
        public string ClientId { get; set; }
        public string TenantId { get; set; }
    }

    public class GraphClientCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
