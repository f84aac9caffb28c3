/*
 * Defines an attribute that tags fields with a team name, and string constants holding channel
 * display names.
 */
using System;

namespace valviRel.Shared.Constants
{
    [Serializable]
    [AttributeUsage(AttributeTargets.Field)]
    public class OwnedByTeam : Attribute
    {
        public OwnedByTeam(string teamName)
        {
            TeamName = teamName;
        }

        /// <summary>
        /// Set only by the constructor, so it cannot change afterwards.
        /// </summary>
        public string TeamName { get; }
    }

    public static class Channels
    {
        public const string ChainWebsite = "Chain Website";

        public const string ChainDesktopMagicLinkRegistration = "Chain Desktop - Magic Link";

        public const string FlemingSSO = "Fleming SSO";
    }
}
