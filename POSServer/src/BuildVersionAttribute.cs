/*
 * Assembly-level attribute that keeps a build version string exactly as given; ProgramSettings
 * reads it at startup.
 */
using System;
using System.Net.Sockets;
using System.Reflection;
using comm.ClassesExtension;

[AttributeUsage(AttributeTargets.Assembly)]
class BuildVersionAttribute : Attribute
{
    public string BuildVersion { get; }
    public BuildVersionAttribute(string version)
    {
        BuildVersion = version;
    }
}
