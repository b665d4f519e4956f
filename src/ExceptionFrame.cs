using System.Collections;

/// <summary>
/// One stack frame of an exception report, in the frame format of the Sentry protocol.
/// </summary>
public class ExceptionFrame
{
    public string Filename;
    public string Module;
    public string Function;
    /// <summary>
    /// The method's full signature.
    /// </summary>
    public string Source;
    public int LineNumber;
    public int ColumnNumber;

    public Hashtable Serialize()
    {
        Hashtable frame = new Hashtable();
        frame["filename"] = Filename;
        frame["module"] = Module;
        frame["function"] = Function;
        frame["raw_function"] = Source;
        frame["lineno"] = LineNumber;
        frame["colno"] = ColumnNumber;
        return frame;
    }
}
