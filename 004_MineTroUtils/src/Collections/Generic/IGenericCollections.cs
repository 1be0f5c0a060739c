namespace MineTro.Utils.Collections.Generic
{
}
