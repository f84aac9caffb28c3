/*
 * Base for entries in a template list, where subclasses set Title and Type and the group heading
 * is looked up from Type.
 */
using System.Collections.Generic;

namespace valviRel.ServiceLayer.Entities.ClinicianMessaging
{
    public abstract class BaseTemplateListItem
    {
        protected BaseTemplateListItem()
        { }

        /// <summary>
        /// Only the three types in _headings have heading text; reading this with any other Type
        /// throws KeyNotFoundException.
        /// </summary>
        public string GroupHeading => _headings[Type];
        public string Title { get; protected set; }
        public TemplateType Type { get; protected set; }

        readonly Dictionary<TemplateType, string> _headings = new Dictionary<TemplateType, string>
        {
            { TemplateType.UserTemplate,      "Created by me" },
            { TemplateType.WorkspaceTemplate, "Created by your organisation" },
            { TemplateType.ValvirelTemplate,    "Created by Valvirel"}
        };
    }
}
