/*
 * Tests styles and themes. ThemeStyleProvider loads one shipped theme and any custom styles from
 * CustomStylesDirectory, and setting that directory reads both again, which the first test does
 * after each save or delete. The tests check the read-only rules, copying and deleting, and that
 * applying a style or a theme changes branches and can be undone.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using MineTro.Data;
using MineTro.Data.Styles;
using MineTro.Tests.Data;
using Xunit;
using Style = MineTro.Data.Styles.Style;

namespace MineTro.Tests.Styles
{
    [Collection("MineTro.Data")]
    public class StyleTests
    {
        [Fact]
        public void ShippedThemeIsReadOnlyAndCustomStylesAreSavedAndDeleted()
        {
            // A fresh temporary folder keeps custom styles from other runs out of the test.
            string dir = Path.Combine(Path.GetTempPath(), "styles-" + Guid.NewGuid());
            ThemeStyleProvider.CustomStylesDirectory = dir;
            try
            {
                // One shipped theme with three styles, among them a shape style and a background
                // style, all read-only.
                Theme plain = Assert.Single(ThemeStyleProvider.Themes);
                Assert.Equal(3, plain.Styles.Count);
                Assert.All(plain.Styles, s => Assert.True(s.IsThemeStyle && ThemeStyleProvider.IsStyleReadonly(s.ID)));
                Style shape = plain.Styles.Single(s => s.Type == StyleType.Shape);
                Assert.Contains(plain.Styles, s => s.Type == StyleType.Background);

                // The copy is a custom style, so it is editable and is saved to the custom folder.
                Style custom = ThemeStyleProvider.CreateCustomCopy(shape);
                custom.Name = "Mine";
                ThemeStyleProvider.SaveStyle(custom);
                ThemeStyleProvider.CustomStylesDirectory = dir; // read again from the folders
                Style saved = ThemeStyleProvider.Styles.Single(s => s.Name == "Mine");
                Assert.False(ThemeStyleProvider.IsStyleReadonly(saved.ID));
                Assert.False(saved.IsThemeStyle);
                // The copy keeps the shape style's fill colour.
                Assert.Equal(shape.GetPart<GraphicStylePart>().FillColor, saved.GetPart<GraphicStylePart>().FillColor);

                // Deleting the custom style removes it, while deleting the read-only theme style
                // leaves it in place after the reload.
                ThemeStyleProvider.DeleteStyle(saved);
                ThemeStyleProvider.DeleteStyle(shape);
                ThemeStyleProvider.CustomStylesDirectory = dir;
                Assert.DoesNotContain(ThemeStyleProvider.Styles, s => s.Name == "Mine");
                Assert.Contains(ThemeStyleProvider.Styles, s => s.ID == shape.ID);
            }
            finally
            {
                // Null clears the custom folder setting before the folder itself is deleted.
                ThemeStyleProvider.CustomStylesDirectory = null;
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ApplyingAStyleRestylesTheBranchesAndOneUndoRestoresThem()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            NMMapBranch a = MapTests.Child(map.Root, "A");
            NMMapBranch b = MapTests.Child(map.Root, "B");
            Color fill = a.MainGraphic.FillColor;
            Theme plain = ThemeStyleProvider.Themes.Single();
            Style shape = plain.Styles.Single(s => s.Type == StyleType.Shape);
            Color styled = shape.GetPart<GraphicStylePart>().FillColor;
            // The shape style's fill differs from a new branch's fill, so applying the style makes
            // a visible change.
            Assert.NotEqual(styled, fill);

            ((IApplyable)shape).ApplyStyle(new[] { a, b });
            Assert.Equal(styled, a.MainGraphic.FillColor);
            Assert.Equal(styled, b.MainGraphic.FillColor);
            // One Undo restores both branches, so applying a style to several branches is a single
            // undo step.
            doc.UndoManager.Undo();
            Assert.Equal(fill, a.MainGraphic.FillColor);
            Assert.Equal(fill, b.MainGraphic.FillColor);

            // A theme put on a map styles its background and every branch.
            map.BackgroundSettings.Value.Color = Color.Black;
            // Applying the theme to the map turns its background white and gives the root and
            // every branch the shape style's fill.
            plain.ApplyStyle(new[] { map });
            Assert.Equal(Color.White.ToArgb(), map.BackgroundSettings.Value.Color.ToArgb());
            Assert.Equal(styled, map.Root.MainGraphic.FillColor);
            Assert.Equal(styled, a.MainGraphic.FillColor);
        }
    }
}
