using System.Collections.Generic;

/// <summary>
/// FormManager's stack of opened forms; the top entry is the current form.
/// </summary>
public class FormStack : Stack<FormType>
{
}
