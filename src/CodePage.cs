/// <summary>
/// Pairs a name with an integer code; both fields remain publicly writable after construction.
/// </summary>
internal class CodePage
{
    public string Name;
    public int Code;

    public CodePage(string name, int code)
    {
        Name = name;
        Code = code;
    }
}
