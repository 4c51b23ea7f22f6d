/*
 * A level item that carries a custom text from its level data (shown as a label by the "don't drop" hint).
 */
namespace Water.Items
{
    public interface ICustomData
    {
        string GetCustomData();
    }
}
