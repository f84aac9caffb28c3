using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace AlnoLor
{
   /// <summary>
   /// The named values of one interop call, written into the request's Content as
   /// &lt;Name&gt;value&lt;/Name&gt; elements in the order they were added.
   /// </summary>
   public class PatientApiFormatter
   {
      private readonly List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

      public IEnumerable<KeyValuePair<string, string>> Parameters => parameters;

      public void Add(string name, object value) => parameters.Add(new KeyValuePair<string, string>(name, value?.ToString()));

      public string FormattedItems => string.Concat(parameters.Select(x => $"<{x.Key}>{SecurityElement.Escape(x.Value)}</{x.Key}>"));
   }
}
