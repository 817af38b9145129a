/*
 * Numeric device states matching DevIconState's values, except that NotActive (3) has no
 * counterpart here.
 */
using System.Xml.Serialization;

namespace Intellect.Client
{
    public enum DeviceState
    {
        Normal = 1,
        Not = 2,
        Alarm = 4,
        Trouble = 5,
        Active = 34
    }
}
