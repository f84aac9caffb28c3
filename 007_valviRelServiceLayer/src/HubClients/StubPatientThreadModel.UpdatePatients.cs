/*
 * Records the request's organisation in shared state, then for each patient finds or creates a
 * thread by external identity. When the generation flags are set, it fills the thread with made-up
 * items: five notes from random users, video and email video notes, NHS App messages and an email
 * collection. It returns true once every patient is processed.
 */
using System;
using System.Linq;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;

namespace valviRel.ServiceLayer.HubClients
{
    public partial class StubPatientThreadModel : IDisposable
    {
        bool _UpdatePatients(UpdatePatientsRequest request)
        {
            // One Random serves every patient and every generator call, so random user picks
            // continue across patients instead of restarting.
            var rand = new Random();
            // The organisation is taken from the request, as the other requests that name it do.
            _organisationId = request.OrganisationId;

            foreach (var p in request.Patients)
            {
                var identity = p.PatientExternalIdentity;

                // Looked up by external identity, so a patient sent again reuses the same thread
                // rather than getting a second one.
                var thread = _GetOrAddTicketModelByExternalId(identity);

                var patient = thread.Patient;

                if (_enableGenerateThreadItems)
                {
                    // create a bunch of replies from random internal/external users
                    Enumerable.Range(0, 5).ForEach(nx =>
                    {
                        var userInternal = _RandomUser(rand, true);
                        var userExternal = _RandomUser(rand, false);

                        var note = _CreatePatientNote(patient, userInternal, userExternal);

                        var id = _MapPatientId(thread);

                        var ticket = new TicketIdentity()
                        {
                            Type = TicketIdentityType.Note,
                            Id = note.Id
                        };

                        // nx runs 0 to 4, so notes 0, 2 and 4 get the external user as assignee
                        // and notes 1 and 3 get none.
                        var cycle = nx % 2;
                        var assignee = cycle == 0 ?
                            _CreateUserAssignee(userExternal) :
                            null;

                        // Each note is pushed with notify set to false.
                        _OnNextThreadItem(id, ticket,
                            note.ToUpdate(patient,
                                _MatchingUsers(note), _MatchingUserGroups(note),
                                _CreateTicketSummary(ticket, assignee)
                            ),
                            notify: false);
                    });

                    // Each kind of item is created at fixed offsets back from now, here 36 hours
                    // and 2 hours.
                    _GenerateInitialVideoNote(thread, DateTimeOffset.UtcNow.AddHours(-36.0));
                    _GenerateInitialVideoNote(thread, DateTimeOffset.UtcNow.AddHours(-2.0));

                    _GenerateInitialEmailVideoNote(thread, DateTimeOffset.UtcNow.AddHours(-36.0));
                    _GenerateInitialEmailVideoNote(thread, DateTimeOffset.UtcNow.AddHours(-2.0));

                    _GenerateInitialNhsAppMessage(thread, DateTimeOffset.UtcNow.AddHours(-2.0));
                    _GenerateInitialNhsAppMessage(thread, DateTimeOffset.UtcNow.AddHours(-2.0));
                }

                if (_enableGenerateEmailItems)
                {
                    // Uses the request's patient entry rather than the thread, and runs whether or
                    // not thread items were generated.
                    _GenerateInitialEmailCollection(p, rand);
                }
            }

            return true;
        }
    }
}
