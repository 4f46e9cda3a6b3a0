/// <summary>
/// The values are 0, 1 and 2 in this order. Reorder them only if nothing stores or compares them as
/// ints.
/// </summary>
public enum MessageShowType
{
    NoBtn,
    OnlyOkBtn,
    TwoBtn,
}
