using System.Collections;

namespace MineTro.Data.Styles
{
    /// <summary>
    /// A style or a theme that can be put on maps, branches and graphics, as the new-document
    /// dialog previews it on template maps.
    /// </summary>
    public interface IApplyable
    {
        void ApplyStyle(IEnumerable objects);
    }
}
