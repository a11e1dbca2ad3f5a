namespace Ixdalin.Trs.WebApp.Host.Models
{
    /// <summary>
    /// The kind of program that hosts the web apps, e.g. "configurationManager". Manifests key
    /// their host initialization by it and releases list it in their supported hosts.
    /// </summary>
    public sealed record HostType(string Value)
    {
        public static HostType FromString(string value) => new HostType(value);

        public static implicit operator string(HostType hostType) => hostType?.Value;

        public override string ToString() => Value;
    }
}
