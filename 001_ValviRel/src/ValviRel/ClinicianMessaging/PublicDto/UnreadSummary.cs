/*
 * Unread summary for one conversation as a value-equality record: its patient and assignment ids,
 * unread item ids and last update time.
 */
using System;
using System.Collections.Generic;

namespace Valvirel.ClinicianMessaging.PublicDto
{
    public record UnreadSummary(
        string ConversationId,        
        string PatientId,             
        string AssignedUserId,        
        string AssignedGroupId,       
        IReadOnlyCollection<ConversationItemId> ItemIds, 
        DateTimeOffset ConversationLastUpdated        
    );
}
