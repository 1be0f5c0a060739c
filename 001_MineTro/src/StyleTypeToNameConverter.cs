using System.Windows.Markup;
using MineTro.Data.Styles;

namespace MineTro {
}
