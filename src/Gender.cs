/// <summary>
/// Two-valued gender choice, with female as zero and male as one.
/// </summary>
public enum Gender
{
    female = 0,
    male = 1,
}
