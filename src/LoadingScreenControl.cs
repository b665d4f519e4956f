using UnityEngine;

/// <summary>
/// The loading and login screen shown before the lobby, on the start's object "LoadingRoot". What
/// it shows is kept in Visible, Form and the conflict fields and written to the log. The object
/// stays active while the screen is hidden, as FormManager loads banners through it.
/// </summary>
internal class LoadingScreenControl : MonoBehaviour
{
    public enum LoginForm
    {
        None,
        Login,
        EmptyLogin,
        CantConnect,
        CantConnectToFacebook
    }

    public bool Visible { get; private set; }

    /// <summary>
    /// The form over the loading picture; None while only the picture shows.
    /// </summary>
    public LoginForm Form { get; private set; }

    /// <summary>
    /// The other account of a save conflict: its name and medals.
    /// </summary>
    public string ConflictName { get; private set; }

    public int ConflictMedals { get; private set; }

    /// <summary>
    /// Hiding the screen also closes its form.
    /// </summary>
    public void SetVisible(bool visible)
    {
        Visible = visible;
        if (!visible)
        {
            Form = LoginForm.None;
        }

        Debug.Log("Loading screen " + (visible ? "shown" : "hidden"));
    }

    public void ShowLoginForm()
    {
        Show(LoginForm.Login);
    }

    /// <summary>
    /// The login form with no account in it, after a log-out or a lost login.
    /// </summary>
    public void ShowEmptyLoginForm()
    {
        Show(LoginForm.EmptyLogin);
    }

    public void ShowCantConnetcForm()
    {
        Show(LoginForm.CantConnect);
    }

    public void ShowCantConnectToFacebook()
    {
        Show(LoginForm.CantConnectToFacebook);
    }

    public void SetConflictFormInfo(string name, int medals)
    {
        ConflictName = name;
        ConflictMedals = medals;
        Debug.Log("Loading screen conflict: " + name + ", " + medals + " medals");
    }

    private void Show(LoginForm form)
    {
        Visible = true;
        Form = form;
        Debug.Log("Loading screen form: " + form);
    }
}
