/// <summary>
/// Constructed by the page, which uses none of its members.
/// </summary>
public class GenClass
{
}
