namespace MineTro.Utils
{
    public delegate void SimpleAction();
}
