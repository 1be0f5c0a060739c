using System.Linq;
using System.Windows.Forms;
using MineTro.ImageLibrary;
using MineTro.Resources;
using Xunit;
using TreeNode = PowerGui.Tree.TreeNode;

namespace MineTro.Tests.App
{
    /// <summary>
    /// The side panel's image library (WpfImageLibrary) is a WPF host over the WinForms
    /// ImageGallery, filled as the adornments panel fills it.
    /// </summary>
    public class ImageGalleryTests
    {
        [Fact]
        public void AdornmentsShowInFoldersAndTheQueryFiltersThem()
        {
            using (ImageGallery gallery = new ImageGallery())
            {
                gallery.MasterCollection = ImageGallery.GetModel(Images.Adornments);
                Control[] all = gallery.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).ToArray();
                Label match = all.OfType<Label>().Single();
                TextBox query = all.OfType<TextBox>().Single();

                Assert.Equal(string.Format(MsgStr.MultipleMatches, Images.Adornments.Count), match.Text);
                // One folder node per category, with the folder icon; the images are its leaves.
                Assert.Equal(2, gallery.MasterCollection.Count);
                foreach (TreeNode folder in gallery.MasterCollection)
                {
                    Assert.NotNull(folder.Image);
                    Assert.All(folder.ChildNodes.Cast<TreeNode>(), n => Assert.IsType<LibImage>(n.Tag));
                }

                query.Text = "green";
                Assert.Equal(string.Format(MsgStr.SingleMatch, 1), match.Text);
                query.Text = "";
                Assert.Equal(string.Format(MsgStr.MultipleMatches, Images.Adornments.Count), match.Text);
            }
        }
    }
}
