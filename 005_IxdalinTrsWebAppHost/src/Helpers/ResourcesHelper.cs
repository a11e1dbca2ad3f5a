/*
 * Reads a whole manifest resource into a byte array. It finds the resource by prefixing the
 * assembly's simple name to the given name, so "x.pem" in an assembly named A.B is looked up as
 * "A.B.x.pem". The one-argument overload uses this helper's own assembly.
 */
using System.IO;
using System.Reflection;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

public static class ResourcesHelper
{
    public static byte[] GetEmbeddedResource(Assembly assembly, string resourceName)
    {
        // A null assembly or empty name throws InvalidParameterException before the lookup; a
        // missing resource throws FileNotFoundException naming the full resource name.
        if (assembly == null)
        {
            throw new InvalidParameterException("The parameter assembly is required");
        }

        if (string.IsNullOrEmpty(resourceName))
        {
            throw new InvalidParameterException("The parameter resourceName is required");
        }

        var fullResourceName = assembly.GetName().Name + "." + resourceName;

        // Use ReadBytes(fileStream.Length) because the array length must match the read amount
        using var fileStream = assembly.GetManifestResourceStream(fullResourceName)
                               ?? throw new FileNotFoundException($"Embedded resource '{fullResourceName}' not found.");
        using var reader = new BinaryReader(fileStream);
        return reader.ReadBytes((int)fileStream.Length);
    }

    public static byte[] GetEmbeddedResource(string resourceName)
    {
        return GetEmbeddedResource(typeof(ResourcesHelper).Assembly, resourceName);
    }
}
