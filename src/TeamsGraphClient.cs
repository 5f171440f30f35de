/*
 * Gets, creates and deletes Microsoft Graph online meetings through the _graphClient that this
 * class inherits from BaseClient. Both constructors only pass their configuration and credentials
 * on to the base class, which supplies _graphClient and _userId.
 */
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valmetra.Standard.MsGraph
{
    public class TeamsGraphClient : BaseClient
    {
        public TeamsGraphClient(GraphClientConfig config, GraphClientCredentials clientCredentials, int benutzerCode) : base(config, clientCredentials, benutzerCode)
        {
        }

        public TeamsGraphClient(GraphClientConfig config, string clientSecret) : base(config, clientSecret)
        {
        }

        public async Task<OnlineMeeting> GetMeeting(string id)
        {
            return await _graphClient.OnlineMeetings[id].Request().GetAsync();
        }

        public async Task<OnlineMeeting> CreateMeeting(DateTime from, DateTime to, string subject)
        {
            // new DateTimeOffset takes its offset from each DateTime's Kind: a Utc value gets
            // offset zero, while a Local or Unspecified value gets the machine's local offset.
            var onlineMeeting = new OnlineMeeting()
            {
                StartDateTime = new DateTimeOffset(from),
                EndDateTime = new DateTimeOffset(to),
                Subject = subject
            };

            // When _userId is null or empty, the meeting is sent with no participants; otherwise
            // that user becomes its only attendee.
            if (!string.IsNullOrEmpty(_userId))
                onlineMeeting.Participants = new MeetingParticipants()
                {
                    Attendees = new List<MeetingParticipantInfo>()
                    {
                        new MeetingParticipantInfo()
                        {
                            Identity = new IdentitySet()
                            {
                                User = new Identity()
                                {
                                    Id = _userId
                                }
                            }
                        }
                    }
                };

            // AddAsync posts the meeting and returns the object Graph created, whose id is what
            // GetMeeting and DeleteMeeting expect.
            return await _graphClient.OnlineMeetings.Request().AddAsync(onlineMeeting);
        }

        public async Task DeleteMeeting(string meetingId)
        {
            await _graphClient.OnlineMeetings[meetingId].Request().DeleteAsync();
        }
    }
}
