/*
 * Names two kinds of conversion item: controlled and unattended.
 */
namespace TellaTra
{
    public enum ConvertItemType
    {
        ciControlled, ciUnattended
    }

}
