/*
 * Attribute that attaches a description and prompt strings to enum members.
 */
using System;

namespace zalbeRex.Attributes
{
  public class ExtraDataAttribute : Attribute
  {
    public string Description { get; set; } = string.Empty;
    public string[] Prompts { get; set; } = new string[]{""};
  }
}
