using System.Collections.Generic;

/// <summary>
/// FormManager's stack of opened forms; the top entry is the current form. With no form open,
/// Peek and Pop answer FormType.None.
/// </summary>
public class FormStack : Stack<FormType>
{
    public new FormType Peek()
    {
        return Count == 0 ? FormType.None : base.Peek();
    }

    public new FormType Pop()
    {
        return Count == 0 ? FormType.None : base.Pop();
    }
}
