/*
 * Class-only attribute that carries a notification name and an optional Status, which is read-only
 * after construction.
 */
using System;
using Mib.Model.Enums;

namespace Mib.Model.Extensions.Attributes
{
  [AttributeUsage(AttributeTargets.Class)]
  public class SmiNotificationType : Attribute
  {
    private Status _status;
    public string Name { get; set; }

    public Status Status
    {
      get { return _status; }
    }

    /// <summary>
    /// Leaves Status at the enum's default value.
    /// </summary>
    public SmiNotificationType(string name)
    {
      Name = name;
    }

    public SmiNotificationType(string name, Status status)
      : this(name)
    {
      _status = status;
    }
  }
}
