using valviRel.UI.Login;

namespace valviRel.UI.DesignerViewModels
{
    /// <summary>
    /// Preview of the login steps, dependencies passed as null.
    /// </summary>
    public class LoginMockViewModel : LoginViewModel
    {
        public LoginMockViewModel()
            : base(null, null, null, null) { }
    }
}
