/*
 * Checks the clients against the stub directory. xUnit builds a new instance for each test, so the
 * constructor reseeds the shared static user list, and _app starts each test with no impersonated
 * user.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Graph;
using valmetra.Standard.Base;
using Xunit;

namespace valmetra.Standard.MsGraph.Tests
{
    public class ClientTests
    {
        private static readonly GraphClientConfig Config = new GraphClientConfig { TenantId = "t", ClientId = "app" };
        private readonly TeamsGraphClient _app = new TeamsGraphClient(Config, "secret");

        public ClientTests()
        {
            GraphService.Users.Clear();
            // The principal name is the username that SignIn encrypts, which the stub's Me
            // compares with the token; the apostrophe exercises the doubled-quote escaping that
            // the stub's filter undoes.
            GraphService.Users.Add(new User { Id = "1", Mail = "o'neill@example.org", UserPrincipalName = "ann@x" });
            // With no mail, this user matches no prefix search.
            GraphService.Users.Add(new User { Id = "2" });
        }

        private static GeneralGraphClient SignIn(int benutzerCode)
        {
            var crypto = new CryptoHelper();
            var credentials = new GraphClientCredentials
                { Username = crypto.Encrypt("ann@x", "4711"), Password = crypto.Encrypt("pw", "4711") };
            return new GeneralGraphClient(Config, credentials, benutzerCode);
        }

        [Fact]
        public async Task UserCodeDecryptsStoredCredentials()
        {
            Assert.Equal("1", (await SignIn(4711).GetUserProfile()).Id);
            // A different code is expected to fail, with any exception type.
            await Assert.ThrowsAnyAsync<Exception>(() => SignIn(1234).GetUserProfile());
        }

        [Fact]
        public async Task RequestsGoToImpersonatedUserElseMe()
        {
            GeneralGraphClient client = SignIn(4711);
            client.ImpersonateUser("2");
            Assert.Equal("2", (await client.GetUserProfile()).Id);
            // _app never impersonates in this test, so creating a meeting with no target user is
            // expected to fail.
            await Assert.ThrowsAnyAsync<Exception>(() => _app.CreateMeeting(DateTime.Now, DateTime.Now, "x"));
        }

        [Fact]
        public async Task DirectoryIsPagedAndFoundByMailPrefix()
        {
            GraphService.Users.AddRange(Enumerable.Range(0, 150).Select(i => new User()));
            // 2 seeded plus 150 makes 152, which the stub returns as 100 and then 52, so the count
            // holds only if every page is read.
            Assert.Equal(152, (await _app.GetUsers()).Count());
            // The case differs from the stored mail; the stub compares prefixes ignoring case.
            Assert.Equal("1", (await _app.GetUserByEmail("O'Neill@")).Id);
            // No match is expected to give null, not an exception.
            Assert.Null(await _app.GetUserByEmail("bob"));
        }

        [Fact]
        public async Task MeetingIsCreatedReadAndDeleted()
        {
            _app.ImpersonateUser("2");
            var start = new DateTime(2027, 1, 4, 9, 0, 0, DateTimeKind.Utc);
            string id = (await _app.CreateMeeting(start, start.AddHours(1), "Planning")).Id;
            OnlineMeeting meeting = await _app.GetMeeting(id);
            Assert.Equal("Planning", meeting.Subject);
            Assert.Equal(TimeSpan.Zero, meeting.StartDateTime?.Offset);
            Assert.Equal("2", meeting.Participants.Attendees.Single().Identity.User.Id);
            await _app.DeleteMeeting(id);
            await Assert.ThrowsAnyAsync<Exception>(() => _app.GetMeeting(id));
        }
    }
}
