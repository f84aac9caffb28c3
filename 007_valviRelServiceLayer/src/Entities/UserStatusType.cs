/*
 * Presence states for users, each with display text.
 */
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    public enum UserStatusType
    {
        /// <summary>
        /// None is shown as "Other", and Idle below is shown as "Recently online", so labels do not
        /// follow member names.
        /// </summary>
        [EnumDescription("Other")]
        None,
        [EnumDescription("Teams")]
        Teams,
        [EnumDescription("Online")]
        Online,
        [EnumDescription("Recently online")]
        Idle,
        [EnumDescription("Offline")]
        Offline,
        [EnumDescription("Shared Teams")]
        SharedTeams
    }
}
