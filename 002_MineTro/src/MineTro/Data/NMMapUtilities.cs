using System;
using MineTro.Utils;
using MineTro.Data.Utils;
using MineTro.Data.Graphics;

namespace MineTro.Data
{
  /// <summary>
  /// Utility routine extensions for NMMap.
  /// </summary>
  public sealed class NMMapUtilities
  {

    /// <summary>
    /// Indicates whether shadows should or shouldn't be drawn
    /// </summary>
    /// <param name="_g"></param>
    public static bool ShouldGraphicDrawSelectionShadow(NMGraphic _g, bool isBranchSelected)
    {
      // A graphic with no branch never gets a selection shadow.
      if (_g == null)
        return false;
      NMMapBranch br = _g.Branch;
      if (br == null)
        return false;

	    /*
	     * There are three situations in which we want to show selection shadows:
	     * (a) the main graphic, but not in branchmode during in-place editing (irrelevent situation could be disambiguated if needed)
	     * (b) any attachment, but not during in-place editing.
       * (c) any connection graphic but not during in-place editing.
	     */
      NMMap _m = br.Map;
      if (isBranchSelected)
      {
        NMGraphic _mg = br.MainGraphic;
        // A selected branch highlights its main graphic, its attachments and its connection
        // graphic.
        if (_g == _mg || br.AttachedGraphics.Contains(_g) || _g == br.ConnectionGraphic)
          return true;

        // in the branch button graphics case, we want to also highlight
        // when the enclosed text area is selected, but not otherwise.
        if ((_g == br.EnclosedTextArea) && (_mg.CanTextBeSelected()))
          return true;
      }

      return false;
    }

    /// <summary>
    /// CLS utility function for having shadows or not.
    /// </summary>
    /// <param name="_g"></param>
    public static bool cls_ShouldGraphicDrawShadows(NMGraphic _g)
    {
      if (_g == null)
        return false;
      NMMapBranch br = _g.Branch;
      // Graphics outside a branch or map use their own shadow setting alone.
      if (br == null)
        return _g.DrawsShadow;
      NMMap mm = br.Map;
      if (mm == null)
        return _g.DrawsShadow;
      // Both the graphic and the map must enable shadows.
      if (_g.DrawsShadow == false || mm.ShowingShadows.Value == false)
        return false;

      // the main graphic,
      // any attachment (not enclosed text area);
      // any image (when that is enclosed rather than attached)
      if ((_g == br.MainGraphic) || (_g.IsLinkedGraphics) ||
        (_g == br.ConnectionGraphic) ||
        (((br.MainGraphic.TextPosition == TEXT_POSITION.INSIDE) && (_g == br.EnclosedImage))))
      {
          // Beyond the flags, a shadow is drawn only when an inherited shadow exists.
          if (_g.InheritedShadow() != null)
            return true;
      }
      return false;
    }

  }

}
