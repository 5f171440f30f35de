// Stand-in for the Graph SDK v4 and service: the request builders src/ calls, over an in-memory directory.
// Each request first signs in; a user's token is the user's principal name, an app's names no user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;

namespace Microsoft.Graph
{
    public static class GraphService
    {
        public static readonly List<User> Users = new List<User>();
    }

    public class TokenCredentialAuthProvider
    {
        public TokenCredentialAuthProvider(TokenCredential credential) => Credential = credential;

        public TokenCredential Credential { get; }
    }

    public class GraphServiceClient
    {
        private readonly TokenCredential _credential;

        public GraphServiceClient(TokenCredential credential) => _credential = credential;

        /// <summary>
        /// The base URL is ignored here, unlike the real client, which sends its requests there.
        /// </summary>
        public GraphServiceClient(string baseUrl, TokenCredentialAuthProvider authProvider) : this(authProvider.Credential)
        {
        }

        public IUserRequestBuilder Me => new UserRequestBuilder(this, (user, token) => user.UserPrincipalName == token);

        public UsersRequestBuilder Users => new UsersRequestBuilder(this);

        internal async Task<string> SignIn()
        {
            var context = new TokenRequestContext(new[] { "https://graph.microsoft.com/.default" });
            return (await _credential.GetTokenAsync(context, CancellationToken.None)).Token;
        }
    }

    public class UsersRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private string _mailPrefix;
        private int _skip;

        internal UsersRequestBuilder(GraphServiceClient client) => _client = client;

        public IUserRequestBuilder this[string id] => new UserRequestBuilder(_client, (user, token) => user.Id == id);

        public UsersRequestBuilder Request() => this;

        public UsersRequestBuilder Filter(string filter)
        {
            // Only a startswith(mail, '…') filter is read here; any other text leaves an empty
            // prefix that matches every user with a mail, while the real service applies or
            // rejects the filter.
            _mailPrefix = Regex.Match(filter, @"^startswith\(mail, '(.*)'\)$").Groups[1].Value.Replace("''", "'");
            return this;
        }

        public async Task<IGraphServiceUsersCollectionPage> GetAsync()
        {
            await _client.SignIn();
            List<User> found = GraphService.Users.Where(u =>
                _mailPrefix == null || u.Mail?.StartsWith(_mailPrefix, StringComparison.OrdinalIgnoreCase) == true).ToList();
            var page = new GraphServiceUsersCollectionPage(found.Skip(_skip).Take(100));
            if (_skip + 100 < found.Count)
            {
                page.NextPageRequest = (UsersRequestBuilder)MemberwiseClone();
                page.NextPageRequest._skip += 100;
            }

            return page;
        }
    }

    public interface IGraphServiceUsersCollectionPage : IList<User>
    {
        UsersRequestBuilder NextPageRequest { get; }
    }

    internal class GraphServiceUsersCollectionPage : List<User>, IGraphServiceUsersCollectionPage
    {
        public GraphServiceUsersCollectionPage(IEnumerable<User> users) : base(users)
        {
        }

        public UsersRequestBuilder NextPageRequest { get; set; }
    }

    public interface IUserRequestBuilder
    {
        IUserRequestBuilder Request();
        Task<User> GetAsync();
        OnlineMeetingsRequestBuilder OnlineMeetings { get; }
    }

    internal class UserRequestBuilder : IUserRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly Func<User, string, bool> _matches;

        public UserRequestBuilder(GraphServiceClient client, Func<User, string, bool> matches)
        {
            _client = client;
            _matches = matches;
        }

        public IUserRequestBuilder Request() => this;

        public async Task<User> GetAsync()
        {
            string token = await _client.SignIn();
            // A missing user throws KeyNotFoundException here, where the real SDK throws
            // ServiceException.
            return GraphService.Users.FirstOrDefault(u => _matches(u, token)) ?? throw new KeyNotFoundException("No user");
        }

        public OnlineMeetingsRequestBuilder OnlineMeetings => new OnlineMeetingsRequestBuilder(this, null);
    }

    public class OnlineMeetingsRequestBuilder
    {
        /// <summary>
        /// One static store serves all users here, so any existing user can read or delete any
        /// meeting id, unlike the real service, which keeps meetings per organizer.
        /// </summary>
        private static readonly Dictionary<string, OnlineMeeting> Meetings = new Dictionary<string, OnlineMeeting>();
        private readonly IUserRequestBuilder _user;
        private readonly string _id;

        internal OnlineMeetingsRequestBuilder(IUserRequestBuilder user, string id)
        {
            _user = user;
            _id = id;
        }

        public OnlineMeetingsRequestBuilder this[string id] => new OnlineMeetingsRequestBuilder(_user, id);

        public OnlineMeetingsRequestBuilder Request() => this;

        public async Task<OnlineMeeting> AddAsync(OnlineMeeting meeting)
        {
            await _user.GetAsync();
            meeting.Id = Guid.NewGuid().ToString();
            Meetings.Add(meeting.Id, meeting);
            return meeting;
        }

        public async Task<OnlineMeeting> GetAsync()
        {
            await _user.GetAsync();
            return Meetings.TryGetValue(_id, out OnlineMeeting meeting)
                ? meeting
                : throw new KeyNotFoundException("No meeting");
        }

        public async Task DeleteAsync()
        {
            await GetAsync();
            Meetings.Remove(_id);
        }
    }

    public class User
    {
        public string Id { get; set; }
        public string Mail { get; set; }
        public string UserPrincipalName { get; set; }
    }

    public class OnlineMeeting
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public DateTimeOffset? StartDateTime { get; set; }
        public DateTimeOffset? EndDateTime { get; set; }
        public MeetingParticipants Participants { get; set; }
    }

    public class MeetingParticipants { public IEnumerable<MeetingParticipantInfo> Attendees { get; set; } }

    public class MeetingParticipantInfo { public IdentitySet Identity { get; set; } }

    public class IdentitySet { public Identity User { get; set; } }

    public class Identity { public string Id { get; set; } }
}
