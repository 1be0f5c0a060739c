namespace MineTro.Utils.IO.Compression
{
    using System.IO;

    /// <summary>
    /// An entry to be put in a package: its name inside the package and a way to read its data.
    /// </summary>
    public interface IPackageItem
    {
        string Name { get; }

        Stream OpenStream();
    }
}
