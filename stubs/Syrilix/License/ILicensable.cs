// Stand-in for the maker's licensing library: the interface of licensable components (Syrilix.License.Interfaces).
namespace Syrilix.License.Interfaces
{
    /// <summary>
    /// A component (such as a data provider factory) that takes a licence before use.
    /// </summary>
    public interface ILicensable
    {
        void ApplyLicense(string license);
    }
}
