/*
 * Seeds the in-memory directory with ann and bob, stores ann's sign-in encrypted under the key
 * text 4711, and gives the user client that same number. The user client reads its profile, the
 * user list and a mail-prefix match. The app client, acting as bob, creates a meeting, reads it
 * back by id and deletes it.
 */
#:project ../src/valmetra.Standard.MsGraph.csproj
// A caller's part: fills the Graph stand-in's directory, then runs each job and prints its result.
using Microsoft.Graph;
using valmetra.Standard.Base;
using valmetra.Standard.MsGraph;

foreach (string name in new[] { "ann", "bob" })
    GraphService.Users.Add(new User { Id = name, Mail = name + "@example.org", UserPrincipalName = name + "@example.org" });
var config = new GraphClientConfig { TenantId = "example", ClientId = "example-app" };
var crypto = new CryptoHelper();
var stored = new GraphClientCredentials
    { Username = crypto.Encrypt("ann@example.org", "4711"), Password = crypto.Encrypt("pw", "4711") };

var user = new GeneralGraphClient(config, stored, 4711);
Console.WriteLine("Profile: " + (await user.GetUserProfile()).UserPrincipalName);
Console.WriteLine("Users: " + string.Join(", ", (await user.GetUsers()).Select(u => u.Mail)));
// Only bob's mail starts with "bo".
Console.WriteLine("By mail: " + (await user.GetUserByEmail("bo")).Id);

var app = new TeamsGraphClient(config, "app-secret");
app.ImpersonateUser("bob");
OnlineMeeting meeting = await app.CreateMeeting(DateTime.UtcNow, DateTime.UtcNow.AddHours(1), "Planning");
Console.WriteLine("Created meeting " + meeting.Id);
Console.WriteLine("Read back: " + (await app.GetMeeting(meeting.Id)).Subject);
await app.DeleteMeeting(meeting.Id);
Console.WriteLine("Deleted");
