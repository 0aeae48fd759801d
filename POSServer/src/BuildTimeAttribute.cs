/*
 * Assembly-level attribute that turns a build timestamp string into a DateTime, accepting only the
 * exact "dd.MM.yyyy HH:mm:ss" form under the invariant culture and throwing ArgumentException
 * otherwise.
 */
using System;
using System.Net.Sockets;
using System.Reflection;
using System.Globalization;

[AttributeUsage(AttributeTargets.Assembly)]
class BuildTimeAttribute : Attribute
{
    public DateTime BuildDateTime { get; }

    public BuildTimeAttribute(string buildDateTime)
    {
        if (DateTime.TryParseExact(buildDateTime, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDateTime))
        {
            BuildDateTime = parsedDateTime;
        }
        else
        {
            throw new ArgumentException("Invalid date format.");
        }
    }
}
