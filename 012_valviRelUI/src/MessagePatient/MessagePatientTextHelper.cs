/*
 * Picks the caret index for a quick-reply body: zero when empty, two past the first line when the
 * third line is blank, otherwise the end.
 */
using Valvirel.Library.Extensions;

namespace valviRel.UI.MessagePatient {
  public static class MessagePatientTextHelper {
    public static int GetTextIndexToFocusInQuickReplyPane(string txtBody)
    {
      if(txtBody.IsNullOrEmpty())
        return 0;

      var lines = StringExtensions.SplitOnNewline(txtBody);

      // Example: a body whose first line is "Hi" and whose third line is blank returns 2 + 2 = 4.
      if(lines.Length >= 3 && lines[2].IsNullOrEmpty())
        return lines[0].Length + 2;

      return txtBody.Length;
    }

  }
}
