/*
 * Groups settings passed together: pipe name, application identifier, key, login and smart-card
 * tokens with their in-use flags, an optional subscriber GUID and a send-immediately flag.
 */
using System;

namespace valviRel.SystemProvider.GPSoC.Models
{
	public class CommonInfo
	{
		public string ServerPipename { get; set; }

		public string ApplicationIdentifier { get; set; }

		public string SymmetricKeyToken { get; set; }

		public string UserLoginName { get; set; }

		public bool IsUserLoginNameUsed { get; set; }

		public string SmartCardToken { get; set; }

		public bool IsSmartCardTokenUsed { get; set; }

		public Guid? SubscriberIdentifier { get; set; }

		public bool IsSendImmediately { get; set; }
	}
}
