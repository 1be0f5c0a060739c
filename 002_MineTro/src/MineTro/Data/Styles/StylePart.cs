/*
 * Base for one section of a style. Each subclass names itself through ClassIdentifier, and the
 * shared GetValue and SetValue methods prefix every key with that identifier before passing it to
 * the provider given at construction.
 */
using System.Collections.Generic;
using MineTro.Data.Graphics;

namespace MineTro.Data.Styles
{
  public abstract class StylePart : IStyleDataProvider
  {
    public abstract string ClassIdentifier { get; }
    public abstract void Apply(System.Collections.Generic.IEnumerable<object> objects);
    public abstract bool CanApply(System.Collections.Generic.IEnumerable<object> objects);

    #region IStyleDataProvider Members

    private IStyleDataProvider provider;
    internal StylePart(IStyleDataProvider provider)
    {
      this.provider = provider;
    }

    /// <summary>
    /// Matches the name exactly and case-sensitively; any other name yields null.
    /// </summary>
    public static StylePart CreatePart(string name, IStyleDataProvider dataProvider)
    {
      if (name == "branch")
        return new BranchStylePart(dataProvider);
      else if (name == "graphic")
        return new GraphicStylePart(dataProvider);
      else if (name == "map")
        return new MapStylePart(dataProvider);
      else
        return null;
    }

    /// <summary>
    /// For example, with identifier X the key size is read as X.size.
    /// </summary>
    public T GetValue<T>(string key, object defaultValue)
    {
      return provider.GetValue<T>(this.ClassIdentifier + "." + key, defaultValue);
    }

    public T GetValue<T>(string key)
    {
      return provider.GetValue<T>(this.ClassIdentifier + "." + key);
    }

    public void SetValue<T>(string key, T value)
    {
      provider.SetValue(this.ClassIdentifier + "." + key, value);
    }

    #endregion
  }
}
