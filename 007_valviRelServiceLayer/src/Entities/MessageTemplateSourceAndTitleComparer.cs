/*
 * Orders message templates: null before non-null, then the NoTemplate marker ahead of everything
 * else, then by Source in enum declaration order, then by Title using invariant-culture
 * comparison. It holds no state, so one shared instance is exposed and the constructor is private.
 */
using System;
using System.Collections.Generic;

namespace valviRel.ServiceLayer.Entities
{
    public class MessageTemplateSourceAndTitleComparer : IComparer<MessageTemplate>
    {
        private MessageTemplateSourceAndTitleComparer()
        { }

        public static IComparer<MessageTemplate> Instance { get; } = new MessageTemplateSourceAndTitleComparer();

        public int Compare(MessageTemplate x, MessageTemplate y)
        {
            if (x == null || y == null)
            {
                if (x == y) return 0;

                if (x == null) return -1;

                return 1;
            }

            // The == operator compares Id, so any template whose Id matches NoTemplate's is also
            // placed first.
            if (x == MessageTemplate.NoTemplate)
            {
                if (y == MessageTemplate.NoTemplate) return 0;

                return -1;
            }

            if (y == MessageTemplate.NoTemplate)
            {
                return 1;
            }

            int byMessageTemplateSourceResult = _OrderByMessageTemplateSource(x, y);
            if (byMessageTemplateSourceResult != 0)
            {
                return byMessageTemplateSourceResult;
            }

            return string.Compare(x.Title, y.Title, StringComparison.InvariantCulture);
        }

        private static int _OrderByMessageTemplateSource(MessageTemplate x, MessageTemplate y)
        {
            if (x.Source == y.Source) return 0;

            // For example, User (1) against Florey (5) returns -1, so user templates sort ahead of
            // Florey ones.
            return x.Source <= y.Source ? -1 : 1;
        }
    }
}
