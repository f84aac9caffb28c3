using System;
using System.Text.RegularExpressions;

namespace valviRel.Launcher
{
	public class LogContext
	{
		public string MessageTemplate { get; }
		public object[] MessageParameters { get; }
		public Exception Exception { get; }

		public LogContext(string messageTemplate, params object[] messageParameters) : this(null as Exception, messageTemplate, messageParameters) { }
		public LogContext(Exception exception, string messageTemplate, params object[] messageParameters)
		{
			MessageTemplate = messageTemplate ?? String.Empty;
			MessageParameters = messageParameters ?? new object[]{};
			Exception = exception;
		}

		public override string ToString()
		{
			if (MessageTemplate == null)
			{
				return String.Empty;
			}

			string message = MessageTemplate;

			//We won't always have message parameters so make sure we have some!
			if (MessageParameters != null && MessageParameters.Length > 0)
			{
				// Non-greedy match pairs each "{" with the nearest "}", so "{a}{b}" gives two
				// placeholders rather than one.
				Regex regEx = new Regex(@"\{.*?\}");
				var matches = regEx.Matches(MessageTemplate);

				for (int i = 0; i < matches.Count; i++)
				{
					//Exit if we have used all of the message parameters
					if (MessageParameters.Length <= i)
					{
						break;
					}

					// A null parameter leaves its placeholder text untouched but still uses up
					// index i, so later placeholders stay paired with their own parameters.
					if (MessageParameters[i] != null)
					{
						//Replace the i'th message template text with the item i'th from the array. 
						//Don't just replace any old message template text because there may be two of something that share a common template string (though they might share the same value).
						//This is why we have to come to Regex - we are happy at this point to replace the first instance in the message template only, even if elsewhere there could be multiple copies of the matched string.
						message = new Regex(Regex.Escape(matches[i].Value)).Replace(message, MessageParameters[i].ToString().Replace("$", "$$"), 1);
					}
				}
			}
			if (Exception != null)
			{
				// Trim removes the trailing newline when the template is empty and only the
				// exception is shown.
				return $"{message}\n{Exception}".Trim();
			}

			return message;
		}
	}
}
