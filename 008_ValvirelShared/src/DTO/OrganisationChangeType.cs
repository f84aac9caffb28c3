/*
 * Change kinds. NoticeBoard is marked Obsolete, so using it warns at build, but it keeps value 3
 * so Templates stays at 4.
 */
using System;

namespace valviRel.Shared.DTO;

public enum OrganisationChangeType
{
    None,
    Settings,
    Content,
    [Obsolete("Removed this feature on 01/11/2019")] NoticeBoard,
    Templates,
    UserStatusChange,
    FloreyTemplate
}
