/*
 * Reads parts of a stored audit response split on AUDIT_DELIMITER, in fixed order: yes/no, score,
 * RAG, then free text. Each getter uses the flags to skip the parts before it.
 */
using System;
using System.Linq;

namespace zalbeRex.Helpers
{
  public static class AuditHelper
  {
    public static string GetYesNoResponse(string response)
    {
      if (response == null) throw new ArgumentNullException(nameof(response));

      return response.Split(Constants.AUDIT_DELIMITER).First();
    }

    public static string GetScoreResponse(string response, bool isYesNo)
    {
      if (response == null) throw new ArgumentNullException(nameof(response));

      return response.Split(Constants.AUDIT_DELIMITER).Skip(isYesNo ? 1 : 0).First();
    }

    public static string GetRagResponse(string response, bool isYesNo, bool isScore)
    {
      if (response == null) throw new ArgumentNullException(nameof(response));

      int numSkip = (isYesNo ? 1 : 0) + (isScore ? 1 : 0);
      // For "Yes|7|Red|note" with isYesNo and isScore true, numSkip is 2 and the result is "Red";
      // skipping past every part makes First throw.
      return response.Split(Constants.AUDIT_DELIMITER).Skip(numSkip).First();
    }

    public static string GetTextResponse(string response, bool isYesNo, bool isScore, bool isRag)
    {
      if (response == null) throw new ArgumentNullException(nameof(response));

      int numSkip = (isYesNo ? 1 : 0) + (isScore ? 1 : 0)  + (isRag ? 1 : 0);
      // Rejoins the rest so that text containing the delimiter stays whole; "Yes|a|b" with only
      // isYesNo gives "a|b".
      return string.Join(Constants.AUDIT_DELIMITER.ToString(), response.Split(Constants.AUDIT_DELIMITER).Skip(numSkip));
    }
  }
}
