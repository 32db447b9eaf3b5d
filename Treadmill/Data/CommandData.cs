/*
 * Describes a command by name, description and category, with a display label derived from them.
 */
using System;

namespace Treadmill.Data
{
  public class CommandData
  {
    public string Name { get; set; }
    public string Description { get; set; }
    public string Category { get; set; }
    public string PropertyType { get; set; }
    public string DisplayName
    {
      get
      {
        if (string.IsNullOrEmpty(Name))
        {
          return string.Empty;
        }
        if (!string.IsNullOrEmpty(Description))
        {
          return $"{Name} ({Description})";
        }
        // Without a description the label drops every "Command" substring, so "OpenCommand"
        // becomes "Open"; with one, the full name is kept, as "OpenCommand (Opens a file)".
        return Name.Replace("Command", string.Empty);
      }
    }
    //
    //
    public CommandData(string name, string description = null, string category = null)
    {
      Name = name;
      Description = description;
      Category = category;
    }
  }
}
